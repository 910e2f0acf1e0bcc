/*
 * Adds an optional row of lighting spots to each pergola bay. Settings for each bay are stored by
 * bay name and can be saved and restored in binary form or as a flat ArrayList. Build reads a
 * bay's settings and checks that the bay's span fits. It then places one or two support beams
 * through CreateBeams and spreads three to eight spot meshes evenly along each beam, all under one
 * "tubespot" child of the pergola's pivot. The spot count depends on whether the beam crosses the
 * blade direction. Init must run first, because the root lookup, the blade option and the light
 * update all go through the stored pergola reference.
 */
using Zalnorel.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zalnorel.Events;
using Zalnorel.Utils;

public class TubeSpot_PAF : MonoBehaviour, IPergolaAutoFeet {
    /// <summary>
    /// Set only by Init; RootTubeSpot, Build, TestTubeSpot and UpdateTubeSpotsDir all dereference
    /// it.
    /// </summary>
    private FunctionConf_PergolaAutoFeet _paf;
    /// <summary>
    /// In CreateBeams this factor and beamTubeSpotSizeD are each multiplied by 2.5 and then by 10
    /// to give the beam's Y and Z scale. This one also raises the beam: with the default 5 the beam
    /// sits 3.125 above the spot height.
    /// </summary>
    public float beamTubeSpotSizeH = 5f;
    public float beamTubeSpotSizeD = 15f;
    /// <summary>
    /// Keyed by bay.Name. GetTubeSpotData adds default entries on first lookup, and LoadOption and
    /// SetConfig replace the whole set.
    /// </summary>
    private Dictionary<string, PergolaTubeSpotData> _tubespotsData = new Dictionary<string, PergolaTubeSpotData>();

    /// <summary>
    /// Bounds of the fraction range for PosTube1 and PosTube2. In CreateBeams, 0 puts a beam 0.4
    /// inside the first foot and 1 puts it 0.4 inside the opposite foot.
    /// </summary>
    public const float PositionMin = 0f;
    public const float PositionMax = 1f;

    public GameObject MeshSpot;
    public GameObject MeshBeam;

    /// <summary>
    /// Orientation decides which bay dimension the row runs along: Depth when true, Width when
    /// false. PosTube1 and PosTube2 place row 1 and row 2 across the other dimension.
    /// </summary>
    public class PergolaTubeSpotData : FunctionConf_PergolaAutoFeet.IPergolaData {
        public bool Active = false;
        public bool Orientation = true; //true Horizontal, False Vertical
        public bool TwoRows = false;
        public float PosTube1 = 0;
        public float PosTube2 = 0;
    }


   
    /// <summary>
    /// Cached lazily. It finds or creates a "tubespot" child of _paf.RootPivot with an identity
    /// local transform, so _paf must already be set by Init.
    /// </summary>
    private Transform _rootTubeSpot = null;
    public Transform RootTubeSpot {
        get {
            if(_rootTubeSpot != null) {
                return _rootTubeSpot;
            }

            _rootTubeSpot = _paf.RootPivot.Find("tubespot");

            if (_rootTubeSpot == null) {
                _rootTubeSpot = new GameObject("tubespot").transform;
                _rootTubeSpot.parent = _paf.RootPivot;
                _rootTubeSpot.localPosition = Vector3.zero;
                _rootTubeSpot.localRotation = Quaternion.identity;
                _rootTubeSpot.localScale = Vector3.one;
            }
            return _rootTubeSpot;
        }
        set {
            _rootTubeSpot = value;
        }
    }

    /// <summary>
    /// The unsubscribe in OnDestroy pairs with this, so the event stops calling a destroyed
    /// component.
    /// </summary>
    void Awake() {
        PergolaAutoFeetEvents.bladesDirChange += UpdateTubeSpotsDir;
    }

    void OnDestroy() {
        PergolaAutoFeetEvents.bladesDirChange -= UpdateTubeSpotsDir;
    }


    /// <summary>
    /// Children are copied to a list first, because destroying them while enumerating the Transform
    /// would change the collection being walked.
    /// </summary>
    public void Clear() {
        List<GameObject> garb = new List<GameObject>();

        foreach (Transform c in RootTubeSpot) {
            garb.Add(c.gameObject);
        }

        foreach (GameObject g in garb) {
            DestroyImmediate(g);
        }
    }

