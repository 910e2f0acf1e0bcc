/*
 * Builds and updates the louvre blades of one pergola bay under a "blade3" transform, which is
 * found or created below the configuration's root pivot. Init must run first, because it stores
 * the FunctionConf_PergolaAutoFeet that RootBlade and Build read. Build is a coroutine: it may
 * first swap the blade material from an asset bundle, then lays out, reuses or destroys blade
 * objects by name, records the first and last blade positions, and finally applies retraction.
 * Orientation, opening, retraction and blade type are plain state set by the event handler,
 * LoadOption or SetConfig, and they reach the scene only on the next Build.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class Blade_PAF3 : MonoBehaviour, IPergolaAutoFeet
{
    public GameObject meshRefS;
    public GameObject meshRefP;
    public Material refMat;
    /// <summary>
    /// Bay size thresholds (bladeS for S blades, bladeP for P blades): when the bay's span along
    /// the blades is at or below this value, each blade is one piece; above it, each blade is split
    /// into an "a" half and a "b" half.
    /// </summary>
    public float bladeS;
    public float bladeP;
    /// <summary>
    /// Pitch between neighbouring blades, and also the unit used to count how many blades fit in
    /// the inner width or depth.
    /// </summary>
    public float bladeW;
    public float angleOpenMin;
    public float angleOpenMax;
    [HideInInspector]
    public float blade180_doubleBay = 6.1f;
    [HideInInspector]
    public float blade230_doubleBay = 7f;
    private FunctionConf_PergolaAutoFeet _paf;

    /// <summary>
    /// Local positions of the first and last child of the root blade, taken near the end of Build;
    /// UpdateBladesRetraction measures its travel and its clamps against them.
    /// </summary>
    private Vector3 _minBladePos;
    private Vector3 _maxBladePos;

    private Transform _rootBlade;
    public Transform RootBlade
    {
        // Returns the cached container; on first use it looks up "blade3" under _paf.RootPivot and
        // creates it with an identity local transform if absent, so _paf must already be set by
        // Init.
        get
        {
            if (_rootBlade != null)
            {
                return _rootBlade;
            }

            _rootBlade = _paf.RootPivot.Find("blade3");
            if (_rootBlade == null)
            {
                _rootBlade = new GameObject("blade3").transform;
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

    /// <summary>
    /// True picks meshRefS and bladeS, false picks meshRefP and bladeP; Awake sets it true and
    /// LoadOption may override it.
    /// </summary>
    public bool TypeBlade { get; set; }

    /// <summary>
    /// True lays blades across the depth, stepping along z with each blade spanning the width;
    /// false steps along x, with blades turned 90 degrees about y to span the depth.
    /// </summary>
    public bool BladesOrientation
    {
        get { return _bladesOrientation; }
        set { _bladesOrientation = value; }
    }

    public float BladesOpening
    {
        get { return _bladesOpening; }
        set { _bladesOpening = value; }
    }

    /// <summary>
    /// Read as a percentage in UpdateBladesRetraction: it is divided by 100 and scales 88 percent
    /// of the span between the first and last blade.
    /// </summary>
    public float BladesRetract
    {
        get { return _bladesRetract; }
        set { _bladesRetract = value; }
    }
    private bool _bladesOrientation;
    private float _bladesOpening;
    private float _bladesRetract;


    void Awake()
    {
        // Subscribed here and removed in OnDestroy, so a destroyed component is not left in the
        // static event's invocation list.
        PergolaAutoFeetEvents.bladesDirChange += UpdateBladesDir;
        TypeBlade = true;
    }

    void OnDestroy()
    {
        PergolaAutoFeetEvents.bladesDirChange -= UpdateBladesDir;
    }

    public void Clear()
    {
        // Children are copied to a list before any are destroyed, so the loop does not alter the
        // hierarchy it is enumerating.
        List<GameObject> blade = new List<GameObject>();
        foreach (Transform b in RootBlade)
        {
            blade.Add(b.gameObject);
        }
        foreach (GameObject b in blade)
        {
            DestroyImmediate(b);
        }
    }

    public void Init(Transform parent, FunctionConf_PergolaAutoFeet origin)
    {
        _paf = origin;
        ObjData.FixShader(refMat);

        // Starts the opening angle halfway between the limits; for example, min 0 and max 90 give
        // 45.
        _bladesOpening = (angleOpenMax + angleOpenMin) / 2;
    }

    public IEnumerator Build(FunctionConf_PergolaAutoFeet.Bay bay, Vector4 nsew)
    {
        // The inner span takes 0.1 off each bay dimension; innerH puts blades 0.07 above the
        // middle of the beam's height.
        float innerD = bay.Depth - 0.1f;
        float innerW = bay.Width - 0.1f;
        float innerH = _paf.Height + _paf.beamSizeH / 2 + 0.07f;
        int count;

        // With innerW 3.9 and bladeW 0.2, countUnit is 19 and halfUnit is (6 + 6 + 1) / 2 = 6 in
        // integer division, so offset.x is Width / 2 + 1.18. The length branch recomputes both
        // from innerD.
        int countUnit = Mathf.FloorToInt(innerW / bladeW);
        int halfUnit = (countUnit / 3 + countUnit / 3 + countUnit % 3) / 2;
        Vector3 offset = new Vector3(bay.Width / 2 + halfUnit * bladeW - 0.02f, 0, bay.Depth / 2);

        // The material is swapped only when the "blade" entry of the material configuration maps
        // to a color chart entry whose FileName does not already start refMat's name; a matching
        // name skips the bundle load.
        Function_PergolaDesigner fpd = _paf.GetFuncPD("Blade");
        var m = fpd.GetMaterialsConfiguration();
        if (m != null)
        {
            if (m.ContainsKey("blade"))
            {
                if (fpd.ColorChart != null)
                {
                    if (fpd.ColorChart.ContainsKey(m["blade"]))
                    {
                        var hchart = fpd.ColorChart[m["blade"]];
                        if (!refMat.name.StartsWith(hchart.FileName))
                        {
                            // Only the Material type does any work here; Color and Texture charts
                            // leave refMat as it is.
                            switch (hchart.Type)
                            {
                                case Function_PergolaDesigner.ColorChartType.Color:
                                    break;
                                case Function_PergolaDesigner.ColorChartType.Texture:
                                    break;
                                case Function_PergolaDesigner.ColorChartType.Material:
                                    OSLib lib = GetComponent<ObjData>().ObjectModel.GetLibrary();


                                    // Yielding the load and then polling isLoadingAssetBundle at
                                    // each end of frame makes Build wait until LoadedAssetBundle
                                    // is ready, so Build must be driven as a coroutine.
                                    yield return UsefulFunctions.LoadAssetBundle(lib.AssetBundlePath, lib.Version);
                                    while (UsefulFunctions.isLoadingAssetBundle)
                                    {
                                        yield return new WaitForEndOfFrame();
                                    }
                                    AssetBundle abundle = UsefulFunctions.LoadedAssetBundle;
                                    if (abundle != null)
                                    {
                                        // The material is looked up by the chart's FileName; if it
                                        // is not found, refMat stays unchanged, but the bundle is
                                        // still unloaded.
                                        Material mname = abundle.LoadAsset<Material>(hchart.FileName);
                                        if (mname != null)
                                        {
                                            refMat = mname;
                                            ObjData.FixShader(refMat);
                                        }
										yield return UsefulFunctions.UnloadAssetBundle(abundle);
                                    }

                                    break;
                                    
                            }
                        }
                    }
                }
            }
        }

        //Length
        if (BladesOrientation)
        {
            // Length branch: blades step along z. With innerD 2.9 and bladeW 0.2, count is 14 / 3
            // = 4 and start is 0.3, so blades sit at z 0.3, 0.1, -0.1 and -0.3, centred before
            // offset and the bay position are added.
            countUnit = Mathf.FloorToInt(innerD / bladeW);
            halfUnit = (countUnit / 3 + countUnit / 3 + countUnit % 3) / 2;
            offset = new Vector3(bay.Width / 2, 0, bay.Depth / 2 + halfUnit * bladeW - 0.02f);

            count = Mathf.FloorToInt(innerD / bladeW) / 3;
            float start = count * bladeW / 2 - bladeW/2;

            float minC = TypeBlade ? bladeS : bladeP;
            // At or below the threshold, each index gets one full-width blade; any "a" or "b"
            // halves left under that name by a split build are destroyed.
            if (bay.Width <= minC)
            {
                for (int i = 0; i < count; i++)
                {
                    // Names are the key for reuse: an existing child with this name is moved and
                    // restyled instead of being instantiated again.
                    string name = bay.Name + "_blade_" + i.ToString("00");
                    Transform tr = RootBlade.Find(name);
                    if (tr == null)
                    {
                        tr = Instantiate(TypeBlade ? meshRefS : meshRefP).transform;
                        tr.gameObject.AddComponent<TagSelection>();
                        tr.name = name;
                        tr.parent = RootBlade;
                        ObjData.FixShaders(tr.gameObject);
                    }

                    tr.GetComponent<Renderer>().material = refMat;
                    tr.localPosition = new Vector3(0, innerH, start - i * bladeW) + bay.Pos3D + offset;
                    Transform old = RootBlade.Find(name + "a");
                    if (old != null) DestroyImmediate(old.gameObject);
                    old = RootBlade.Find(name + "b");
                    if (old != null) DestroyImmediate(old.gameObject);
                    tr.localRotation = Quaternion.identity;
                    // Resetting to identity before Rotate makes the tilt absolute rather than
                    // adding to the previous build's angle; the blade is scaled along its local x
                    // to the inner width.
                    tr.Rotate(new Vector3(BladesOpening, 0, 0));
                    tr.localScale = new Vector3(innerW, 0.6f, 0.6f);
                }
            }
            else
            {
                // Above the threshold, a beam is created for the bay and each blade is split in
                // two. With innerW 3.9, rangeX is 1.0 and scaleX is 1.9, so "a" is centred at x
                // -1.0 and "b" at +1.0.
                _paf.CreateBeam(bay, BladesOrientation);
                float rangeX = innerW / 4 + 0.025f;
                float scaleX = innerW / 2 - 0.05f;

                for (int i = 0; i < count; i++)
                {
                    string name = bay.Name + "_blade_" + i.ToString("00");

                    Transform tr = RootBlade.Find(name + "a");
                    if (tr == null)
                    {
                        tr = Instantiate(TypeBlade ? meshRefS : meshRefP).transform;
                        tr.gameObject.AddComponent<TagSelection>();
                        tr.name = name + "a";
                        tr.parent = RootBlade;
                        ObjData.FixShaders(tr.gameObject);
                    }

                    tr.GetComponent<Renderer>().material = refMat;
                    tr.localPosition = new Vector3(-rangeX, innerH, start - i * bladeW) + bay.Pos3D + offset;
                    // A whole blade left under the base name by a single-piece build is removed,
                    // so it does not overlap the halves.
                    Transform old = RootBlade.Find(name);
                    if (old != null) DestroyImmediate(old.gameObject);
                    tr.localRotation = Quaternion.identity;
                    tr.Rotate(new Vector3(BladesOpening, 0, 0));
                    tr.localScale = new Vector3(scaleX, 0.6f, 0.6f);

                    tr = RootBlade.Find(name + "b");
                    if (tr == null)
                    {
                        tr = Instantiate(TypeBlade ? meshRefS : meshRefP).transform;
                        tr.gameObject.AddComponent<TagSelection>();
                        tr.name = name + "b";
                        tr.parent = RootBlade;
                        ObjData.FixShaders(tr.gameObject);
                    }
                    tr.GetComponent<Renderer>().material = refMat;
                    tr.localPosition = new Vector3(rangeX, innerH, start - i * bladeW) + bay.Pos3D + offset;
                    tr.localRotation = Quaternion.identity;
                    tr.Rotate(new Vector3(BladesOpening, 0, 0));
                    tr.localScale = new Vector3(scaleX, 0.6f, 0.6f);
                }
            }

            // Removes blades, whole or split, with indices from count up to 99 that an earlier
            // build of this bay left behind; the names use two-digit indices.
            for (int i = count; i < 100; i++)
            {
                string name = bay.Name + "_blade_" + i.ToString("00");
                Transform tr = RootBlade.Find(name);
                if (tr != null)
                {
                    DestroyImmediate(tr.gameObject);
                }
                tr = RootBlade.Find(name + "a");
                if (tr != null)
                {
                    DestroyImmediate(tr.gameObject);
                }
                tr = RootBlade.Find(name + "b");
                if (tr != null)
                {
                    DestroyImmediate(tr.gameObject);
                }
            }
        }
        else
        {
            // Width branch: blades step along x and use all of floor(innerW / bladeW), unless this
            // object's name contains "ONE", in which case only a third are used, as in the length
            // branch.
            count = Mathf.FloorToInt(innerW / bladeW);
            if (gameObject.name.Contains("ONE"))
                count = Mathf.FloorToInt(innerW / bladeW) / 3;
            float start = count * bladeW / 2 - bladeW / 2;

            float minC = TypeBlade ? bladeS : bladeP;
            if (bay.Depth <= minC)
            {
                for (int i = 0; i < count; i++)
                {
                    string name = bay.Name + "_blade_" + i.ToString("00");
                    Transform tr = RootBlade.Find(name);
                    if (tr == null)
                    {
                        tr = Instantiate(TypeBlade ? meshRefS : meshRefP).transform;
                        tr.gameObject.AddComponent<TagSelection>();
                        tr.name = name;
                        tr.parent = RootBlade;
                        ObjData.FixShaders(tr.gameObject);
                    }

                    tr.GetComponent<Renderer>().material = refMat;
                    // Here x grows with the index (i * bladeW - start), the reverse of the length
                    // branch, where z shrinks as the index rises.
                    tr.localPosition = new Vector3(i * bladeW - start, innerH, 0) + bay.Pos3D + offset;
                    Transform old = RootBlade.Find(name + "a");
                    if (old != null) DestroyImmediate(old.gameObject);
                    old = RootBlade.Find(name + "b");
                    if (old != null) DestroyImmediate(old.gameObject);
                    tr.localRotation = Quaternion.identity;
                    tr.Rotate(new Vector3(BladesOpening, 90, 0));
                    tr.localScale = new Vector3(innerD, 0.6f, 0.6f);
                }
            }
            else
            {
                // In split mode, "a" goes to +rangeZ and "b" to -rangeZ, each scaled along local x
                // to innerD / 2 - 0.05.
                _paf.CreateBeam(bay, BladesOrientation);
                float rangeZ = innerD / 4 + 0.025f;
                float scaleZ = innerD / 2 - 0.05f;

                for (int i = 0; i < count; i++)
                {
                    string name = bay.Name + "_blade_" + i.ToString("00");

                    Transform tr = RootBlade.Find(name + "a");
                    if (tr == null)
                    {
                        tr = Instantiate(TypeBlade ? meshRefS : meshRefP).transform;
                        tr.gameObject.AddComponent<TagSelection>();
                        tr.name = name + "a";
                        tr.parent = RootBlade;
                        ObjData.FixShaders(tr.gameObject);
                    }

                    tr.GetComponent<Renderer>().material = refMat;
                    tr.localPosition = new Vector3(i * bladeW - start, innerH, rangeZ) + bay.Pos3D + offset;
                    Transform old = RootBlade.Find(name);
                    if (old != null) DestroyImmediate(old.gameObject);
                    tr.localRotation = Quaternion.identity;
                    tr.Rotate(new Vector3(BladesOpening, 90, 0));
                    tr.localScale = new Vector3(scaleZ, 0.6f, 0.6f);

                    tr = RootBlade.Find(name + "b");
                    if (tr == null)
                    {
                        tr = Instantiate(TypeBlade ? meshRefS : meshRefP).transform;
                        tr.gameObject.AddComponent<TagSelection>();
                        tr.name = name + "b";
                        tr.transform.parent = RootBlade;
                        ObjData.FixShaders(tr.gameObject);
                    }
                    tr.GetComponent<Renderer>().material = refMat;
                    tr.localPosition = new Vector3(i * bladeW - start, innerH, -rangeZ) + bay.Pos3D + offset;
                    tr.localRotation = Quaternion.identity;
                    tr.Rotate(new Vector3(BladesOpening, 90, 0));
                    tr.localScale = new Vector3(scaleZ, 0.6f, 0.6f);
                }
            }

            for (int i = count; i < 100; i++)
            {
                string name = bay.Name + "_blade_" + i.ToString("00");
                Transform tr = RootBlade.Find(name);
                if (tr != null)
                {
                    DestroyImmediate(tr.gameObject);
                }
                tr = RootBlade.Find(name + "a");
                if (tr != null)
                {
                    DestroyImmediate(tr.gameObject);
                }
                tr = RootBlade.Find(name + "b");
                if (tr != null)
                {
                    DestroyImmediate(tr.gameObject);
                }
            }
        }

        //obtenir d'un crémalier les positions minimum et maximum, rapport à ça on va pouvoir modifier les crémaliers
        if (_rootBlade.childCount > 0)
        {
            // The values come from hierarchy order, not from comparing positions. Without
            // orientation, x grows with index, so child 0 is taken as the minimum; in the length
            // branch z falls with index, so child 0 is the maximum.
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

        // Retraction is applied last, on positions Build has just reset, so it does not accumulate
        // across builds.
        UpdateBladesRetraction();
    }

    public void LoadOption(BinaryReader buf)
    {
        // The field order must match SaveOption exactly: bool type, float opening, bool
        // orientation, float retract.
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
    /// Index 0 holds the opening and index 1 the material; SetConfig reads them back in that order
    /// with casts, so its list must follow the same layout.
    /// </summary>
    public System.Collections.ArrayList GetConfig()
    {
        System.Collections.ArrayList t = new System.Collections.ArrayList();
        t.Add(BladesOpening);
        t.Add(refMat);
        return t;
    }

    public void SetConfig(System.Collections.ArrayList al) 
    {
        int k = 0;
        BladesOpening = (float)al[k++];
        refMat = (Material)al[k++];
    }

    /// <summary>
    /// Applies one absolute rotation to every child of the root blade, with the 90 degree turn
    /// about y only when orientation is false; unlike Build, it does not move or resize blades.
    /// </summary>
    private void UpdateBladesOrientation()
    {
        Vector3 angles;
        Quaternion myQuaternion = new Quaternion(0, 0, 0, 0);
        if (BladesOrientation)
        {
            angles = new Vector3(BladesOpening, 0, 0);
        }
        else
        {
            angles = new Vector3(BladesOpening, 90, 0);
        }

        myQuaternion.eulerAngles = angles;
        foreach (Transform t in RootBlade)
        {
            t.localRotation = myQuaternion;
        }
    }

    private void UpdateBladesRetraction()
    {
        // Counting by enumeration gives the number of direct children, split halves included.
        int count = 0;
        foreach (Transform t in RootBlade)
        {
            count++;
        }

        float moveDistance;
        float moveDistanceElem;

        if (BladesOrientation)
        {

            // With diffPos 2.0, retract 50 and 10 children, moveDistance is 2.0 * 0.88 * 50 / 100
            // = 0.88 and moveDistanceElem is 0.24 / 10 = 0.024; every blade shifts 0.88 toward
            // lower z and is then clamped.
            float diffPos = _maxBladePos.z - _minBladePos.z;
            moveDistance = diffPos * 0.88f * _bladesRetract / 100;
            moveDistanceElem = +(diffPos * 0.12f) / count;
            
            int compt = 0;
            foreach (Transform t in RootBlade)
            {
                Vector3 localPos = t.localPosition;
                localPos.z -= moveDistance;

                // The clamps stack blades at the ends: the blade at position compt cannot go above
                // max minus compt steps or below min plus (count - 1 - compt) steps, so at full
                // retraction they pack toward the minimum end within about 12 percent of the span.
                float newMax = _maxBladePos.z - moveDistanceElem * compt;//_maxBladePos et _minBladePos sont les positions min et max des crémaliers
                if (localPos.z > newMax)
                {
                    localPos.z = newMax;
                }

                float newMin = _minBladePos.z + moveDistanceElem * (count - 1 - compt);
                if (localPos.z < newMin)
                {
                    localPos.z = newMin;
                }

                t.localPosition = localPos;
                compt++;
            }
        }
        else
        {
            // The width branch mirrors this along x, with the clamp step counts swapped, because
            // child 0 is treated as the minimum there.
            float diffPos = _maxBladePos.x - _minBladePos.x;
            moveDistance = diffPos * 0.88f * _bladesRetract / 100;
            moveDistanceElem = +(diffPos * 0.12f) / count;

            int compt = 0;
            foreach (Transform t in RootBlade)
            {
                Vector3 localPos = t.localPosition;
                localPos.x -= moveDistance;
                float newMax = _maxBladePos.x - moveDistanceElem * (count - 1 - compt);
                if (localPos.x > newMax)
                {
                    localPos.x = newMax;
                }

                float newMin = _minBladePos.x + moveDistanceElem * compt;
                if (localPos.x < newMin)
                {
                    localPos.x = newMin;
                }

                t.localPosition = localPos;
                compt++;
            }
        }
        
    }

    /// <summary>
    /// Only stores the direction from the event; blades are not rearranged until Build runs again.
    /// </summary>
    private void UpdateBladesDir(bool b)
    {
        BladesOrientation = b;
    }

}
