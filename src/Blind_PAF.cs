/*
 * Builds, sizes and stores the roller blinds that hang on the sides of pergola bays, working
 * against the FunctionConf_PergolaAutoFeet instance passed to Init. Each blind's settings live in
 * _blindsData under the key bay name plus side suffix; LoadOption/SaveOption and
 * GetConfig/SetConfig copy them in and out in one shared field order. Build first resolves the
 * blind material. Then, for each side flagged in nsew, it checks the span with TestBlindSide and
 * calls BuildSingleBlind, which places the fabric mesh and then calls BuildSingleExtension for the
 * roller, two tracks and ballast. A coroutine per built side then calls UpdateBlindOpening, which
 * resizes the fabric and moves the ballast to match Opening.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Init must be called first: every other member reaches the pergola through _paf, and only Init
/// assigns it.
/// </summary>
public class Blind_PAF : MonoBehaviour, IPergolaAutoFeet
{
    /// <summary>
    /// Material assigned to each fabric mesh in BuildSingleBlind; Build may replace it with one
    /// loaded from an asset bundle before any blind is built.
    /// </summary>
    public Material MatBlind;

    /// <summary>
    /// Prefab cloned for the fabric mesh of each blind; the clone is named after its data key so
    /// later builds find and reuse it.
    /// </summary>
    public GameObject meshRef;
    /// <summary>
    /// Prefab cloned for the bar that BuildSingleExtension places at the fabric's lower edge (key
    /// suffix _extB).
    /// </summary>
    public GameObject ballastRef;
    /// <summary>
    /// Prefab cloned for the horizontal roller piece (key suffix _ext).
    /// </summary>
    public GameObject extensionRef;
    /// <summary>
    /// Track prefab used when blindMode is false; the choice is made only when a track object is
    /// first created, so an existing track keeps its prefab until Clear removes it.
    /// </summary>
    public GameObject trackIntRef;
    /// <summary>
    /// Track prefab used when blindMode is true, under the same creation-only rule.
    /// </summary>
    public GameObject trackExtRef;

    /// <summary>
    /// Roller depth offset: the roller's center sits unwinderD / 2 outside the bay edge when
    /// blindMode is true, and unwinderD / 2 inside it otherwise.
    /// </summary>
    public float unwinderD; 
    /// <summary>
    /// Roller height. When blindMode is false it is subtracted from the pergola height to give the
    /// drop of fabric and tracks; when true the roller sits above the pergola height instead.
    /// </summary>
    public float unwinderH; 
    /// <summary>
    /// Lower span limit in TestBlindSide when blindType is false, or when the side has no stored
    /// data.
    /// </summary>
    public float widthMinT; 
    /// <summary>
    /// Lower span limit in TestBlindSide when blindType is true.
    /// </summary>
    public float widthMinC; 
    /// <summary>
    /// Upper span limit in TestBlindSide, shared by both blind types.
    /// </summary>
    public float widthMax;  
    public float heightMin; 
    public float heightMax; 


    /// <summary>
    /// Subtracted from the bay width or depth for blinds with blindMode true, for both the fabric
    /// and the ballast.
    /// </summary>
    public const float CurtainTrackWidth  = 0.05f;  
    /// <summary>
    /// Offset of fabric, tracks and ballast from the bay edge: outward when blindMode is true,
    /// inward otherwise.
    /// </summary>
    public const float CurtainTrackDepth  = 0.025f; 
    public const float BallastDepth       = 0.03f;  
    public const float BallastHeight      = 0.045f; 


    /// <summary>
    /// Indexable Data of Blinds
    /// </summary>
    private Dictionary<string, PergolaBlindData> _blindsData = new Dictionary<string, PergolaBlindData>();
    /// <summary>
    /// Structure of Blind's Data
    /// </summary>
    public class PergolaBlindData : FunctionConf_PergolaAutoFeet.IPergolaData
    {
        /// <summary>
        /// Only active sides are built; BuildSingleExtension checks this again on its own.
        /// </summary>
        public bool Active;
        /// <summary>
        /// Fraction of the drop height the fabric covers: h = Opening * targetHeight, so the
        /// default 0.25 on a 2.0 drop gives 0.5 of fabric.
        /// </summary>
        public float Opening        = 0.25f;
        /// <summary>
        /// Selects the minimum span in TestBlindSide: false uses widthMinT, true uses widthMinC.
        /// </summary>
        public bool blindType;
        /// <summary>
        /// True places the blind outside the bay edge at full pergola height with trackExtRef;
        /// false places it inside, between the feet, shortened by unwinderH, with trackIntRef.
        /// </summary>
        public bool blindMode;
        /// <summary>
        /// Carried through save, load and config copies; the building code here does not read it.
        /// </summary>
        public int MaterialIndex;
    }

    /// <summary>
    /// Pergola controller set by Init; it supplies height, feet, neighbouring bays, frame material
    /// and the root pivot.
    /// </summary>
    private FunctionConf_PergolaAutoFeet _paf;
    private Transform _rootBlind;
    private Transform _rootBlindExtension;
    /// <summary>
    /// Container under RootPivot that holds every fabric mesh; the getter finds a child named blind
    /// or creates one at the pivot's origin, then caches it.
    /// </summary>
    public Transform RootBlind
    {
        get
        {
            // Unity's null check also treats a destroyed transform as missing, so a container
            // destroyed elsewhere is looked up or created again.
            if (_rootBlind != null) return _rootBlind;

            // An existing container is reused so that rebuilding does not stack duplicate
            // containers.
            _rootBlind = _paf.RootPivot.Find("blind");

            if (_rootBlind == null)
            {
                // An identity local transform makes blind positions, which are given relative to
                // this container, equal to positions in the pivot's space.
                _rootBlind = new GameObject("blind").transform;
                _rootBlind.parent = _paf.RootPivot;
                _rootBlind.localPosition = Vector3.zero;
                _rootBlind.localRotation = Quaternion.identity;
                _rootBlind.localScale = Vector3.one;
            }

            return _rootBlind;
        }
        set
        {
            _rootBlind = value;
        }
    }
    /// <summary>
    /// Same find-or-create pattern as RootBlind, for the container named blindExt that holds
    /// rollers, tracks and ballasts.
    /// </summary>
    public Transform RootBlindExtension
    {
        get
        {
            if (_rootBlindExtension != null) return _rootBlindExtension;

            _rootBlindExtension = _paf.RootPivot.Find("blindExt");
            if (_rootBlindExtension == null)
            {
                _rootBlindExtension = new GameObject("blindExt").transform;
                _rootBlindExtension.parent = _paf.RootPivot;
                _rootBlindExtension.localPosition = Vector3.zero;
                _rootBlindExtension.localRotation = Quaternion.identity;
                _rootBlindExtension.localScale = Vector3.one;
            }

            return _rootBlindExtension;
        }
        set { _rootBlindExtension = value; }
    }

    /// <summary>
    /// Removes every fabric mesh and every extension part and leaves both containers empty, so the
    /// next build creates fresh objects.
    /// </summary>
    public void Clear()
    {
        // Children are gathered first and destroyed afterwards, so the loops do not walk a
        // hierarchy that is changing under them.
        List<GameObject> toDestroy = new List<GameObject>();

        foreach (Transform child in RootBlind)
            toDestroy.Add(child.gameObject);

        foreach (Transform child in RootBlindExtension)
            toDestroy.Add(child.gameObject);

        // DestroyImmediate removes the objects at once, so a Find in the same frame, as the build
        // methods do, no longer sees them.
        foreach (GameObject go in toDestroy)
            DestroyImmediate(go);

    }

    /// <summary>
    /// Stores origin only; this must happen before the Root properties or Build, which dereference
    /// _paf.
    /// </summary>
    public void Init(Transform parent, FunctionConf_PergolaAutoFeet origin)
    {
        _paf = origin;
    }

    /// <summary>
    /// Coroutine, because the material step may wait for an asset bundle. The side loop below
    /// depends on MatBlind being final, since BuildSingleBlind assigns MatBlind to each fabric.
    /// </summary>
    public IEnumerator Build(FunctionConf_PergolaAutoFeet.Bay bay, Vector4 nsew)
    {
        // Material selection comes from the designer function registered as Blind; its
        // configuration maps the slot blind to a color chart key.
        var pergolaDesigner = _paf.GetFuncPD("Blind");
        var config = pergolaDesigner.GetMaterialsConfiguration(false);
        if(config != null && config.ContainsKey("blind"))
        {
            if (pergolaDesigner.ColorChart != null && pergolaDesigner.ColorChart.ContainsKey(config["blind"]))
            {
                var cce = pergolaDesigner.ColorChart[config["blind"]];
                // Loading is skipped when the current material's name already begins with the
                // chart entry's file name, so a repeated build with the same choice loads nothing.
                if (!MatBlind.name.StartsWith(cce.FileName))
                {
                    // Only the Material type changes MatBlind here; Color and Texture entries
                    // leave the current material as it is.
                    switch(cce.Type)
                    {
                        case Function_PergolaDesigner.ColorChartType.Color:
                            break;
                        case Function_PergolaDesigner.ColorChartType.Texture:
                            break;
                        case Function_PergolaDesigner.ColorChartType.Material:
                            // Bundle path and version come from the library of the object model
                            // that this component's ObjData belongs to.
                            var lib = GetComponent<ObjData>().ObjectModel.GetLibrary();
                            yield return UsefulFunctions.LoadAssetBundle(lib.AssetBundlePath, lib.Version);
                            // The shared loading flag is polled once per frame until it clears,
                            // and only then is the result read from LoadedAssetBundle.
                            while (UsefulFunctions.isLoadingAssetBundle)
                                yield return new WaitForEndOfFrame();
                            var ab = UsefulFunctions.LoadedAssetBundle;
                            if (ab != null)
                            {
                                var m = ab.LoadAsset<Material>(cce.FileName);
                                // If the bundle has no material with that name, MatBlind keeps its
                                // previous value.
                                if( m != null)
                                {
                                    MatBlind = m;
                                }
                                // The bundle is unloaded once the material has been taken from it;
                                // this runs only when a bundle was obtained.
                                yield return UsefulFunctions.UnloadAssetBundle(ab);
                            }
                            break;
                    }
                }
            }
        }
        else
        {
            // Without a blind entry the material is not changed, and building continues with the
            // current MatBlind.
            Debug.Log("config is null or doesnt contain key 'blind'");
        }

        /// Set config and associate to feet

        if (nsew.x.Equals(1))
        {
            // nsew holds one flag per side in the order N, S, E, W, and a side is selected only
            // when its component is exactly 1. The foot fetched for the side is passed to
            // TestBlindSide as its middle foot.
            var f = _paf.GetFeetBySide(bay, "_N");
            var bd = GetBlindData(bay, "_N");

            // A side is built only when its data exists, is Active and passes TestBlindSide. The
            // opening is applied by a separate coroutine that waits until the designer has
            // finished applying materials.
            if (bd != null && bd.Active && TestBlindSide(bay, "_N", f, bd.blindMode))
            {
                BuildSingleBlind(bay, "_N");
                StartCoroutine(ApplyBlindOpening(bay, "_N"));
            }
        }

        // South uses nsew.y; east (z) and west (w) below repeat the same steps.
        if (nsew.y.Equals(1))
        {
            var f = _paf.GetFeetBySide(bay, "_S");
            var bd = GetBlindData(bay, "_S");

            if (bd != null && bd.Active && TestBlindSide(bay, "_S", f, bd.blindMode))
            {
                BuildSingleBlind(bay, "_S");
                StartCoroutine(ApplyBlindOpening(bay, "_S"));
            }
        }

        if (nsew.z.Equals(1))
        {
            var f = _paf.GetFeetBySide(bay, "_E");
            var bd = GetBlindData(bay, "_E");

            if (bd != null && bd.Active && TestBlindSide(bay, "_E", f, bd.blindMode))
            {
                BuildSingleBlind(bay, "_E");
                StartCoroutine(ApplyBlindOpening(bay, "_E"));
            }
        }

        if (nsew.w.Equals(1))
        {
            var f = _paf.GetFeetBySide(bay, "_W");
            var bd = GetBlindData(bay, "_W");

            if (bd != null && bd.Active && TestBlindSide(bay, "_W", f, bd.blindMode))
            {
                BuildSingleBlind(bay, "_W");
                StartCoroutine(ApplyBlindOpening(bay, "_W"));
            }
        }
    }


    /// <summary>
    /// Reads the layout SaveOption writes: a count, then for each entry the key, Active, Opening,
    /// blindMode, blindType and MaterialIndex. Previous data is dropped first, and a repeated key
    /// keeps the last entry read.
    /// </summary>
    public void LoadOption(BinaryReader buf)
    {
        int size = buf.ReadInt32();
        _blindsData.Clear();

        for (int i = 0; i < size; i++)
        {
            string key = buf.ReadString();
            PergolaBlindData bay = new PergolaBlindData();

            bay.Active = buf.ReadBoolean();
            bay.Opening = buf.ReadSingle();
            bay.blindMode = buf.ReadBoolean();
            bay.blindType = buf.ReadBoolean();
            bay.MaterialIndex = buf.ReadInt32();

            // Indexer assignment rather than Add, so a duplicate key overwrites the earlier entry
            // instead of throwing.
            _blindsData[key] = bay;
        }
    }

    /// <summary>
    /// Writes the count, then each entry in the field order LoadOption reads; changing one order
    /// without the other misaligns every later value.
    /// </summary>
    public void SaveOption(BinaryWriter buf)
    {
        buf.Write(_blindsData.Count);

        foreach (var entry in _blindsData)
        {
            var key = entry.Key;
            var bay = entry.Value;

            buf.Write(key);
            buf.Write(bay.Active);
            buf.Write(bay.Opening);
            buf.Write(bay.blindMode);
            buf.Write(bay.blindType);
            buf.Write(bay.MaterialIndex);
        }
    }

    /// <summary>
    /// Flattens the data into an ArrayList: index 0 holds the count, followed by six values per
    /// entry (key, Active, Opening, blindMode, blindType, MaterialIndex). Two blinds give 1 + 2 * 6
    /// = 13 items.
    /// </summary>
    public ArrayList GetConfig()
    {
        var options = new ArrayList();
        options.Add(_blindsData.Count);

        foreach (var entry in _blindsData)
        {
            var key = entry.Key;
            object bt = entry.Value;
            var bay = (PergolaBlindData)bt;

            options.Add(key);
            options.Add(bay.Active);
            options.Add(bay.Opening);
            options.Add(bay.blindMode);
            options.Add(bay.blindType);
            options.Add(bay.MaterialIndex);
        }

        return options;
    }

    /// <summary>
    /// Reverse of GetConfig. The casts are unboxing casts, so each item must have exactly the boxed
    /// type GetConfig stores (int, string, bool, float), or an InvalidCastException is thrown.
    /// </summary>
    public void SetConfig(ArrayList al)
    {
        _blindsData.Clear();

        int i = 0;
        // i walks the flat list and ends at 1 + 6 * size.
        var size = (int)al[i++];
        for (int j = 0; j < size; j++)
        {
            string key = (string)al[i++];
            PergolaBlindData bay = new PergolaBlindData();

            bay.Active = (bool)al[i++];
            bay.Opening = (float)al[i++];
            bay.blindMode = (bool)al[i++];
            bay.blindType = (bool)al[i++];
            bay.MaterialIndex = (int)al[i++];

            _blindsData[key] = bay;
        }

    }

    /// <summary>
    /// Creates or reuses the fabric mesh for one side, sizes it from Opening and the surrounding
    /// feet, then builds the roller, tracks and ballast. Returns without changes when the side has
    /// no data.
    /// </summary>
    private void BuildSingleBlind(FunctionConf_PergolaAutoFeet.Bay bay, string side)
    {
        string b = bay.Name + side;
        if (!_blindsData.ContainsKey(b)) return;
        PergolaBlindData bd = _blindsData[b];

        // The fabric is found by its key (bay B1 on side _N gives B1_N), so each rebuild moves the
        // same object.
        Transform t = RootBlind.Find(b);

        if (t == null)
        {
            GameObject go = GameObject.Instantiate(meshRef);
            go.AddComponent<TagSelection>();
            t = go.transform;
            t.parent = RootBlind;
            t.name = b;
            ObjData.FixShaders(t.gameObject);
        }

        // Assigned on every build, so a material Build has just loaded also reaches meshes that
        // already exist.
        t.GetComponentInChildren<MeshRenderer>().material = MatBlind;

        // Drop height is the full pergola height when blindMode is true, and the height less
        // unwinderH otherwise. Example: Height 2.5, unwinderH 0.2, inside blind, Opening 0.25
        // gives targetHeight 2.3, h 0.575 and y 2.0125.
        float unwinderHeight_sub = (bd.blindMode ? 0f : unwinderH);
        float targetHeight = _paf.Height - unwinderHeight_sub;
        float h = bd.Opening * targetHeight;
        // y is targetHeight less half of h; UpdateBlindOpening repeats this formula, and the
        // ballast sits at targetHeight - h (1.725 in the example).
        float y = targetHeight - h / 2;

        // Each side sets a position from Pos3D in the bay's local frame, a turn about Y (N 0, S
        // 180, E 90, W 270) and an X scale equal to the span covered. N and S span Width along x;
        // E and W span Depth along z.
        switch(side)
        {
            case "_N":
                // Outside blind: placed CurtainTrackDepth beyond the north edge and
                // CurtainTrackWidth narrower than the bay, with no feet adjustment.
                if(bd.blindMode)
                {
                    t.localPosition = bay.Pos3D + new Vector3(bay.Width / 2, y, bay.Depth + CurtainTrackDepth);
                    // Rotation is reset before Rotate because Rotate is relative; without the
                    // reset, each rebuild would add another turn.
                    t.localRotation = Quaternion.identity;
                    t.Rotate(new Vector3(0, 0, 0));
                    t.localScale = new Vector3(bay.Width - CurtainTrackWidth, h, 1);
                } else
                {
                    // w0 and w1 extend the fabric at the west and east ends: by a full feetSize
                    // where that corner foot is hidden, by half a feetSize where a neighbouring
                    // bay exists on that side, otherwise not at all. w_ is their sum.
                    float w0 = 0f;
                    float w1 = 0f;
                    float w_ = 0f;
                    if(_paf.GetFeetBySide(bay, "_NW").Hidden)
                    {
                        w0 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    } else if(_paf.GetBay(bay.PosW - 1, bay.PosD, true) != null)
                    {
                        w0 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    if (_paf.GetFeetBySide(bay, "_NE").Hidden)
                    {
                        w1 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW + 1, bay.PosD, true) != null)
                    {
                        w1 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    // The center shifts by (w1 - w0) / 2. Example: Width 3, feetSize 0.1, NW
                    // hidden, nothing to the east gives w0 0.1, w1 0, center x 1.45 and X scale 3
                    // - 0.2 - 0.01 + 0.1 = 2.89.
                    t.localPosition = bay.Pos3D + new Vector3(bay.Width / 2 + (w1 - w0) / 2, y, bay.Depth - CurtainTrackDepth);
                    t.localRotation = Quaternion.identity;
                    t.Rotate(new Vector3(0, 0, 0));
                    // Scale starts from the width between two feet, less a 0.01 margin, then adds
                    // back the end extensions.
                    t.localScale = new Vector3(bay.Width - _paf.feetSize * 2 - 0.01f + w_, h, 1);
                }

                break;
            // South mirrors north: the edge is at z 0, the outside offset goes toward negative z,
            // and the mesh is turned 180 degrees.
            case "_S":
                if (bd.blindMode)
                {
                    t.localPosition = bay.Pos3D + new Vector3(bay.Width / 2, y, -CurtainTrackDepth);
                    t.localRotation = Quaternion.identity;
                    t.Rotate(new Vector3(0, 180, 0));
                    t.localScale = new Vector3(bay.Width - CurtainTrackWidth, h, 1);

                } else
                {
                    float w0 = 0f;
                    float w1 = 0f;
                    float w_ = 0f;
                    // South uses the SW and SE corner feet; the neighbour tests still look west
                    // and east along PosW.
                    if (_paf.GetFeetBySide(bay, "_SW").Hidden)
                    {
                        w0 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW - 1, bay.PosD, true) != null)
                    {
                        w0 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    if (_paf.GetFeetBySide(bay, "_SE").Hidden)
                    {
                        w1 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW + 1, bay.PosD, true) != null)
                    {
                        w1 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    t.localPosition = bay.Pos3D + new Vector3(bay.Width / 2 + (w1 - w0) / 2, y, CurtainTrackDepth);
                    t.localRotation = Quaternion.identity;
                    t.Rotate(new Vector3(0, 180, 0));
                    t.localScale = new Vector3(bay.Width - _paf.feetSize * 2 - 0.01f + w_, h, 1);
                }
                break;
            // East and west span Depth along z. The end extensions use the SE/NE (or SW/NW) feet
            // and neighbours along PosD, with w0 at the south end.
            case "_E":
                if (bd.blindMode)
                {
                    t.localPosition = bay.Pos3D + new Vector3(bay.Width + CurtainTrackDepth, y, bay.Depth / 2);
                    t.localRotation = Quaternion.identity;
                    t.Rotate(new Vector3(0, 90, 0));
                    t.localScale = new Vector3(bay.Depth - CurtainTrackWidth, h, 1);
                }
                else
                {
                    float w0 = 0f;
                    float w1 = 0f;
                    float w_ = 0f;
                    if (_paf.GetFeetBySide(bay, "_SE").Hidden)
                    {
                        w0 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW, bay.PosD - 1, true) != null)
                    {
                        w0 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    if (_paf.GetFeetBySide(bay, "_NE").Hidden)
                    {
                        w1 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW, bay.PosD + 1, true) != null)
                    {
                        w1 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    // The center shifts along z here, because this fabric runs along the depth.
                    t.localPosition = bay.Pos3D + new Vector3(bay.Width - CurtainTrackDepth, y, bay.Depth / 2 + (w1 - w0) / 2);
                    t.localRotation = Quaternion.identity;
                    t.Rotate(new Vector3(0, 90, 0));
                    t.localScale = new Vector3(bay.Depth - _paf.feetSize * 2 - 0.01f + w_, h, 1);
                }
                break;
            case "_W":
                if (bd.blindMode)
                {
                    t.localPosition = bay.Pos3D + new Vector3(-CurtainTrackDepth, y, bay.Depth / 2 );
                    t.localRotation = Quaternion.identity;
                    t.Rotate(new Vector3(0, 270, 0));
                    t.localScale = new Vector3(bay.Depth - CurtainTrackWidth, h, 1);
                }
                else
                {
                    float w0 = 0f;
                    float w1 = 0f;
                    float w_ = 0f;
                    if (_paf.GetFeetBySide(bay, "_SW").Hidden)
                    {
                        w0 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW, bay.PosD - 1, true) != null)
                    {
                        w0 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    if (_paf.GetFeetBySide(bay, "_NW").Hidden)
                    {
                        w1 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW, bay.PosD + 1, true) != null)
                    {
                        w1 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    t.localPosition = bay.Pos3D + new Vector3(CurtainTrackDepth, y, bay.Depth / 2 + (w1 - w0) / 2);
                    t.localRotation = Quaternion.identity;
                    t.Rotate(new Vector3(0, 270, 0));
                    t.localScale = new Vector3(bay.Depth - _paf.feetSize * 2 - 0.01f + w_, h, 1);

                }
                break;

        }

        // ApplyShader goes on the root when the root has a renderer, and otherwise on its first
        // child.
        if( t.gameObject.GetComponent<Renderer>())
        {
            t.gameObject.AddComponent<ApplyShader>();
        } else
        {
            t.GetChild(0).gameObject.AddComponent<ApplyShader>();
        }

        // Extension parts follow the fabric on every build; BuildSingleExtension returns early for
        // an inactive side.
        BuildSingleExtension(bay, side);
    }


    /// <summary>
    /// Creates or reuses four parts under RootBlindExtension, keyed from the side key: roller _ext,
    /// tracks _extL and _extR, and ballast _extB, all in the pergola frame material. It then places
    /// them according to side and blindMode.
    /// </summary>
    private void BuildSingleExtension(FunctionConf_PergolaAutoFeet.Bay bay, string side)
    {
        string b = bay.Name + side;
        if (!_blindsData.ContainsKey(b)) return;
        PergolaBlindData bd = _blindsData[b];

        // An inactive side gets no parts, and any parts it already has are left untouched.
        if (!bd.Active) 
            return;

        // Find-or-create keeps one object per suffix, so rebuilding moves parts instead of adding
        // more.
        Transform r = RootBlindExtension.Find(b + "_ext");

        if(r == null)
        {
            GameObject rl = Instantiate(extensionRef);
            rl.AddComponent<TagSelection>();
            r = rl.transform;
            r.parent = RootBlindExtension;
            r.name = b + "_ext";

            ObjData.FixShaders(r.gameObject);
        }

        // Rotation is reset before the Rotate calls below because Rotate is relative; without the
        // reset, each rebuild would add another turn.
        r.localRotation = Quaternion.identity;
        r.gameObject.GetComponent<MeshRenderer>().material = _paf.MatFrame;

        Transform tr = RootBlindExtension.Find(b + "_extL");

        if (tr == null)
        {
            // The prefab is chosen by blindMode only here, at creation; a reused track keeps
            // whichever prefab it was made from.
            GameObject rl = Instantiate(bd.blindMode ? trackExtRef : trackIntRef);
            rl.AddComponent<TagSelection>();
            tr = rl.transform;
            tr.parent = RootBlindExtension;
            tr.name = b + "_extL";

            ObjData.FixShaders(tr.gameObject);
        }

        tr.localRotation = Quaternion.identity;
        tr.gameObject.GetComponent<MeshRenderer>().material = _paf.MatFrame;

        // Second track, at the other end of the span, created the same way as the first.
        Transform tl = RootBlindExtension.Find(b + "_extR");

        if (tl == null)
        {
            GameObject rl = Instantiate(bd.blindMode ? trackExtRef : trackIntRef);
            rl.AddComponent<TagSelection>();
            tl = rl.transform;
            tl.parent = RootBlindExtension;
            tl.name = b + "_extR";

            ObjData.FixShaders(tl.gameObject);
        }

        tl.localRotation = Quaternion.identity;
        tl.gameObject.GetComponent<MeshRenderer>().material = _paf.MatFrame;

        // Ballast bar that follows the fabric's lower edge.
        Transform ballast = RootBlindExtension.Find(b + "_extB");

        if (ballast == null)
        {
            GameObject rl = Instantiate(ballastRef);
            rl.AddComponent<TagSelection>();
            ballast = rl.transform;
            ballast.parent = RootBlindExtension;
            ballast.name = b + "_extB";

            ObjData.FixShaders(ballast.gameObject);
        }

        ballast.localRotation = Quaternion.identity;
        ballast.gameObject.GetComponent<MeshRenderer>().material = _paf.MatFrame;

        // Same drop height as BuildSingleBlind, so the ballast lines up with the fabric's lower
        // edge.
        float unwinderHeight_sub = (bd.blindMode ? 0f : unwinderH);
        float targetHeight = _paf.Height - unwinderHeight_sub;
        float h = targetHeight * bd.Opening;
        float y;
        float w0;
        float w1;
        float w_;
        switch (side)
        {
            case "_N":
                if (bd.blindMode)
                {
                    // Outside roller: half unwinderH above the pergola height and half unwinderD
                    // beyond the edge, turned 90 degrees about Z so that its scaled Y axis, which
                    // carries the bay width, runs along x.
                    r.localPosition = bay.Pos3D + new Vector3(bay.Width / 2, _paf.Height + unwinderH / 2, bay.Depth + unwinderD / 2);
                    r.Rotate(new Vector3(0, 0, 90));
                    // Every scale vector is multiplied by 10, so the 0.1 cross-section becomes 1
                    // and the length becomes ten times the span; Width 3 gives 30.
                    r.localScale = new Vector3(0.1f, bay.Width, 0.1f) * 10;

                    // Outside tracks stand at each end, half a track depth in from the corner,
                    // full Height tall and centered at Height / 2.
                    tr.localPosition = bay.Pos3D + new Vector3(CurtainTrackDepth / 2, _paf.Height / 2, bay.Depth + CurtainTrackDepth);
                    tr.Rotate(new Vector3(180, 0, 0));
                    tr.localScale = new Vector3(0.1f, _paf.Height, 0.1f) * 10;

                    tl.localPosition = bay.Pos3D + new Vector3(bay.Width - CurtainTrackDepth / 2, _paf.Height / 2, bay.Depth + CurtainTrackDepth);
                    tl.Rotate(new Vector3(0, 180, 0));
                    tl.localScale = new Vector3(0.1f, _paf.Height, 0.1f) * 10;

                    // The ballast's y, targetHeight - h, is the fabric's lower edge; with Height
                    // 2.5 and Opening 0.25 it is at 1.875.
                    y = targetHeight - h;
                    ballast.localPosition = bay.Pos3D + new Vector3(bay.Width / 2, y, bay.Depth + CurtainTrackDepth);
                    ballast.Rotate(new Vector3(0, 0, 0));
                    ballast.localScale = new Vector3(bay.Width - CurtainTrackWidth, 0.1f, 0.1f) * 10;
                } else
                {
                    // Inside parts recompute the same corner extensions as BuildSingleBlind, so
                    // roller, tracks and ballast line up with the fabric.
                    w0 = 0f;
                    w1 = 0f;
                    w_ = 0f;
                    if (_paf.GetFeetBySide(bay, "_NW").Hidden)
                    {
                        w0 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW - 1, bay.PosD, true) != null)
                    {
                        w0 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    if (_paf.GetFeetBySide(bay, "_NE").Hidden)
                    {
                        w1 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW + 1, bay.PosD, true) != null)
                    {
                        w1 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    // Inside roller: half unwinderH below the pergola height and half unwinderD
                    // inside the edge. Its length matches the fabric's width without the 0.01
                    // margin.
                    r.localPosition = bay.Pos3D + new Vector3(bay.Width / 2 + (w1 - w0) / 2, _paf.Height - unwinderH / 2, bay.Depth - unwinderD / 2);
                    r.Rotate(new Vector3(0, 0, 90));
                    r.localScale = new Vector3(0.1f, bay.Width - _paf.feetSize * 2 + w_, 0.1f) * 10;

                    // Each inside track starts one foot's width plus half a track depth in from
                    // its corner, pulled back by w0 or w1 where the fabric was extended. Example:
                    // feetSize 0.1 and w0 0 give x 0.1125; the height is Height - unwinderH.
                    tr.localPosition = bay.Pos3D + new Vector3(_paf.feetSize + CurtainTrackDepth / 2 - w0, (_paf.Height - unwinderH) / 2, bay.Depth - CurtainTrackDepth);
                    tr.Rotate(new Vector3(180, 0, 0));
                    tr.localScale = new Vector3(0.1f, _paf.Height - unwinderH, 0.1f) * 10;

                    tl.localPosition = bay.Pos3D + new Vector3(bay.Width - _paf.feetSize - CurtainTrackDepth / 2 + w1, (_paf.Height - unwinderH) / 2, bay.Depth - CurtainTrackDepth);
                    tl.Rotate(new Vector3(0, 180, 0));
                    tl.localScale = new Vector3(0.1f, _paf.Height - unwinderH, 0.1f) * 10;

                    y = targetHeight - h;
                    ballast.localPosition = bay.Pos3D + new Vector3(bay.Width / 2 + (w1 - w0) / 2, y, bay.Depth - CurtainTrackDepth);
                    ballast.Rotate(new Vector3(0, 0, 0));
                    // The ballast is CurtainTrackWidth shorter than the extended span, rather than
                    // 0.01 shorter like the fabric.
                    ballast.localScale = new Vector3(bay.Width - _paf.feetSize * 2 - CurtainTrackWidth + w_, 0.1f, 0.1f) * 10;
                }

                break;
            case "_S":
                if (bd.blindMode)
                {
                    // South outside parts mirror north, with offsets toward negative z.
                    r.localPosition = bay.Pos3D + new Vector3(bay.Width / 2, _paf.Height + unwinderH / 2, - unwinderD / 2);
                    r.Rotate(new Vector3(0, 0, 90));
                    r.localScale = new Vector3(0.1f, bay.Width, 0.1f) * 10;

                    tr.localPosition = bay.Pos3D + new Vector3(CurtainTrackDepth / 2, _paf.Height / 2, -CurtainTrackDepth);
                    tr.Rotate(new Vector3(0, 0, 0));
                    tr.localScale = new Vector3(0.1f, _paf.Height, 0.1f) * 10;

                    tl.localPosition = bay.Pos3D + new Vector3(bay.Width - CurtainTrackDepth / 2, _paf.Height / 2, -CurtainTrackDepth);
                    tl.Rotate(new Vector3(180, 180, 0));
                    tl.localScale = new Vector3(0.1f, _paf.Height, 0.1f) * 10;

                    y = targetHeight - h;
                    ballast.localPosition = bay.Pos3D + new Vector3(bay.Width / 2, y, -CurtainTrackDepth);
                    ballast.Rotate(new Vector3(0, 0, 0));
                    ballast.localScale = new Vector3(bay.Width - CurtainTrackWidth, 0.1f, 0.1f) * 10;
                } else
                {
                    w0 = 0f;
                    w1 = 0f;
                    w_ = 0f;
                    if (_paf.GetFeetBySide(bay, "_SW").Hidden)
                    {
                        w0 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW - 1, bay.PosD, true) != null)
                    {
                        w0 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    if (_paf.GetFeetBySide(bay, "_SE").Hidden)
                    {
                        w1 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW + 1, bay.PosD, true) != null)
                    {
                        w1 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    r.localPosition = bay.Pos3D + new Vector3(bay.Width / 2 + (w1 - w0) / 2, _paf.Height - unwinderH / 2, unwinderD / 2);
                    r.Rotate(new Vector3(0, 0, 90));
                    r.localScale = new Vector3(0.1f, bay.Width - _paf.feetSize * 2 + w_, 0.1f) * 10;

                    tr.localPosition = bay.Pos3D + new Vector3(_paf.feetSize + CurtainTrackDepth / 2 - w0, (_paf.Height - unwinderH) / 2, CurtainTrackDepth);
                    tr.Rotate(new Vector3(0, 0, 0));
                    tr.localScale = new Vector3(0.1f, _paf.Height - unwinderH, 0.1f) * 10;

                    tl.localPosition = bay.Pos3D + new Vector3(bay.Width - _paf.feetSize - CurtainTrackDepth / 2 + w1, (_paf.Height - unwinderH) / 2, CurtainTrackDepth);
                    tl.Rotate(new Vector3(180, 180, 0));
                    tl.localScale = new Vector3(0.1f, _paf.Height - unwinderH, 0.1f) * 10;


                    y = targetHeight - h;
                    ballast.localPosition = bay.Pos3D + new Vector3(bay.Width / 2 + (w1 - w0) / 2, y, CurtainTrackDepth);
                    ballast.Rotate(new Vector3(0, 0, 0));
                    ballast.localScale = new Vector3(bay.Width - _paf.feetSize * 2 - CurtainTrackWidth + w_, 0.1f, 0.1f) * 10;
                }
                break;
            case "_E":
                if (bd.blindMode)
                {
                    // East roller is turned 90 degrees about Y and about Z, so its length runs
                    // along z with the bay depth.
                    r.localPosition = bay.Pos3D + new Vector3(bay.Width + unwinderD / 2, _paf.Height + unwinderH / 2, bay.Depth / 2);
                    r.Rotate(new Vector3(0, 90, 90));
                    r.localScale = new Vector3(0.1f, bay.Depth, 0.1f) * 10;

                    tr.localPosition = bay.Pos3D + new Vector3(bay.Width + CurtainTrackDepth, _paf.Height / 2, CurtainTrackDepth / 2);
                    tr.Rotate(new Vector3(0, 270, 0));
                    tr.localScale = new Vector3(0.1f, _paf.Height, 0.1f) * 10;

                    tl.localPosition = bay.Pos3D + new Vector3(bay.Width + CurtainTrackDepth, _paf.Height / 2, bay.Depth - CurtainTrackDepth / 2);
                    tl.Rotate(new Vector3(180, 90, 0));
                    tl.localScale = new Vector3(0.1f, _paf.Height, 0.1f) * 10;


                    y = targetHeight - h;
                    ballast.localPosition = bay.Pos3D + new Vector3(bay.Width + CurtainTrackDepth, y, bay.Depth / 2);
                    ballast.Rotate(new Vector3(0, 90, 0));
                    ballast.localScale = new Vector3(bay.Depth - CurtainTrackWidth, 0.1f, 0.1f) * 10;
                }
                else
                {
                    w0 = 0f;
                    w1 = 0f;
                    w_ = 0f;
                    if (_paf.GetFeetBySide(bay, "_SE").Hidden)
                    {
                        w0 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW, bay.PosD - 1, true) != null)
                    {
                        w0 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    if (_paf.GetFeetBySide(bay, "_NE").Hidden)
                    {
                        w1 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW, bay.PosD + 1, true) != null)
                    {
                        w1 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    r.localPosition = bay.Pos3D + new Vector3(bay.Width - unwinderD / 2, _paf.Height - unwinderH / 2, bay.Depth / 2 + (w1 - w0) / 2);
                    r.Rotate(new Vector3(0, 90, 90));
                    r.localScale = new Vector3(0.1f, bay.Depth - _paf.feetSize * 2 + w_, 0.1f) * 10;

                    tr.localPosition = bay.Pos3D + new Vector3(bay.Width - CurtainTrackDepth, (_paf.Height - unwinderH) / 2, _paf.feetSize + CurtainTrackDepth / 2 - w0);
                    tr.Rotate(new Vector3(0, 270, 0));
                    tr.localScale = new Vector3(0.1f, _paf.Height - unwinderH, 0.1f) * 10;

                    tl.localPosition = bay.Pos3D + new Vector3(bay.Width - CurtainTrackDepth, (_paf.Height - unwinderH) / 2, bay.Depth - _paf.feetSize - CurtainTrackDepth / 2 + w1);
                    tl.Rotate(new Vector3(180, 90, 0));
                    tl.localScale = new Vector3(0.1f, _paf.Height - unwinderH, 0.1f) * 10;

                    y = targetHeight - h;
                    ballast.localPosition = bay.Pos3D + new Vector3(bay.Width - CurtainTrackDepth, y, bay.Depth / 2 + (w1 - w0) / 2);
                    ballast.Rotate(new Vector3(0, 90, 0));
                    ballast.localScale = new Vector3(bay.Depth - _paf.feetSize * 2 - CurtainTrackWidth + w_, 0.1f, 0.1f) * 10;
                }

                break;
            case "_W":
                if (bd.blindMode)
                {
                    r.localPosition = bay.Pos3D + new Vector3(-unwinderD / 2, _paf.Height + unwinderH / 2 , bay.Depth / 2);
                    r.Rotate(new Vector3(0, 90, 90));
                    r.localScale = new Vector3(0.1f, bay.Depth, 0.1f) * 10;

                    tr.localPosition = bay.Pos3D + new Vector3(-CurtainTrackDepth, _paf.Height / 2, CurtainTrackDepth / 2);
                    tr.Rotate(new Vector3(180, 270, 0));
                    tr.localScale = new Vector3(0.1f, _paf.Height, 0.1f) * 10;

                    tl.localPosition = bay.Pos3D + new Vector3(-CurtainTrackDepth, _paf.Height / 2, bay.Depth - CurtainTrackDepth / 2);
                    tl.Rotate(new Vector3(0, 90, 0));
                    tl.localScale = new Vector3(0.1f, _paf.Height, 0.1f) * 10;

                    y = targetHeight - h;
                    ballast.localPosition = bay.Pos3D + new Vector3(-CurtainTrackDepth, y, bay.Depth / 2);
                    ballast.Rotate(new Vector3(0, 90, 0));
                    ballast.localScale = new Vector3(bay.Depth - CurtainTrackWidth, 0.1f, 0.1f) * 10;
                }
                else
                {
                    w0 = 0f;
                    w1 = 0f;
                    w_ = 0f;
                    if (_paf.GetFeetBySide(bay, "_SW").Hidden)
                    {
                        w0 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW, bay.PosD - 1, true) != null)
                    {
                        w0 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    if (_paf.GetFeetBySide(bay, "_NW").Hidden)
                    {
                        w1 = _paf.feetSize;
                        w_ += _paf.feetSize;
                    }
                    else if (_paf.GetBay(bay.PosW, bay.PosD + 1, true) != null)
                    {
                        w1 = _paf.feetSize / 2;
                        w_ += _paf.feetSize / 2;
                    }

                    // West inside parts use the SW and NW feet and neighbours along PosD, as
                    // BuildSingleBlind does.
                    r.localPosition = bay.Pos3D + new Vector3(unwinderD / 2, _paf.Height - unwinderH / 2, bay.Depth / 2 + (w1 - w0) / 2);
                    r.Rotate(new Vector3(0, 90, 90));
                    r.localScale = new Vector3(0.1f, bay.Depth - _paf.feetSize * 2 + w_, 0.1f) * 10;

                    tr.localPosition = bay.Pos3D + new Vector3(CurtainTrackDepth, (_paf.Height - unwinderH) / 2, _paf.feetSize + CurtainTrackDepth / 2 - w0);
                    tr.Rotate(new Vector3(180, 270, 0));
                    tr.localScale = new Vector3(0.1f, _paf.Height - unwinderH, 0.1f) * 10;

                    tl.localPosition = bay.Pos3D + new Vector3(CurtainTrackDepth, (_paf.Height - unwinderH) / 2, bay.Depth - _paf.feetSize - CurtainTrackDepth / 2 + w1);
                    tl.Rotate(new Vector3(0, 90, 0));
                    tl.localScale = new Vector3(0.1f, _paf.Height - unwinderH, 0.1f) * 10;

                    y = targetHeight - h;
                    ballast.localPosition = bay.Pos3D + new Vector3(CurtainTrackDepth, y, bay.Depth / 2 + (w1 - w0) / 2);
                    ballast.Rotate(new Vector3(0, 90, 0));
                    ballast.localScale = new Vector3(bay.Depth - _paf.feetSize * 2 - CurtainTrackWidth + w_, 0.1f, 0.1f) * 10;
                }

                break;

        }
    }

    /// <summary>
    /// Returns the stored data for the bay and side, or null when none has been set.
    /// </summary>
    public PergolaBlindData GetBlindData(FunctionConf_PergolaAutoFeet.Bay bay, string side)
    {
        string b = bay.Name + side;

        if (!_blindsData.ContainsKey(b))
            return null;

        return _blindsData[b];
    }
    /// <summary>
    /// Adds or replaces the entry; nothing is rebuilt until Build runs again.
    /// </summary>
    public void SetBlindData(FunctionConf_PergolaAutoFeet.Bay bay, string side, PergolaBlindData bd)
    {
        string b = bay.Name + side;

        _blindsData[b] = bd;
    }


    /// <summary>
    /// Test if the blind instance for the side is viable, comparing the distance for the middle feet and surrounding bays are too big.
    /// </summary>
    public bool TestBlindSide(FunctionConf_PergolaAutoFeet.Bay bay, string side, FunctionConf_PergolaAutoFeet.Feet middleFeet, bool blindMode)
    {
        // A null bay fails at once.
        if (bay != null)
        {
            // test collects reasons to reject the side, and the method returns its negation.
            bool test = false;
            float dw = 0f;
            float dw_ = 0f;
            var bd = GetBlindData(bay, side);

            switch (side)
            {
                case "_N":
                    // A bay adjacent on this side (north is PosD + 1) rejects the side whatever
                    // the spans are.
                    test |= _paf.GetBay(bay.PosW, bay.PosD + 1, true) != null;

                    var f0 = _paf.GetFeetBySide(bay, "_NW");
                    var f1 = _paf.GetFeetBySide(bay, "_NE");

                    // With a visible middle foot, data present and an inside blind, the span is
                    // split in two: dw from the NW foot to the middle foot, and dw_ from there to
                    // the NE foot. Each is reduced by feetSize where its corner foot is visible.
                    if (middleFeet != null && !middleFeet.Hidden && f0 != null && f1 != null && bd != null && !blindMode)
                    {
                        float wm0 = middleFeet.go3D.transform.localPosition.x - f0.go3D.transform.localPosition.x;
                        float wms = _paf.feetSize;
                        if (f0.Hidden)
                        {
                            // wms ends as 0 for a hidden NW foot and as feetSize otherwise.
                            wms *= 0;
                        }
                        else
                        {
                            wms *= 1;
                        }

                        // Example: NW foot at x 0, middle foot at 1.5, NE foot at 3, feetSize 0.1,
                        // both corners visible gives dw 1.4 and dw_ 1.4.
                        dw = Mathf.Abs(wm0 - wms);

                        dw_ = Mathf.Abs(f1.go3D.transform.localPosition.x - middleFeet.go3D.transform.localPosition.x - _paf.feetSize *(f1.Hidden?0:1));

                    }
                    else
                    {
                        // Otherwise a single span: the bay width less feetSize per visible corner
                        // foot for inside blinds or missing data, or the full width for an outside
                        // blind. Width 3, feetSize 0.1 and both feet visible give 2.8.
                        dw = Mathf.Abs(bay.Width - (bd == null || !blindMode ? _paf.feetSize * ( (f0.Hidden? 0: 1) + (f1.Hidden? 0:1) ) : 0 ));
                    }
                    break;

                case "_S":
                    // South rejects when a bay exists at PosD - 1 and measures along x from the SW
                    // foot.
                    test |= _paf.GetBay(bay.PosW, bay.PosD - 1, true) != null;

                    var f2 = _paf.GetFeetBySide(bay, "_SW");
                    var f3 = _paf.GetFeetBySide(bay, "_SE");

                    if (middleFeet != null && !middleFeet.Hidden && f2 != null && f3 != null && bd != null && !blindMode)
                    {
                        float wm0 = middleFeet.go3D.transform.localPosition.x - f2.go3D.transform.localPosition.x;
                        float wms = _paf.feetSize;
                        if (f2.Hidden)
                        {
                            wms *= 0;
                        }
                        else
                        {
                            wms *= 1;
                        }

                        dw = Mathf.Abs(wm0 - wms);

                        dw_ = Mathf.Abs(f3.go3D.transform.localPosition.x - middleFeet.go3D.transform.localPosition.x - _paf.feetSize * (f3.Hidden ? 0 : 1));
                    }
                    else
                    {
                        dw = Mathf.Abs(bay.Width - (bd == null || !blindMode ? _paf.feetSize * ((f2.Hidden ? 0 : 1) + (f3.Hidden ? 0 : 1)) : 0));
                    }
                    break;

                case "_E":
                    // East rejects when a bay exists at PosW + 1 and measures along z from the SE
                    // foot.
                    test |= _paf.GetBay(bay.PosW + 1, bay.PosD, true) != null;

                    var f4 = _paf.GetFeetBySide(bay, "_SE");
                    var f5 = _paf.GetFeetBySide(bay, "_NE");

                    if (middleFeet != null && !middleFeet.Hidden && f4 != null && f5 != null && bd != null && !blindMode)
                    {
                        float wm0 = middleFeet.go3D.transform.localPosition.z - f4.go3D.transform.localPosition.z;
                        float wms = _paf.feetSize;
                        if (f4.Hidden)
                        {
                            wms *= 0;
                        }
                        else
                        {
                            wms *= 1;
                        }

                        dw = Mathf.Abs(wm0 - wms);

                        dw_ = Mathf.Abs(f5.go3D.transform.localPosition.z - middleFeet.go3D.transform.localPosition.z - _paf.feetSize * (f5.Hidden ? 0 : 1));
                    }
                    else
                    {
                        dw = Mathf.Abs(bay.Depth - (bd == null || !blindMode ? _paf.feetSize * ((f4.Hidden ? 0 : 1) + (f5.Hidden ? 0 : 1)) : 0));
                    }
                    break;

                case "_W":
                    // West rejects when a bay exists at PosW - 1 and measures along z from the SW
                    // foot.
                    test |= _paf.GetBay(bay.PosW - 1, bay.PosD, true) != null;

                    var f6 = _paf.GetFeetBySide(bay, "_SW");
                    var f7 = _paf.GetFeetBySide(bay, "_NW");

                    if (middleFeet != null && !middleFeet.Hidden && f6 != null && f7 != null && bd != null && !blindMode)
                    {
                        float wm0 = middleFeet.go3D.transform.localPosition.z - f6.go3D.transform.localPosition.z;
                        float wms = _paf.feetSize;
                        if (f6.Hidden)
                        {
                            wms *= 0;
                        }
                        else
                        {
                            wms *= 1;
                        }

                        dw = Mathf.Abs(wm0 - wms);

                        dw_ = Mathf.Abs(f7.go3D.transform.localPosition.z - middleFeet.go3D.transform.localPosition.z - _paf.feetSize * (f7.Hidden ? 0 : 1));
                    }
                    else
                    {
                        dw = Mathf.Abs(bay.Depth - (bd == null || !blindMode ? _paf.feetSize * ((f6.Hidden ? 0 : 1) + (f7.Hidden ? 0 : 1)) : 0));
                    }

                    break;
            }

            // Minimum chosen by blindType; missing data falls back to widthMinT.
            float wmin = bd != null ? ( !bd.blindType ? widthMinT : widthMinC ) : widthMinT;

            // A span of exactly 0 is not checked, and dw_ stays 0 whenever the single-span branch
            // ran. Example: widthMinT 0.5 and widthMax 6 let dw 2.8 pass, while dw 0.3 fails.
            if(!dw.Equals(0f))
                test |= (dw < wmin || dw > widthMax);
            if (!dw_.Equals(0f))
                test |= (dw_ < wmin || dw_ > widthMax);

            return !test;
        }
        else
        {
            return false;
        }
    }


    /// <summary>
    /// Drops all stored blind data without touching built objects.
    /// </summary>
    private void CleanData()    
    {
        _blindsData.Clear();
    }

    /// <summary>
    /// Resizes an existing fabric to its current Opening and moves its ballast, without rebuilding.
    /// Returns early when there is no data or no fabric object.
    /// </summary>
    public void UpdateBlindOpening(FunctionConf_PergolaAutoFeet.Bay bay, string side)
    {
        string b = bay.Name + side;
        PergolaBlindData bd = GetBlindData(bay, side);

        if (bd == null) 
            return;

        Transform t = RootBlind.Find(b);

        if(t == null)
        { 
            Debug.Log("TR is null: " + b + " : " + bay.Name);
            return;
        } 

        var o = bd.Opening;

        // Same height formula as BuildSingleBlind, so a rebuild and an update place the fabric in
        // the same spot.
        float unwinderHeight_sub = (bd.blindMode ? 0f : unwinderH);
        float targetHeight = _paf.Height - unwinderHeight_sub;
        float h = o * targetHeight;
        float y = targetHeight - h / 2;

        // Only y of position and y of scale change; x, z and rotation keep what BuildSingleBlind
        // set.
        var s = t.transform.localPosition;
        s.y = y;
        Vector3 s1 = t.localScale;
        s1.y = h;

        t.transform.localPosition = s;
        t.transform.localScale = s1;

        // Texture Y tiling is set equal to Opening (0.25 gives 0.25) on _Diffuse if the material
        // has it, otherwise on _AlphaTex; with neither property the texture is left as it is.
        var r = t.GetComponentInChildren<Renderer>();

        if (r != null)
        {
            if (r.material.HasProperty("_Diffuse"))
            {
                var ts = r.material.GetTextureScale("_Diffuse");
                ts.y = o;
                r.material.SetTextureScale("_Diffuse", ts);
            }
            else if (r.material.HasProperty("_AlphaTex"))
            {
                var ts = r.material.GetTextureScale("_AlphaTex");
                ts.y = o;
                r.material.SetTextureScale("_AlphaTex", ts);
            }
        }

        // The ballast is found by its _extB key and moved to targetHeight - h, the fabric's lower
        // edge, matching BuildSingleExtension.
        string B = bay.Name + side + "_extB";
        Transform K = RootBlindExtension.Find(B);

        var T = K.localPosition;
        T.y = targetHeight - h;
        K.localPosition = T;
    }

    /// <summary>
    /// Coroutine that Build starts for each built side. It waits frame by frame until the Blind
    /// designer has no material application pending and data exists for the side, then applies the
    /// opening once.
    /// </summary>
    public IEnumerator ApplyBlindOpening(FunctionConf_PergolaAutoFeet.Bay bay, string side)
    {
        Function_PergolaDesigner funcPD = _paf.GetFuncPD("Blind");
        while (funcPD.ApplyingMaterial > 0)
            yield return new WaitForEndOfFrame();

        // A null bay or an empty side skips the update.
        if(bay != null && side != null && side != string.Empty)
        {
            while(GetBlindData(bay, side) == null)
                yield return new WaitForEndOfFrame();

            UpdateBlindOpening(bay, side);
        }
    }
}