    public void Init(Transform parent, FunctionConf_PergolaAutoFeet origin) {
        _paf = origin;

    }
    /// <summary>
    /// Every direct child of the root, beams as well as spots, is shown only when night is true.
    /// </summary>
    public void CheckLights(bool _night) {
        bool night;
        foreach (Transform child in RootTubeSpot) {
            night = _night;
            child.gameObject.SetActive(night);
        }
    }
    /// <summary>
    /// Exits early and leaves nothing placed if the bay has no active setting. It also switches
    /// Active off when the span is under 2.5 or fails TestTubeSpot, so that bay stays skipped until
    /// it is turned on again.
    /// </summary>
    public IEnumerator Build(FunctionConf_PergolaAutoFeet.Bay bay, Vector4 nsew) {
        PergolaTubeSpotData tubeSpotData = GetTubeSpotData(bay);

        if(tubeSpotData == null || !tubeSpotData.Active) {
            yield break;
        }

       
        // The row length is the bay dimension named by Orientation, and spots are spread over this
        // length.
        float size = tubeSpotData.Orientation ? bay.Depth : bay.Width;

        if (size < 2.5f) {
            tubeSpotData.Active = false;
            yield break;
        }

        if (!TestTubeSpot(bay, tubeSpotData.Orientation)) {
            tubeSpotData.Active = false;
            yield break;
        }

        // Beams must exist first, because the spot positions below take the x and z of the
        // "_tubespot1" and "_tubespot2" transforms as their base.
        CreateBeams(bay);

        //Find beam orientation and size
        Blade_PAF beam = _paf.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF;
        bool perpendicularBeam = false;
        // The blade option gives the blade length, bladeS or bladeP, chosen by TypeBlade. When
        // blades run across the row and the bay is longer than one blade along the blade
        // direction, the row counts as perpendicular and gets twice the spots.
        float beamSize = beam.TypeBlade ? beam.bladeS : beam.bladeP;

        if(beam.BladesOrientation != tubeSpotData.Orientation) {
            if (beam.BladesOrientation) {
                if(bay.Width > beamSize) {
                    perpendicularBeam = true;
                }
            } else {
                if(bay.Depth > beamSize) {
                    perpendicularBeam = true;
                }
            }

        }

        
        int numSpots;

        if (perpendicularBeam) {
            // For example, with a 4.0 row that is not perpendicular, 4.0 > 3.3 gives 4 spots. If
            // it were perpendicular, 4.0 / 2 = 2.0 would give 6.
            numSpots = (size / 2 > 3.3f) ? 8 : 6 ;
        } else {
            numSpots = (size > 3.3f) ? 4 : 3;
        }

        // Dividing by count plus one leaves equal gaps at both ends. For 4.0 and 4 spots the step
        // is 0.8, and the offsets from the beam centre come to -1.2, -0.4, 0.4 and 1.2.
        float stepSpots = size / (numSpots + 1);
        Transform trans = RootTubeSpot.Find(bay.Name + "_tubespot1");

        // Spots numbered above the new count, up to 8 (the highest count possible), are removed
        // from both rows, so shrinking a bay leaves no stray spots.
        for (int k = numSpots + 1; k <= 8; ++k) {
            Transform go = RootTubeSpot.Find(bay.Name + "_tubespot1_" + k); 
            if (go != null) {
                DestroyImmediate(go.gameObject);
            }
            go = RootTubeSpot.Find(bay.Name + "_tubespot2_" + k); 
            if (go != null) {
                DestroyImmediate(go.gameObject);
            }
        }

        for (int i = 0; i < numSpots; ++i) {
            // Spots share the beam's x and z and sit 0.035 above the pergola height. The row is
            // centred on the beam because the beam is placed at the middle of the bay.
            Vector3 newPos = new Vector3(trans.localPosition.x, _paf.Height + 0.035f, trans.localPosition.z);
            if (tubeSpotData.Orientation) {
                newPos.z += ((i + 1) * stepSpots) - size / 2;
            } else {
                newPos.x += ((i + 1) * stepSpots) - size / 2;
            }

            string name = bay.Name + "_tubespot1_" + (i + 1);
            Transform t = RootTubeSpot.Find(name);
            if (t == null) {
                // Existing spots with the same name are reused and only moved, so rebuilding does
                // not duplicate them.
                t = Instantiate(MeshSpot).transform;
                t.name = name;
                t.parent = RootTubeSpot;
                ObjData.FixShaders(t.gameObject);
            }

            t.localPosition = newPos;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;

        }

        // The second row repeats the first along the "_tubespot2" beam, with the same count and
        // step.
        if (tubeSpotData.TwoRows) {
            Transform tr = RootTubeSpot.Find(bay.Name + "_tubespot2");
            for (int i = 0; i < numSpots; ++i) {
                Vector3 newPos = new Vector3(tr.localPosition.x, _paf.Height + 0.035f, tr.localPosition.z);
                if (tubeSpotData.Orientation) {
                    newPos.z += ((i + 1) * stepSpots) - size / 2;
                } else {
                    newPos.x += ((i + 1) * stepSpots) - size / 2;
                }

                string name = bay.Name + "_tubespot2_" + (i + 1);
                Transform t = RootTubeSpot.Find(name);
                if (t == null) {
                    t = Instantiate(MeshSpot).transform;
                    t.name = name;
                    t.transform.parent = RootTubeSpot;
                    ObjData.FixShaders(t.gameObject);
                }

                t.transform.localPosition = newPos;
                t.transform.localRotation = Quaternion.identity;
                t.transform.localScale = Vector3.one;
            }
        }

        // Reapplies day or night to the lights from the current global mode, so spots created
        // above match it.
        _paf.UpdateLights((Zalnorel.Global.PC.objMontage.GetSM().NightMode) ? DayNightModeEnum.Night : DayNightModeEnum.Day);

    }

