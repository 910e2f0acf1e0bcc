/*
 * Builds and refreshes the blades of one pergola bay under a shared "blade2" child of the owner's
 * pivot. Init must run first: it stores the owning FunctionConf_PergolaAutoFeet, which RootBlade
 * needs, and sets the opening angle. Build is a coroutine. It may first swap the blade material
 * from an asset bundle. It then creates or reuses named blades along the depth or the width,
 * splitting each blade into two halves when the span is over the limit, and deletes leftovers.
 * Last, it records the end blade positions and applies retraction from them. Options are persisted
 * through a BinaryReader/BinaryWriter pair and an ArrayList config.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Blade_PAF2 : MonoBehaviour, IPergolaAutoFeet
{
    public GameObject meshRefS;
    public GameObject meshRefP;
    public Material refMat;
    [HideInInspector]
    public float blade180_doubleBay = 6.1f;
    [HideInInspector]
    public float blade230_doubleBay = 7f;
    /// <summary>
    /// bladeS and bladeP are span limits for the S and P meshes. When the bay span across the
    /// blades exceeds the active limit, each blade is split into two half-length pieces.
    /// </summary>
    public float bladeS;
    public float bladeP;
    /// <summary>
    /// Spacing between neighbouring blades, and the divisor used to count how many blades fit in
    /// the inner span.
    /// </summary>
    public float bladeW;
    /// <summary>
    /// angleOpenMin and angleOpenMax are only read by Init, which starts the opening at their
    /// midpoint.
    /// </summary>
    public float angleOpenMin;
    public float angleOpenMax;
    FunctionConf_PergolaAutoFeet _paf;
    /// <summary>
    /// These are the local positions of the first and last blade children, captured at the end of
    /// Build. UpdateBladesRetraction measures its span and clamps against them, so it gives
    /// meaningful results only after a Build.
    /// </summary>
    Vector3 _minBladePos;
    Vector3 _maxBladePos;
    public Transform RootBlade
    {
        // Looks up a child named "blade2" under _paf.RootPivot, creating it with an identity local
        // transform if absent, and caches it. Because _paf is read here, Init must have run before
        // the first access.
        get
        {
            if (_rootBlade != null) return _rootBlade;

            _rootBlade = _paf.RootPivot.Find("blade2");
            if (_rootBlade == null)
            {
                _rootBlade = new GameObject("blade2").transform;
                _rootBlade.parent = _paf.RootPivot;
                _rootBlade.localPosition = Vector3.zero;
                _rootBlade.localRotation = Quaternion.identity;
                _rootBlade.localScale = Vector3.one;
            }
            return _rootBlade;
        }
        set
        {
            _rootBlade = value;
        }
    }
    Transform _rootBlade;

    /// <summary>
    /// True selects meshRefS and the bladeS limit, false selects meshRefP and bladeP. Awake
    /// defaults it to true, and LoadOption may overwrite it.
    /// </summary>
    public bool TypeBlade { get; set; }

    bool _bladesOrientation;
    public bool BladesOrientation { get => _bladesOrientation; set => _bladesOrientation = value; }

    float _bladesOpening;
    public float BladesOpening { get => _bladesOpening; set => _bladesOpening = value; }

    float _bladesRetract;
    public float BladesRetract { get => _bladesRetract; set => _bladesRetract = value; }

    private void Awake()
    {
        // The event is static, so OnDestroy removes the handler again. The handler only stores the
        // orientation; blades are rearranged on the next Build.
        PergolaAutoFeetEvents.bladesDirChange += UpdateBladesDir;
        TypeBlade = true;
    }

    private void OnDestroy()
    {
        PergolaAutoFeetEvents.bladesDirChange -= UpdateBladesDir;
    }

    public void Clear()
    {
        // Children are gathered first because destroying them while enumerating the transform
        // would change the set being iterated.
        List<GameObject> elem = new List<GameObject>();
        foreach (Transform child in RootBlade)
        {
            elem.Add(child.gameObject);
        }
        foreach (var i in elem)
        {
            DestroyImmediate(i);
        }
    }

    public void Init(Transform parent, FunctionConf_PergolaAutoFeet origin)
    {
        _paf = origin;
        ObjData.FixShader(refMat);
        // For example, with min 10 and max 90 the opening starts at 50 degrees.
        _bladesOpening = (angleOpenMax + angleOpenMin) / 2f;

    }

    public IEnumerator Build(FunctionConf_PergolaAutoFeet.Bay bay, Vector4 nsew)
    {
        // The inner span is the bay size less 0.1; blade counts and blade lengths come from it.
        float innerD = bay.Depth - 0.1f;
        float innerW = bay.Width - 0.1f;
        // Blades sit above the frame: frame height plus half the beam height plus 0.07.
        float innerH = _paf.Height + _paf.beamSizeH / 2f + 0.07f;
        int countX;

        int cntr = Mathf.FloorToInt(innerW / bladeW);
        // For example, innerW 3.9 and bladeW 0.2 give cntr 19 and cntrx (6 + 6 + 1) / 2 = 6. The
        // width offset then becomes Width/2 - 1.2 + 0.02. The W/E branch keeps this width-based
        // offset; the N/S branch recomputes it from the depth.
        int cntrx = (cntr / 3 + cntr / 3 + cntr % 3) / 2;
        Vector3 offsetcntr = new Vector3(bay.Width / 2f - cntrx * bladeW + 0.02f, 0, bay.Depth / 2f);

        // change material start
        float left;
        Function_PergolaDesigner funcPD = _paf.GetFuncPD("Blade");
        Dictionary<string, int> matConf = funcPD.GetMaterialsConfiguration(false);
        // A material change is attempted only when a blade entry exists in both the material
        // configuration and the colour chart.
        if (matConf != null && matConf.ContainsKey("blade") && funcPD.ColorChart != null && funcPD.ColorChart.ContainsKey(matConf["blade"]))
        {
            Function_PergolaDesigner.ColorChartEntry entry = funcPD.ColorChart[matConf["blade"]];
            // If the current material's name already starts with the entry's file name, the bundle
            // is not reloaded.
            if (!refMat.name.StartsWith(entry.FileName))
            {
                switch (entry.Type)
                {
                    case Function_PergolaDesigner.ColorChartType.Color:
                        break;

                    case Function_PergolaDesigner.ColorChartType.Texture:
                        break;

                    // Only Material entries change refMat. Color and Texture entries leave it as
                    // it is.
                    case Function_PergolaDesigner.ColorChartType.Material:
                        OSLib lib = GetComponent<ObjData>().ObjectModel.GetLibrary();
                        yield return UsefulFunctions.LoadAssetBundle(lib.AssetBundlePath, lib.Version);
                        // The coroutine yields each frame until the shared loading flag clears,
                        // then reads the bundle that UsefulFunctions exposes.
                        while (UsefulFunctions.isLoadingAssetBundle)
                        {
                            yield return new WaitForEndOfFrame();
                        }
                        AssetBundle assetBundle = UsefulFunctions.LoadedAssetBundle;
                        if (assetBundle != null)
                        {
                            Material savedMaterial = assetBundle.LoadAsset<Material>(entry.FileName);
                            if (savedMaterial != null)
                            {
                                refMat = savedMaterial;
                                ObjData.FixShader(refMat);
                            }
                            // The bundle is unloaded once the material has been taken from it.
                            // refMat keeps the loaded Material reference.
                            yield return UsefulFunctions.UnloadAssetBundle(assetBundle);
                        }
                        break;
                }
            }
        }
        // change material end

        if (_bladesOrientation)
        {
            // blades orientation N / S
            cntr = Mathf.FloorToInt(innerD / bladeW);
            cntrx = (cntr / 3 + cntr / 3 + cntr % 3) / 2;
            offsetcntr = new Vector3(bay.Width / 2, 0, bay.Depth / 2f - cntrx * bladeW + 0.02f);
            // Only a third of the blades that would fit in the depth are used. left centres them:
            // with countX 5 and bladeW 0.2, left is 0.4, so the z offsets are 0.4, 0.2, 0, -0.2
            // and -0.4.
            countX = Mathf.FloorToInt(innerD / bladeW) / 3;
            left = countX * bladeW / 2 - (bladeW / 2);
            float usedBladeLimit = TypeBlade ? bladeS : bladeP;
            // Blades run along the width here, so the width is compared with the active limit.
            if (bay.Width <= usedBladeLimit)
            {
                for (int ix = 0; ix < countX; ix++)
                {
                    string n = bay.Name + "_blade_" + ix.ToString("00");
                    Transform blade = RootBlade.Find(n);
                    if (blade == null)
                    {
                        // Blades are found by name and reused across Builds. Only missing ones are
                        // instantiated, tagged and parented, but every blade is re-materialed and
                        // repositioned on each call.
                        GameObject src = Instantiate(TypeBlade ? meshRefS : meshRefP);
                        blade = src.transform;
                        blade.gameObject.AddComponent<TagSelection>();
                        blade.name = n;
                        blade.parent = RootBlade;

                        ObjData.FixShaders(blade.gameObject);
                    }
                    blade.GetComponent<Renderer>().material = refMat;

                    blade.localPosition = bay.Pos3D + offsetcntr + new Vector3(0, innerH, left - ix * bladeW);
                    blade.localRotation = Quaternion.identity;
                    // Rotating from identity leaves a pitch equal to BladesOpening about the local
                    // x axis.
                    blade.Rotate(new Vector3(BladesOpening, 0, 0));
                    // The local x scale is the blade length: the full inner width here, half
                    // lengths in the split case.
                    blade.localScale = new Vector3(innerW, 0.6f, 0.6f);
                }
            }
            else
            {
                // The owner is asked for a middle beam before the split blades are laid out.
                _paf.CreateBeam(bay, _bladesOrientation);

                // double blade
                float leftWMargin = innerW / 4f + 0.025f;
                float SingleBladeLengthW = innerW / 2f - 0.05f;
                for (int ix = 0; ix < countX; ix++)
                {
                    string n = bay.Name + "_blade_" + ix.ToString("00");
                    Transform blade = RootBlade.Find(n + "a");
                    if (blade == null)
                    {
                        GameObject src = Instantiate(TypeBlade ? meshRefS : meshRefP);
                        blade = src.transform;
                        blade.gameObject.AddComponent<TagSelection>();
                        blade.name = n + "a";
                        blade.parent = RootBlade;

                        ObjData.FixShaders(blade.gameObject);
                    }
                    blade.GetComponent<Renderer>().material = refMat;

                    blade.localPosition = bay.Pos3D + offsetcntr + new Vector3(-leftWMargin, innerH, left - ix * bladeW);
                    blade.localRotation = Quaternion.identity;
                    blade.Rotate(new Vector3(BladesOpening, 0, 0));
                    blade.localScale = new Vector3(SingleBladeLengthW, 0.6f, 0.6f);

                    blade = RootBlade.Find(n + "b");
                    if (blade == null)
                    {
                        GameObject src = Instantiate(TypeBlade ? meshRefS : meshRefP);
                        blade = src.transform;
                        blade.gameObject.AddComponent<TagSelection>();
                        blade.name = n + "b";
                        blade.parent = RootBlade;

                        ObjData.FixShaders(blade.gameObject);
                    }
                    blade.GetComponent<Renderer>().material = refMat;

                    blade.localPosition = bay.Pos3D + offsetcntr + new Vector3(leftWMargin, innerH, left - ix * bladeW);
                    blade.localRotation = Quaternion.identity;
                    blade.Rotate(new Vector3(BladesOpening, 0, 0));
                    blade.localScale = new Vector3(SingleBladeLengthW, 0.6f, 0.6f);
                }
            }

            // destroy past blades
            for (int ix = 0; ix < 100; ix++)
            {
                string n = bay.Name + "_blade_" + ix.ToString("00");
                Transform blade = RootBlade.Find(n);
                // An unsuffixed blade is removed when its index is past countX or when the bay is
                // now in split mode. Halves a and b are removed when their index is past countX or
                // when the bay is now in single mode.
                if (blade != null && (ix >= countX || bay.Width > usedBladeLimit))
                {
                    DestroyImmediate(blade.gameObject);
                }
                blade = RootBlade.Find(n + "a");
                if (blade != null && (ix >= countX || bay.Width <= usedBladeLimit))
                {
                    DestroyImmediate(blade.gameObject);
                }
                blade = RootBlade.Find(n + "b");
                if (blade != null && (ix >= countX || bay.Width <= usedBladeLimit))
                {
                    DestroyImmediate(blade.gameObject);
                }
            }
        }
        else
        {
            // blades orientation W / E
            countX = Mathf.FloorToInt(innerW / bladeW);
            // A name containing "ONE" reduces the count to a third, as in the N/S branch.
            if (gameObject.name.Contains("ONE"))
            {
                countX = Mathf.FloorToInt(innerW / bladeW) / 3;
            }
            left = countX * bladeW / 2 - (bladeW / 2);
            float usedBladeLimit = TypeBlade ? bladeS : bladeP;
            if (bay.Depth <= usedBladeLimit)
            {

                for (int ix = 0; ix < countX; ix++)
                {
                    string n = bay.Name + "_blade_" + ix.ToString("00");
                    Transform blade = RootBlade.Find(n);
                    if (blade == null)
                    {
                        GameObject src = Instantiate(TypeBlade ? meshRefS : meshRefP);
                        blade = src.transform;
                        blade.gameObject.AddComponent<TagSelection>();
                        blade.name = n;
                        blade.parent = RootBlade;

                        ObjData.FixShaders(blade.gameObject);
                    }
                    blade.GetComponent<Renderer>().material = refMat;

                    // x grows with the index and is centred by left. For example, countX 4 and
                    // bladeW 0.2 give offsets -0.3, -0.1, 0.1 and 0.3.
                    blade.localPosition = bay.Pos3D + offsetcntr + new Vector3(ix * bladeW - left, innerH, 0);
                    blade.localRotation = Quaternion.identity;
                    blade.Rotate(new Vector3(BladesOpening, 90, 0));
                    blade.localScale = new Vector3(innerD, 0.6f, 0.6f);
                }
            }
            else
            {
                // Blades run along the depth here, so the split is decided by the depth and the
                // two halves sit at plus and minus topDMargin in z.
                _paf.CreateBeam(bay, _bladesOrientation);

                // double blade
                float topDMargin = innerD / 4f + 0.025f;
                float SingleBladeLengthD = innerD / 2f - 0.05f;
                for (int ix = 0; ix < countX; ix++)
                {
                    string n = bay.Name + "_blade_" + ix.ToString("00");
                    Transform blade = RootBlade.Find(n + "a");
                    if (blade == null)
                    {
                        GameObject src = Instantiate(TypeBlade ? meshRefS : meshRefP);
                        blade = src.transform;
                        blade.gameObject.AddComponent<TagSelection>();
                        blade.name = n + "a";
                        blade.parent = RootBlade;

                        ObjData.FixShaders(blade.gameObject);
                    }
                    blade.GetComponent<Renderer>().material = refMat;

                    blade.localPosition = bay.Pos3D + offsetcntr + new Vector3(ix * bladeW - left, innerH, topDMargin);
                    blade.localRotation = Quaternion.identity;
                    blade.Rotate(new Vector3(BladesOpening, 90, 0));
                    blade.localScale = new Vector3(SingleBladeLengthD, 0.6f, 0.6f);

                    blade = RootBlade.Find(n + "b");
                    if (blade == null)
                    {
                        GameObject src = Instantiate(TypeBlade ? meshRefS : meshRefP);
                        blade = src.transform;
                        blade.gameObject.AddComponent<TagSelection>();
                        blade.name = n + "b";
                        blade.transform.parent = RootBlade;

                        ObjData.FixShaders(blade.gameObject);
                    }
                    blade.GetComponent<Renderer>().material = refMat;

                    blade.localPosition = bay.Pos3D + offsetcntr + new Vector3(ix * bladeW - left, innerH, -topDMargin);
                    blade.localRotation = Quaternion.identity;
                    blade.Rotate(new Vector3(BladesOpening, 90, 0));
                    blade.localScale = new Vector3(SingleBladeLengthD, 0.6f, 0.6f);
                }
            }

            // destroy past blades
            for (int ix = 0; ix < 100; ix++)
            {
                string n = bay.Name + "_blade_" + ix.ToString("00");
                Transform blade = RootBlade.Find(n);
                if (blade != null && (ix >= countX || bay.Depth > usedBladeLimit))
                {
                    DestroyImmediate(blade.gameObject);
                }
                blade = RootBlade.Find(n + "a");
                if (blade != null && (ix >= countX || bay.Depth <= usedBladeLimit))
                {
                    DestroyImmediate(blade.gameObject);
                }
                blade = RootBlade.Find(n + "b");
                if (blade != null && (ix >= countX || bay.Depth <= usedBladeLimit))
                {
                    DestroyImmediate(blade.gameObject);
                }
            }
        }

        // _rootBlade is already cached here because the cleanup loop went through RootBlade. The
        // end positions assume the children keep index order. In W/E mode x rises with the index,
        // so the first child is the minimum; in N/S mode z falls with the index, so the first
        // child is the maximum.
        if (_rootBlade.childCount > 0)
        {
            if (!_bladesOrientation)
            {
                _minBladePos = _rootBlade.GetChild(0).localPosition;
                _maxBladePos = _rootBlade.GetChild(_rootBlade.childCount - 1).localPosition;
            }
            else
            {
                _maxBladePos = _rootBlade.GetChild(0).localPosition;
                _minBladePos = _rootBlade.GetChild(_rootBlade.childCount - 1).localPosition;
            }
        }
        UpdateBladesRetraction();
    }

    /// <summary>
    /// The read order must match SaveOption exactly: bool, float, bool, float.
    /// </summary>
    public void LoadOption(BinaryReader buf)
    {
        TypeBlade = buf.ReadBoolean();
        BladesOpening = buf.ReadSingle();
        BladesOrientation = buf.ReadBoolean();
        BladesRetract = buf.ReadSingle();
    }

    public void SaveOption(BinaryWriter buf)
    {
        buf.Write(TypeBlade);
        buf.Write(BladesOpening);
        buf.Write(BladesOrientation);
        buf.Write(BladesRetract);
    }

    /// <summary>
    /// SetConfig reads the list back in the same order: opening, then material.
    /// </summary>
    public ArrayList GetConfig()
    {
        ArrayList al = new ArrayList();
        al.Add(BladesOpening);
        al.Add(refMat);
        return al;
    }

    public void SetConfig(ArrayList al)
    {
        int i = 0;
        // The casts throw if the list holds other types or in a different order.
        BladesOpening = (float)al[i++];
        refMat = (Material)al[i++];
    }

    /// <summary>
    /// Re-applies the same rotation Build gives, pitch BladesOpening plus a 90 degree yaw for W/E,
    /// to every blade without rebuilding them.
    /// </summary>
    void UpdateBladesOrientation()
    {
        Vector3 rot;
        // The zero quaternion is only a holder; assigning eulerAngles replaces it.
        Quaternion q = new Quaternion(0, 0, 0, 0);
        if (BladesOrientation)
        {
            rot = new Vector3(BladesOpening, 0, 0);
        }
        else
        {
            rot = new Vector3(BladesOpening, 90, 0);
        }
        q.eulerAngles = rot;

        foreach (Transform bTr in RootBlade)
        {
            bTr.localRotation = q;
        }
    }

    /// <summary>
    /// Slides every blade toward the minimum end by a share of the span and clamps each so the
    /// blades stack with a small spacing. A BladesRetract of 100 moves them by 88% of the span.
    /// </summary>
    void UpdateBladesRetraction()
    {
        int cnt = 0;
        foreach (var b in RootBlade)
        {
            cnt++;
        }
        float xWLen;
        float singleBLength;

        if (BladesOrientation)
        {
            // For example, min.z -1, max.z 1, cnt 5 and retract 100 give xWLen 1.76 and
            // singleBLength 0.048. The first blade goes from 1 to -0.76, inside its limit of
            // -0.808. The last goes from -1 to -2.76 and is clamped to -1.
            float fullWLen = (_maxBladePos.z - _minBladePos.z);
            xWLen = fullWLen * 0.88f * _bladesRetract / 100f;
            // With no children cnt is 0, but then the loop below moves nothing.
            singleBLength = fullWLen * 0.12f / cnt;
            int it = 0;
            foreach (Transform bTr in RootBlade)
            {
                Vector3 pos = bTr.localPosition;
                pos.z -= xWLen;
                // Blade it may stay no higher than it stacked steps below the maximum and no lower
                // than (cnt - 1 - it) steps above the minimum, so neighbours never cross.
                float max = _maxBladePos.z - singleBLength * it;
                if (pos.z > max) pos.z = max;
                float min = _minBladePos.z + singleBLength * (cnt - 1 - it);
                if (pos.z < min) pos.z = min;
                bTr.localPosition = pos;
                it++;
            }
        }
        else
        {
            float fullDLen = (_maxBladePos.x - _minBladePos.x);
            xWLen = fullDLen * 0.88f * _bladesRetract / 100f;
            singleBLength = fullDLen * 0.12f / cnt;

            int it = 0;
            foreach (Transform bTr in RootBlade)
            {
                Vector3 pos = bTr.localPosition;
                pos.x -= xWLen;
                // In the W/E case the bounds are mirrored, because here the first child is the
                // minimum end.
                float max = _maxBladePos.x - singleBLength * (cnt - 1 - it);
                if (pos.x > max) pos.x = max;
                float min = _minBladePos.x + singleBLength * it;
                if (pos.x < min) pos.x = min;
                bTr.localPosition = pos;
                it++;
            }
        }
    }
    /// <summary>
    /// Handler for PergolaAutoFeetEvents.bladesDirChange. It only stores the orientation, which
    /// Build and SaveOption read later.
    /// </summary>
    void UpdateBladesDir(bool b)
    {
        BladesOrientation = b;
    }
}
