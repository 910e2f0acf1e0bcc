/*
 * Places decorative window boxes at the four outside corners of pergola bays. Each corner has its
 * own setting, keyed by bay name plus "_NW", "_NE", "_SE" or "_SW". Unlike the tube spots, a
 * missing setting stays missing, so entries exist only after SetWindowBoxData, LoadOption or
 * SetConfig. Build checks each corner against the bay's edge flags and against TestWindowBoxData.
 * It switches off any corner that fails and passes the rest to BuildSingleWindowBox, which reuses
 * or instantiates the box mesh under a "windowbox" root and pushes it outside the corner. Settings
 * are saved and restored in the same two formats as the other options.
 */
using Zalnorel.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zalnorel.Utils;

public class WindowBox_PAF : MonoBehaviour, IPergolaAutoFeet {
    private FunctionConf_PergolaAutoFeet _paf;
    /// <summary>
    /// An extra outward offset added after the half-width. The default negative value pulls each
    /// box 0.005 back toward the corner.
    /// </summary>
    public float _decalWindowBox = -0.005f;
    /// <summary>
    /// Overwritten with the mesh's half-depth on every BuildSingleWindowBox call, so 0.84 holds
    /// only until the first box is built.
    /// </summary>
    private float _windowBoxWidth = 0.84f;
    /// <summary>
    /// Keyed by bay.Name followed by a corner suffix, for example a bay name plus "_NE".
    /// </summary>
    private Dictionary<string, PergolaWindowboxData> _windowBoxesData = new Dictionary<string, PergolaWindowboxData>();

    public GameObject meshRef;
    private Transform _pot;
    

    public class PergolaWindowboxData : FunctionConf_PergolaAutoFeet.IPergolaData {
        public bool Active = false;
        public bool ShowFlowers;
    }

    /// <summary>
    /// Lazily finds or creates a "windowbox" child of _paf.RootPivot with an identity local
    /// transform, so _paf must be set before first use.
    /// </summary>
    private Transform _rootWindowBox = null;
    public Transform RootWindowBox {
        get {
            if (_rootWindowBox != null) {
                return _rootWindowBox;
            }

            _rootWindowBox = _paf.RootPivot.Find("windowbox");

            if (_rootWindowBox == null) {
                _rootWindowBox = new GameObject("windowbox").transform;
                _rootWindowBox.parent = _paf.RootPivot;
                _rootWindowBox.localPosition = Vector3.zero;
                _rootWindowBox.localRotation = Quaternion.identity;
                _rootWindowBox.localScale = Vector3.one;
            }
            return _rootWindowBox;
        }
        set {
            _rootWindowBox = value;
        }
    }

    void Awake() {

    }

    void OnDestroy() {

    }


    public void Clear() {
        List<GameObject> garb = new List<GameObject>();

        foreach (Transform c in RootWindowBox) {
            garb.Add(c.gameObject);
        }

        foreach (GameObject g in garb) {
            DestroyImmediate(g);
        }
    }

    /// <summary>
    /// _paf is assigned before RootWindowBox is touched, because the root lookup goes through it.
    /// If the parent has a "frame" child, its material is copied to a "pot" directly under the
    /// root.
    /// </summary>
    public void Init(Transform parent, FunctionConf_PergolaAutoFeet origin) {
        _paf = origin;

        if(parent != null) {
            var frame = parent.transform.Find("frame");
            if (frame != null) {
                _pot = RootWindowBox.transform.Find("pot");
                if (_pot != null) {
                    _pot.GetComponent<Renderer>().material = frame.GetComponent<Renderer>().material;
                }
                
            }
        }

    }