    /// <summary>
    /// The read order must match SaveOption exactly: the count, then for each entry the key, three
    /// booleans and two floats. Existing data is dropped first.
    /// </summary>
    public void LoadOption(BinaryReader buf) {
        int num = buf.ReadInt32();
        _tubespotsData.Clear();
        for (int i = 0; i < num; ++i) {
            string str = buf.ReadString();
            PergolaTubeSpotData data = new PergolaTubeSpotData();
            data.Active = buf.ReadBoolean();
            data.Orientation = buf.ReadBoolean();
            data.TwoRows = buf.ReadBoolean();
            data.PosTube1 = buf.ReadSingle();
            data.PosTube2 = buf.ReadSingle();
            _tubespotsData[str] = data;
        }

    }

    public void SaveOption(BinaryWriter buf) {
        buf.Write(_tubespotsData.Count);
        foreach (var entry in _tubespotsData) {
            buf.Write(entry.Key);
            var data = entry.Value;
            buf.Write(data.Active);
            buf.Write(data.Orientation);
            buf.Write(data.TwoRows);
            buf.Write(data.PosTube1);
            buf.Write(data.PosTube2);
        }
    }

    /// <summary>
    /// Writes the same flat layout as SaveOption, which is count, then key, Active, Orientation,
    /// TwoRows, PosTube1, PosTube2 for each entry. SetConfig reads it back.
    /// </summary>
    public ArrayList GetConfig() {
        ArrayList arr = new ArrayList();
        arr.Add(_tubespotsData.Count);
        foreach (var entry in _tubespotsData) {
            arr.Add(entry.Key);
            var data = entry.Value;
            arr.Add(data.Active);
            arr.Add(data.Orientation);
            arr.Add(data.TwoRows);
            arr.Add(data.PosTube1);
            arr.Add(data.PosTube2);
        }
        return arr;
    }

    /// <summary>
    /// Each element is unboxed with a cast, so the list must hold an int count, string keys, bools
    /// and floats in the order GetConfig writes them; any other type throws InvalidCastException.
    /// </summary>
    public void SetConfig(ArrayList al) {
        _tubespotsData.Clear();
        int ptr = 0;
        int count = (int)al[ptr++];
        for (int i = 0; i < count; ++i) {
            string key = (string)al[ptr++];
            PergolaTubeSpotData data = new PergolaTubeSpotData();
            data.Active = (bool)al[ptr++];
            data.Orientation = (bool)al[ptr++];
            data.TwoRows = (bool)al[ptr++];
            data.PosTube1 = (float)(al[ptr++]);
            data.PosTube2 = (float)(al[ptr++]);
            _tubespotsData[key] = data;
        }
    }

    /// <summary>
    /// Never returns null. A missing bay gets a new inactive entry that is stored, so it is also
    /// written by SaveOption.
    /// </summary>
    public PergolaTubeSpotData GetTubeSpotData(FunctionConf_PergolaAutoFeet.Bay bay) {
        string name = bay.Name;
        if (_tubespotsData.ContainsKey(name)) {
            return _tubespotsData[name];
        }
        PergolaTubeSpotData data = new PergolaTubeSpotData();
        _tubespotsData[name] = data;
        return data;
    }

    public void SetTubeSpotData(FunctionConf_PergolaAutoFeet.Bay bay, PergolaTubeSpotData tsd) {
        string name = bay.Name;
        _tubespotsData[name] = tsd;
    }

    /// <summary>
    /// The allowed span is 2.5 to 4.5. For a row crossing the blades on a bay longer than one blade
    /// (the same test as in Build), the upper limit becomes 9.0. A Depth of 6.0 with Orientation
    /// true therefore passes only in that case.
    /// </summary>
    public bool TestTubeSpot(FunctionConf_PergolaAutoFeet.Bay bay, bool orientation) {

        float miniDist = 2.5f;
        float maxiDist = 4.5f;

        //Find beam orientation and size
        Blade_PAF beam = _paf.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF;
        float beamSize = beam.TypeBlade ? beam.bladeS : beam.bladeP;

        if (orientation != beam.BladesOrientation) {
            if (beam.BladesOrientation) {
                if(bay.Width > beamSize) {
                    maxiDist = maxiDist * 2;
                }
            } else {
                if(bay.Depth > beamSize) {
                    maxiDist = maxiDist * 2;
                }
            }

        }

        if (orientation) {
            return (bay.Depth >= miniDist && bay.Depth <= maxiDist);
        } else {
            return (bay.Width >= miniDist && bay.Width <= maxiDist);
        }
    }

    /// <summary>
    /// Does nothing if HasBeams finds "_beam1" or "_beam2" objects for the bay. Otherwise it
    /// creates or reuses "_tubespot1", and "_tubespot2" when TwoRows is set, and sets their
    /// material, position, rotation and scale.
    /// </summary>
    public void CreateBeams(FunctionConf_PergolaAutoFeet.Bay bay) {

        if(bay == null || HasBeams(bay)) {
            return;
        }

        PergolaTubeSpotData tubeSpotData = GetTubeSpotData(bay);
        if (tubeSpotData == null) {
            return;
        }

        float minDist = 2.5f;

        // The beam is 0.01 shorter than the bay dimension it spans.
        float size = bay.Depth - 0.01f;
        float sizeB = bay.Width - 0.01f;

        // With the default factor this is Height + 0.035 + 5 × 1.25 / 2 = Height + 3.16.
        float posH = _paf.Height + 0.035f + (beamTubeSpotSizeH * (minDist/2)) / 2;

        
        string name = bay.Name + "_tubespot1";
        Transform beam1 = RootTubeSpot.Find(name);
        if (beam1 == null) {
            beam1 = (Instantiate(MeshBeam)).transform;
            beam1.gameObject.AddComponent<TagSelection>();
            beam1.name = name;
            beam1.parent = RootTubeSpot;
            ObjData.FixShaders(beam1.gameObject);
        }
        beam1.GetComponent<MeshRenderer>().material = _paf.MatFrame;

        name = bay.Name + "_tubespot2";
        Transform beam2 = RootTubeSpot.Find(name);
        // Without TwoRows an existing "_tubespot2" beam is neither created nor moved here.
        if (tubeSpotData.TwoRows) {
            if (beam2 == null) {
                beam2 = (Instantiate(MeshBeam)).transform;
                beam2.gameObject.AddComponent<TagSelection>();
                beam2.name = name;
                beam2.parent = RootTubeSpot;
                ObjData.FixShaders(beam2.gameObject);
            }
            beam2.GetComponent<MeshRenderer>().material = _paf.MatFrame;
        }

        if (tubeSpotData.Orientation) {
       
            // The mesh's X axis carries the length (×10), and the 90° Y rotation below turns it to
            // run along depth.
            Vector3 scaleBeam = new Vector3(size, beamTubeSpotSizeH * minDist, beamTubeSpotSizeD * minDist) * 10;

            Vector3 posBeam = new Vector3(bay.Width/2, 0, bay.Depth/2); 
            // The fraction maps across the width inside the feet. With Width 4, feetSize 0.1 and
            // PosTube1 0.5, x = 0.1 + 0.4 + (4 − 0.2 − 0.8) × 0.5 = 2.0.
            posBeam.x = _paf.feetSize + 0.4f + ((bay.Width - _paf.feetSize * 2 - 0.8f) * tubeSpotData.PosTube1);

            beam1.localPosition = bay.Pos3D + posBeam + new Vector3(0, posH, 0);
            beam1.localEulerAngles = new Vector3(0, 90, 0);
            beam1.localScale = scaleBeam;

            if (tubeSpotData.TwoRows) {
                if (beam2 != null) {
                    posBeam.x = _paf.feetSize + 0.4f + ((bay.Width - _paf.feetSize * 2 - 0.8f) * tubeSpotData.PosTube2);
                    beam2.localPosition = bay.Pos3D + posBeam + new Vector3(0, posH, 0);
                    beam2.localEulerAngles = new Vector3(0, 90, 0);
                    beam2.localScale = scaleBeam;
                }
            }

            return;
        }

        // With Orientation false the beam runs along width with no rotation, and PosTube1 and
        // PosTube2 place it across depth.
        Vector3 scaleBeamH = new Vector3(sizeB, beamTubeSpotSizeH * minDist, beamTubeSpotSizeD * minDist) * 10;

        Vector3 posBeamH = new Vector3(bay.Width/2, 0, bay.Depth/2); 
        posBeamH.z = _paf.feetSize + 0.4f + ((bay.Depth - _paf.feetSize * 2 - 0.8f) * tubeSpotData.PosTube1);

        beam1.localPosition = bay.Pos3D + posBeamH + new Vector3(0, posH, 0);
        beam1.localEulerAngles = new Vector3(0, 0, 0);
        beam1.localScale = scaleBeamH;

        if (tubeSpotData.TwoRows) {
            if (beam2 != null) {
                posBeamH.z = _paf.feetSize + 0.4f + ((bay.Depth - _paf.feetSize * 2 - 0.8f) * tubeSpotData.PosTube2);
                beam2.localPosition = bay.Pos3D + posBeamH + new Vector3(0, posH, 0);
                beam2.localEulerAngles = new Vector3(0, 0, 0);
                beam2.localScale = scaleBeamH;
            }
        }

    }