    /// <summary>
    /// Each corner needs both of its adjoining nsew components to equal 1: x and w for NW, x and z
    /// for NE, y and z for SE, y and w for SW. A corner that misses these, or is active but fails
    /// TestWindowBoxData, has Active cleared. Corners with no stored data are skipped.
    /// </summary>
    public IEnumerator Build(FunctionConf_PergolaAutoFeet.Bay bay, Vector4 nsew) {

        PergolaWindowboxData windowBoxData = GetWindowBoxData(bay, "_NW");
        if (nsew.x.Equals(1) && nsew.w.Equals(1) && windowBoxData != null) {

            if (windowBoxData.Active && TestWindowBoxData(bay, "_NW")) {
                BuildSingleWindowBox(bay, "_NW");
            } else {
                windowBoxData.Active = false;
            }

        } else {
            if(windowBoxData != null) {
                windowBoxData.Active = false;
            }
        }

        windowBoxData = GetWindowBoxData(bay, "_NE");
        if (nsew.x.Equals(1) && nsew.z.Equals(1) && windowBoxData != null) {

            if (windowBoxData.Active && TestWindowBoxData(bay, "_NE")) {
                BuildSingleWindowBox(bay, "_NE");
            } else {
                windowBoxData.Active = false;
            }

        } else {
            if (windowBoxData != null) {
                windowBoxData.Active = false;
            }
        }

        windowBoxData = GetWindowBoxData(bay, "_SE");
        if (nsew.y.Equals(1) && nsew.z.Equals(1) && windowBoxData != null) {

            if (windowBoxData.Active && TestWindowBoxData(bay, "_SE")) {
                BuildSingleWindowBox(bay, "_SE");
            } else {
                windowBoxData.Active = false;
            }

        } else {
            if (windowBoxData != null) {
                windowBoxData.Active = false;
            }
        }

        windowBoxData = GetWindowBoxData(bay, "_SW");
        if (nsew.y.Equals(1) && nsew.w.Equals(1) && windowBoxData != null) {

            if (windowBoxData.Active && TestWindowBoxData(bay, "_SW")) {
                BuildSingleWindowBox(bay, "_SW");
            } else {
                windowBoxData.Active = false;
            }

        } else {
            if (windowBoxData != null) {
                windowBoxData.Active = false;
            }
        }

        yield break;
    }

    //Update lights is not necessary on WB

    public void LoadOption(BinaryReader buf) {
        // Must mirror SaveOption: the count, then a key and two booleans per entry. Existing data
        // is cleared before reading.
        int num = buf.ReadInt32();
        _windowBoxesData.Clear();
        for (int i = 0; i < num; ++i) {
            string str = buf.ReadString();
            PergolaWindowboxData data = new PergolaWindowboxData();
            data.Active = buf.ReadBoolean();
            data.ShowFlowers = buf.ReadBoolean();
            _windowBoxesData[str] = data;
        }
    }

    public void SaveOption(BinaryWriter buf) {
        buf.Write(_windowBoxesData.Count);
        foreach (var entry in _windowBoxesData) {
            buf.Write(entry.Key);
            var data = entry.Value;
            buf.Write(data.Active);
            buf.Write(data.ShowFlowers);
        }
    }

    /// <summary>
    /// The flat layout is the count, then key, Active and ShowFlowers per entry. SetConfig unboxes
    /// it with exact-type casts, so the types must match.
    /// </summary>
    public ArrayList GetConfig() {
        ArrayList arr = new ArrayList();
        arr.Add(_windowBoxesData.Count);
        foreach (var entry in _windowBoxesData) {
            arr.Add(entry.Key);
            var data = entry.Value;
            arr.Add(data.Active);
            arr.Add(data.ShowFlowers);
        }
        return arr;
    }

    public void SetConfig(ArrayList al) {
        _windowBoxesData.Clear();
        int ptr = 0;
        int count = (int)al[ptr++];
        for (int i = 0; i < count; ++i) {
            string key = (string)al[ptr++];
            PergolaWindowboxData data = new PergolaWindowboxData();
            data.Active = (bool)al[ptr++];
            data.ShowFlowers = (bool)al[ptr++];
            _windowBoxesData[key] = data;
        }
    }