    /// <summary>
    /// Removes only objects named "_beam1" and "_beam2", and only when HasBeams reports one of
    /// them.
    /// </summary>
    public void RemoveBeams(FunctionConf_PergolaAutoFeet.Bay bay) {
        if(bay == null || !HasBeams(bay)) {
            return; 
        }

        Transform beam = RootTubeSpot.Find(bay.Name + "_beam1");
        if(beam != null) {
            DestroyImmediate(beam.gameObject);
        }

        beam = RootTubeSpot.Find(bay.Name + "_beam2");
        if (beam != null) {
            DestroyImmediate(beam.gameObject);
        }
    }

    /// <summary>
    /// Both lookups always run because of the non-short-circuit |. The result is true if either
    /// named object exists.
    /// </summary>
    public bool HasBeams(FunctionConf_PergolaAutoFeet.Bay bay) {
        if(bay == null) {
            return false;
        }
        Transform beam1 = RootTubeSpot.Find(bay.Name + "_beam1");
        Transform beam2 = RootTubeSpot.Find(bay.Name + "_beam2");

        return ((beam1 != null) | (beam2 != null));
    }


    /// <summary>
    /// Handler for bladesDirChange. It only changes stored orientations and builds nothing itself.
    /// </summary>
    private void UpdateTubeSpotsDir(bool b) {

        foreach (KeyValuePair<string, FunctionConf_PergolaAutoFeet.Bay> entry in _paf.BaysDict) {

            FunctionConf_PergolaAutoFeet.Bay bay = entry.Value;
            PergolaTubeSpotData tubeSpotData = GetTubeSpotData(bay);
            if (tubeSpotData == null || !tubeSpotData.Active) {
                continue;
            }


            // Orientation flips only when the current direction fails TestTubeSpot and the other
            // passes. If both fail, the setting is left for Build to deactivate.
            if(!TestTubeSpot(bay, tubeSpotData.Orientation) && TestTubeSpot(bay, !tubeSpotData.Orientation)) {
                tubeSpotData.Orientation = !tubeSpotData.Orientation;
            }
        }
    }
}