    /// <summary>
    /// Existing containers are found by name and reused, so repeated builds do not stack copies. If
    /// the instance has no "pot" child, the method returns before positioning or setting flowers.
    /// </summary>
    private void BuildSingleWindowBox(FunctionConf_PergolaAutoFeet.Bay bay, string side) {

        string name = bay.Name + side;
        if (!_windowBoxesData.ContainsKey(name)) {
            return;
        }

        PergolaWindowboxData windowboxData = _windowBoxesData[name];

        Transform container = RootWindowBox.Find(name);
        if (container == null) {
            container = (Instantiate(meshRef)).transform;
            container.gameObject.AddComponent<TagSelection>();
            container.parent = RootWindowBox;
            container.name = name;
            ObjData.FixShaders(container.gameObject);
        }

        Transform pot = container.Find("pot");
        if(pot == null) {
            return;
        }

        pot.GetComponent<Renderer>().material = _paf.MatFrame;

        // Bounds extents are half-sizes, so the box centre is placed half its depth beyond the
        // corner.
        var bounds = ObjBehav.CalculateBoundingBox(meshRef, false, false);
        _windowBoxWidth = bounds.extents.z;

        switch (side) {
            case "_NW":
                // North is +z past bay.Depth and west is −x. With a half-depth of 0.42 and the
                // default offset, the NW box sits at x = −0.415 and z = Depth + 0.415, relative to
                // bay.Pos3D.
                container.localPosition = bay.Pos3D + new Vector3(-_windowBoxWidth - _decalWindowBox, 0, bay.Depth + _windowBoxWidth + _decalWindowBox);
                container.localRotation = Quaternion.identity;
                container.localScale = new Vector3(1, 1f, 1f);
                break;
            case "_NE":
                container.localPosition = bay.Pos3D + new Vector3(bay.Width + _windowBoxWidth + _decalWindowBox, 0, bay.Depth + _windowBoxWidth + _decalWindowBox);
                container.localRotation = Quaternion.identity;
                container.localScale = new Vector3(1, 1f, 1f);
                break;
            case "_SW":
                container.localPosition = bay.Pos3D + new Vector3(-_windowBoxWidth - _decalWindowBox, 0, -_windowBoxWidth - _decalWindowBox);
                container.localRotation = Quaternion.identity;
                container.localScale = new Vector3(1, 1f, 1f);
                break;
            case "_SE":
                container.localPosition = bay.Pos3D + new Vector3(bay.Width + _windowBoxWidth + _decalWindowBox, 0, -_windowBoxWidth - _decalWindowBox);
                container.localRotation = Quaternion.identity;
                container.localScale = new Vector3(1, 1f, 1f);
                break;
        }

        Transform flower = container.Find("flower");
        flower.gameObject.SetActive(windowboxData.ShowFlowers);
    }

    /// <summary>
    /// Turns a window-box name into a corner suffix through the pergola's GetOptionSide, then looks
    /// the setting up as usual.
    /// </summary>
    public PergolaWindowboxData GetWindowBoxDataByName(FunctionConf_PergolaAutoFeet.Bay bay, string nameWindowBox) {
        string side = _paf.GetOptionSide(bay, nameWindowBox);
        return GetWindowBoxData(bay, side);
    }

    /// <summary>
    /// Returns null rather than creating an entry. Callers in Build check for this.
    /// </summary>
    public PergolaWindowboxData GetWindowBoxData(FunctionConf_PergolaAutoFeet.Bay bay, string side) {
        string name = bay.Name + side;
        if (!_windowBoxesData.ContainsKey(name)) {
            return null;
        }

        return _windowBoxesData[name];
    }

    public void SetWindowBoxData(FunctionConf_PergolaAutoFeet.Bay bay, string side, PergolaWindowboxData wbd) {
        string name = bay.Name + side;
        _windowBoxesData[name] = wbd;
    }

    /// <summary>
    /// A corner is allowed only when none of the three bays touching it exist, and the corner foot
    /// exists, is not hidden and has no elevation. For _NE the bays checked are (PosW, PosD+1),
    /// (PosW+1, PosD+1) and (PosW+1, PosD). An unknown side returns true before the foot is
    /// examined.
    /// </summary>
    public bool TestWindowBoxData(FunctionConf_PergolaAutoFeet.Bay bay, string side) {
        var feet = _paf.GetFeetBySide(bay, side);

        bool t = false;

        switch (side) {
            case "_NW":
                t = ((_paf.GetBay(bay.PosW - 1, bay.PosD, true) != null) || _paf.GetBay(bay.PosW - 1, bay.PosD + 1, true) != null || _paf.GetBay(bay.PosW, bay.PosD + 1, true) != null);
                break;
            case "_NE":
                t = ((_paf.GetBay(bay.PosW, bay.PosD + 1, true) != null) || _paf.GetBay(bay.PosW + 1, bay.PosD + 1, true) != null || _paf.GetBay(bay.PosW + 1, bay.PosD, true) != null);
                break;
            case "_SE":
                t = ((_paf.GetBay(bay.PosW + 1, bay.PosD, true) != null) || _paf.GetBay(bay.PosW + 1, bay.PosD - 1, true) != null || _paf.GetBay(bay.PosW, bay.PosD - 1, true) != null);
                break;
            case "_SW":
                t = ((_paf.GetBay(bay.PosW, bay.PosD - 1, true) != null) || _paf.GetBay(bay.PosW - 1, bay.PosD - 1, true) != null || _paf.GetBay(bay.PosW - 1, bay.PosD, true) != null);
                break;
            default:
                return true;
        }

        t |= feet == null || feet.Hidden || feet.Elevation > 0;
        return !t;
    }
}
