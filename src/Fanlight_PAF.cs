/*
 * Builds and manages fanlight panels along the sides of pergola bays. Each bay side is tracked in
 * a dictionary keyed by bay name plus a side suffix such as "_N". Init must run first: it stores
 * the FunctionConf_PergolaAutoFeet owner, which RootFanlight, Build and TestFanlightSide all use,
 * and it measures meshRef to get the panel width and depth. Build handles each side flagged in its
 * nsew vector: it places panels if the stored entry is active and TestFanlightSide passes, and
 * otherwise switches that entry off. The per-side data round-trips through SaveOption/LoadOption
 * as binary and through GetConfig/SetConfig as an ArrayList, both in the same count-then-pairs
 * layout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Fanlight_PAF: MonoBehaviour, IPergolaAutoFeet {
    public float widthMin = 0.6f;
    /// <summary>
    /// TestFanlightSide rejects a side when any measured span exceeds widthMax by more than 0.001.
    /// </summary>
    public float widthMax = 5.7f;

    public GameObject meshRef;
    /// <summary>
    /// Keys are bay.Name followed by a side suffix, so bay "B1" on its north side is "B1_N". A side
    /// without an entry here is never built, and GetFanlightData returns null for it.
    /// </summary>
    Dictionary<string, PergolaFanlightData> _fanlightsData = new Dictionary<string, PergolaFanlightData>();
    public string SelectedFanlight {
        get {
            return _selectedFanlight;
        }
        set {
            _selectedFanlight = value;
        }
    }
    string _selectedFanlight = "";

    /// <summary>
    /// Per-side record; Active is the only value saved and restored by the option and config
    /// methods.
    /// </summary>
    public class PergolaFanlightData : FunctionConf_PergolaAutoFeet.IPergolaData {
        public bool Active = false;
    }


    /// <summary>
    /// Set by Init from meshRef's bounding box. _fanlightW is the widest a single panel may be when
    /// a side is split, and _fanlightD sets how far panels sit in from the bay edge.
    /// </summary>
    float _fanlightW = 0;
    float _fanlightD = 0;
    FunctionConf_PergolaAutoFeet _paf;
    Transform _rootFanlight;
    /// <summary>
    /// Lazily finds the child named "fanlight" under _paf.RootPivot, or creates it with an identity
    /// local transform, and caches it. It reads _paf, so it is only usable after Init.
    /// </summary>
    public Transform RootFanlight {
        get {
            if (_rootFanlight != null) return _rootFanlight;
            _rootFanlight = _paf.RootPivot.Find("fanlight");
            if (_rootFanlight == null) {
                _rootFanlight = new GameObject("fanlight").transform;
                _rootFanlight.parent = _paf.RootPivot;
                _rootFanlight.localPosition = Vector3.zero;
                _rootFanlight.localRotation = Quaternion.identity;
                _rootFanlight.localScale = Vector3.one;
            }
            return _rootFanlight;
        }
        set { _rootFanlight = value; }
    }

    /// <summary>
    /// Children are copied to a list before destruction, because destroying them while enumerating
    /// the transform would change the collection being iterated. DestroyImmediate removes them at
    /// once, so a Build in the same frame creates fresh panels instead of finding old ones by name.
    /// The data dictionary is left untouched.
    /// </summary>
    public void Clear() {
        List<GameObject> gos = new List<GameObject>();
        foreach (Transform t in RootFanlight) {
            gos.Add(t.gameObject);
        } 
        foreach (GameObject go in gos) {
            DestroyImmediate(go);
        }
    }

    /// <summary>
    /// Stores the owner and caches meshRef's bounding-box width (x) and depth (z) for later panel
    /// sizing and placement.
    /// </summary>
    public void Init(Transform parent, FunctionConf_PergolaAutoFeet origin) {
        _paf = origin;
        var b = ObjBehav.CalculateBoundingBox(meshRef);
        _fanlightW = b.size.x;
        _fanlightD = b.size.z;
    }


    /// <summary>
    /// Runs as a coroutine but does all of its work before the single yield break. The nsew
    /// components x, y, z and w select N, S, E and W, and only a value of exactly 1 counts. For
    /// example, (1,0,0,1) handles only N and W. A side with no entry is skipped. An entry that is
    /// inactive or fails TestFanlightSide has Active set to false, so an invalid side is saved as
    /// off.
    /// </summary>
    public IEnumerator Build(FunctionConf_PergolaAutoFeet.Bay bay, Vector4 nsew) {
        if (nsew.x.Equals(1)) {
            var fd = GetFanlightData(bay, "_N");
            if (fd != null) {
                if (fd.Active && TestFanlightSide(bay, "_N")) {
                    BuildSingleFanlight(bay, "_N");
                } else {
                    fd.Active = false;
                }
            }
        }
        if (nsew.y.Equals(1)) {
            var fd = GetFanlightData(bay, "_S");
            if (fd != null) {
                if (fd.Active && TestFanlightSide(bay, "_S")) {
                    BuildSingleFanlight(bay, "_S");
                } else {
                    fd.Active = false;
                }
            }
        }
        if (nsew.z.Equals(1)) {
            var fd = GetFanlightData(bay, "_E");
            if (fd != null) {
                if (fd.Active && TestFanlightSide(bay, "_E")) {
                    BuildSingleFanlight(bay, "_E");
                } else {
                    fd.Active = false;
                }
            }
        }
        if (nsew.w.Equals(1)) {
            var fd = GetFanlightData(bay, "_W");
            if (fd != null) {
                if (fd.Active && TestFanlightSide(bay, "_W")) {
                    BuildSingleFanlight(bay, "_W");
                } else {
                    fd.Active = false;
                }
            }
        }

        yield break;
    }

    /// <summary>
    /// Reads an int count, then a string name and a bool Active for each entry. Existing data is
    /// cleared first, so the stream replaces the whole set, and a repeated name keeps its last
    /// value.
    /// </summary>
    public void LoadOption(System.IO.BinaryReader buf) {
        int nbFanlights = buf.ReadInt32();
        _fanlightsData.Clear();
        for (int i = 0; i < nbFanlights; i++) {
            string fanlightName = buf.ReadString();
            var data = new PergolaFanlightData();
            data.Active = buf.ReadBoolean();
            _fanlightsData[fanlightName] = data;
        }
    }

    /// <summary>
    /// Writes exactly the layout LoadOption reads, in the dictionary's enumeration order.
    /// </summary>
    public void SaveOption(System.IO.BinaryWriter buf) {
        buf.Write(_fanlightsData.Count);
        foreach (var d in _fanlightsData) {
            buf.Write(d.Key);
            var fd = d.Value;
            buf.Write(fd.Active);
        }
    }

    /// <summary>
    /// Same layout as SaveOption but as boxed values: [count, name0, active0, name1, active1, ...].
    /// Two entries give five elements.
    /// </summary>
    public System.Collections.ArrayList GetConfig() {
        var al = new System.Collections.ArrayList();
        al.Add(_fanlightsData.Count);
        foreach (var d in _fanlightsData) {
            al.Add(d.Key);
            var fd = d.Value;
            al.Add(fd.Active);
        }
        return al;
    }

    /// <summary>
    /// Expects GetConfig's exact layout. Each element is cast directly, so a missing element or a
    /// value of another boxed type throws instead of being skipped.
    /// </summary>
    public void SetConfig(System.Collections.ArrayList al) {
        _fanlightsData.Clear();
        int idx = 0;
        int nb = (int) al[idx++];
        for (int i = 0; i < nb; i++) {
            string fanlightName = (string) al[idx++];
            var data = new PergolaFanlightData();
            data.Active = (bool) al[idx++];
            _fanlightsData[fanlightName] = data;
        }
    }

    /// <summary>
    /// Returns early when the side has no entry. It does not check Active itself, because Build
    /// does that before calling.
    /// </summary>
    private void BuildSingleFanlight(FunctionConf_PergolaAutoFeet.Bay bay, string side) {
        string fanlightName = bay.Name + side;
        if (!_fanlightsData.ContainsKey(fanlightName)) return;
        var d = _fanlightsData[fanlightName];

        // Panels sit at the pergola's height with a y scale of 1, and they are reused by name so
        // repeated builds only rescale and move them.
        float fanlightH = _paf.Height;
        const float fanlightThick = 1;
        float fanlightSupportOffset = fanlightH;
        switch (side) {
            case "_N":
                {
                    // Usable length is the bay width minus one foot at each end. Each neighbouring
                    // bay along the row adds feetSize/2 and shifts the row feetSize/4 toward that
                    // neighbour. With width 4, feetSize 0.1 and only a west neighbour: totalW =
                    // 3.8 + 0.05 = 3.85 and totalOffsetX = -0.025.
                    float totalW = bay.Width - _paf.feetSize * 2;
                    float totalOffsetX = 0;
                    if (_paf.GetBay(bay.PosW - 1, bay.PosD) != null) {
                        totalOffsetX -= _paf.feetSize / 4;
                        totalW += _paf.feetSize / 2;
                    }
                    if (_paf.GetBay(bay.PosW + 1, bay.PosD) != null) {
                        totalOffsetX += _paf.feetSize / 4;
                        totalW += _paf.feetSize / 2;
                    }
                    // The row is split into the fewest panels no wider than the mesh, all of equal
                    // width. With totalW 3.85 and _fanlightW 1.5, CeilToInt(2.567) gives 3 panels,
                    // so w ≈ 1.283.
                    int fanlightSplitCount = Mathf.CeilToInt(totalW / _fanlightW);
                    float w = totalW / fanlightSplitCount;
                    List<Transform> tfs = new List<Transform>();
                    for (int i = 0; i < fanlightSplitCount; i++) {
                        // Panels are named fanlightName plus index, such as "B1_N0". Missing ones
                        // are instantiated from meshRef, tagged with TagSelection, parented under
                        // RootFanlight and have their shaders fixed.
                        var fanlightTf = RootFanlight.Find(fanlightName + i);
                        if (fanlightTf == null) {
                            fanlightTf = GameObject.Instantiate(meshRef).transform;
                            fanlightTf.gameObject.AddComponent<TagSelection>();
                            fanlightTf.parent = RootFanlight;
                            fanlightTf.name = fanlightName + i;
                            ObjData.FixShaders(fanlightTf.gameObject);
                        }
                        // The frame material is reassigned on every build, so a change to
                        // _paf.MatFrame reaches panels that already existed.
                        foreach (var r in fanlightTf.GetComponentsInChildren<Renderer>()) {
                            r.material = _paf.MatFrame;
                        }
                        fanlightTf.localScale = new Vector3(w, fanlightThick, 1);
                        tfs.Add(fanlightTf);
                    }
                    // Between adjacent panels, "left" is hidden on every panel but the last and
                    // "right" on every panel but the first. This leaves end pieces only at the two
                    // outer ends of the row.
                    int ai = 0;
                    foreach (var tf in tfs) {
                        if (ai != tfs.Count - 1) {
                            var left = tf.Find("left");
                            if (left != null) left.GetComponent<Renderer>().enabled = false;
                        }
                        if (ai != 0) {
                            var right = tf.Find("right");
                            if (right != null) right.GetComponent<Renderer>().enabled = false;
                        }
                        // (bay.Width - totalW)/2 is where the row starts within the bay, (ai +
                        // 0.5) * w is the panel centre, and the neighbour offset is added last.
                        // Continuing the example: the first centre is 0.075 + 0.642 - 0.025 ≈
                        // 0.692. Along z, the panel sits half its depth plus 0.001 inside the
                        // bay's far edge.
                        tf.localPosition = bay.Pos3D + new Vector3((bay.Width - totalW) / 2 + (ai + 0.5f) * w + totalOffsetX,
                            fanlightSupportOffset, bay.Depth - _fanlightD / 2 - 0.001f);
                        tf.localRotation = Quaternion.identity;
                        // A zero rotation keeps the identity orientation. The other sides turn by
                        // 180, 90 and 270 degrees so each row faces outward on its own edge.
                        tf.Rotate(new Vector3(0, 0));
                        ai++;
                    }
                }
                break;
            // Mirrors the north case on the near edge: z is half the panel depth plus 0.001, and
            // the panel is turned 180 degrees.
            case "_S": {
                    float totalW = bay.Width - _paf.feetSize * 2;
                    float totalOffsetX = 0;
                    if (_paf.GetBay(bay.PosW - 1, bay.PosD) != null) {
                        totalOffsetX -= _paf.feetSize / 4;
                        totalW += _paf.feetSize / 2;
                    }
                    if (_paf.GetBay(bay.PosW + 1, bay.PosD) != null) {
                        totalOffsetX += _paf.feetSize / 4;
                        totalW += _paf.feetSize / 2;
                    }
                    int fanlightSplitCount = Mathf.CeilToInt(totalW / _fanlightW);
                    float w = totalW / fanlightSplitCount;
                    List<Transform> tfs = new List<Transform>();
                    for (int i = 0; i < fanlightSplitCount; i++) {
                        var fanlightTf = RootFanlight.Find(fanlightName + i);
                        if (fanlightTf == null) {
                            fanlightTf = GameObject.Instantiate(meshRef).transform;
                            fanlightTf.gameObject.AddComponent<TagSelection>();
                            fanlightTf.parent = RootFanlight;
                            fanlightTf.name = fanlightName + i;
                            ObjData.FixShaders(fanlightTf.gameObject);
                        }
                        foreach (var r in fanlightTf.GetComponentsInChildren<Renderer>()) {
                            r.material = _paf.MatFrame;
                        }
                        fanlightTf.localScale = new Vector3(w, fanlightThick, 1);
                        tfs.Add(fanlightTf);
                    }
                    int ai = 0;
                    foreach (var tf in tfs) {
                        if (ai != tfs.Count - 1) {
                            var left = tf.Find("left");
                            if (left != null) left.GetComponent<Renderer>().enabled = false;
                        }
                        if (ai != 0) {
                            var right = tf.Find("right");
                            if (right != null) right.GetComponent<Renderer>().enabled = false;
                        }
                        tf.localPosition = bay.Pos3D + new Vector3((bay.Width - totalW) / 2 + (ai + 0.5f) * w + totalOffsetX,
                            fanlightSupportOffset, _fanlightD / 2 + 0.001f);
                        tf.localRotation = Quaternion.identity;
                        tf.Rotate(new Vector3(0, 180));
                        ai++;
                    }
                }
                break;
            // East and west rows run along the bay depth, so the neighbours that widen the row are
            // checked at PosD ± 1 and panels are spaced along z.
            case "_E": {
                    float totalW = bay.Depth - _paf.feetSize * 2;
                    float totalOffsetX = 0;
                    if (_paf.GetBay(bay.PosW, bay.PosD - 1) != null) {
                        totalOffsetX -= _paf.feetSize / 4;
                        totalW += _paf.feetSize / 2;
                    }
                    if (_paf.GetBay(bay.PosW, bay.PosD + 1) != null) {
                        totalOffsetX += _paf.feetSize / 4;
                        totalW += _paf.feetSize / 2;
                    }
                    int fanlightSplitCount = Mathf.CeilToInt(totalW / _fanlightW);
                    float w = totalW / fanlightSplitCount;
                    List<Transform> tfs = new List<Transform>();
                    for (int i = 0; i < fanlightSplitCount; i++) {
                        var fanlightTf = RootFanlight.Find(fanlightName + i);
                        if (fanlightTf == null) {
                            fanlightTf = GameObject.Instantiate(meshRef).transform;
                            fanlightTf.gameObject.AddComponent<TagSelection>();
                            fanlightTf.parent = RootFanlight;
                            fanlightTf.name = fanlightName + i;
                            ObjData.FixShaders(fanlightTf.gameObject);
                        }
                        foreach (var r in fanlightTf.GetComponentsInChildren<Renderer>()) {
                            r.material = _paf.MatFrame;
                        }
                        fanlightTf.localScale = new Vector3(w, fanlightThick, 1);
                        tfs.Add(fanlightTf);
                    }
                    int ai = 0;
                    foreach (var tf in tfs) {
                        if (ai != tfs.Count - 1) {
                            var left = tf.Find("left");
                            if (left != null) left.GetComponent<Renderer>().enabled = false;
                        }
                        if (ai != 0) {
                            var right = tf.Find("right");
                            if (right != null) right.GetComponent<Renderer>().enabled = false;
                        }
                        // The east row sits just inside x = bay.Width and is turned 90 degrees; x
                        // and z swap roles compared with the north case.
                        tf.localPosition = bay.Pos3D + new Vector3(bay.Width - _fanlightD / 2 - 0.001f,
                            fanlightSupportOffset, (bay.Depth - totalW) / 2 + (ai + 0.5f) * w + totalOffsetX);
                        tf.localRotation = Quaternion.identity;
                        tf.Rotate(new Vector3(0, 90));
                        ai++;
                    }
                }
                break;
            // Mirrors the east case at x just inside 0, turned 270 degrees.
            case "_W": {
                    float totalW = bay.Depth - _paf.feetSize * 2;
                    float totalOffsetX = 0;
                    if (_paf.GetBay(bay.PosW, bay.PosD - 1) != null) {
                        totalOffsetX -= _paf.feetSize / 4;
                        totalW += _paf.feetSize / 2;
                    }
                    if (_paf.GetBay(bay.PosW, bay.PosD + 1) != null) {
                        totalOffsetX += _paf.feetSize / 4;
                        totalW += _paf.feetSize / 2;
                    }
                    int fanlightSplitCount = Mathf.CeilToInt(totalW / _fanlightW);
                    float w = totalW / fanlightSplitCount;
                    List<Transform> tfs = new List<Transform>();
                    for (int i = 0; i < fanlightSplitCount; i++) {
                        var fanlightTf = RootFanlight.Find(fanlightName + i);
                        if (fanlightTf == null) {
                            fanlightTf = GameObject.Instantiate(meshRef).transform;
                            fanlightTf.gameObject.AddComponent<TagSelection>();
                            fanlightTf.parent = RootFanlight;
                            fanlightTf.name = fanlightName + i;
                            ObjData.FixShaders(fanlightTf.gameObject);
                        }
                        foreach (var r in fanlightTf.GetComponentsInChildren<Renderer>()) {
                            r.material = _paf.MatFrame;
                        }
                        fanlightTf.localScale = new Vector3(w, fanlightThick, 1);
                        tfs.Add(fanlightTf);
                    }
                    int ai = 0;
                    foreach (var tf in tfs) {
                        if (ai != tfs.Count - 1) {
                            var left = tf.Find("left");
                            if (left != null) left.GetComponent<Renderer>().enabled = false;
                        }
                        if (ai != 0) {
                            var right = tf.Find("right");
                            if (right != null) right.GetComponent<Renderer>().enabled = false;
                        }
                        tf.localPosition = bay.Pos3D + new Vector3(_fanlightD / 2 + 0.001f,
                            fanlightSupportOffset, (bay.Depth - totalW) / 2 + (ai + 0.5f) * w + totalOffsetX);
                        tf.localRotation = Quaternion.identity;
                        tf.Rotate(new Vector3(0, 270));
                        ai++;
                    }
                }
                break;
        }
    }


    /// <summary>
    /// Returns the stored entry itself, not a copy, so Build's Active = false changes what is
    /// saved.
    /// </summary>
    public PergolaFanlightData GetFanlightData(FunctionConf_PergolaAutoFeet.Bay bay, string side) {
        string fanlightName = bay.Name + side;
        if (!_fanlightsData.ContainsKey(fanlightName)) return null;
        return _fanlightsData[fanlightName];
    }

    /// <summary>
    /// Adds or replaces an entry. This is how a side becomes eligible for Build.
    /// </summary>
    public void SetFanlightData(FunctionConf_PergolaAutoFeet.Bay bay, string side, PergolaFanlightData fd) {
        string fanlightName = bay.Name + side;
        _fanlightsData[fanlightName] = fd;
    }

    /// <summary>
    /// Returns false for a null bay. Otherwise a side fails if another bay lies beyond it or if any
    /// measured span is wider than widthMax allows. For the north side, the bay beyond is at PosD +
    /// 1.
    /// </summary>
    public bool TestFanlightSide(FunctionConf_PergolaAutoFeet.Bay bay, string side) {
        if (bay != null) {
            bool error = false;
            float w = 0, d = 0;
            if (side == "_N") {
                error |= _paf.GetBay(bay.PosW, bay.PosD + 1) != null;
                FunctionConf_PergolaAutoFeet.Feet feetN = _paf.GetFeetBySide(bay, "_N");
                FunctionConf_PergolaAutoFeet.Feet feetNW = _paf.GetFeetBySide(bay, "_NW");
                FunctionConf_PergolaAutoFeet.Feet feetNE = _paf.GetFeetBySide(bay, "_NE");
                // When the side's middle foot exists and is visible and both corner feet exist,
                // the two spans from corner to middle foot and from middle foot to the other
                // corner are measured. Otherwise the full bay width counts as one span. For a bay
                // 6 wide, a middle foot at 3 gives spans of 3 and 3, which pass; without that
                // foot, the span of 6 exceeds 5.7 and fails.
                if (feetN != null && !feetN.Hidden && feetNW != null && feetNE != null) {
                    w = feetN.go3D.transform.localPosition.x - feetNW.go3D.transform.localPosition.x;
                    d = feetNE.go3D.transform.localPosition.x - feetN.go3D.transform.localPosition.x;
                } else {
                    w = bay.Width;
                }
            } else if (side == "_S") {
                error |= _paf.GetBay(bay.PosW, bay.PosD - 1) != null;
                FunctionConf_PergolaAutoFeet.Feet feetS = _paf.GetFeetBySide(bay, "_S");
                FunctionConf_PergolaAutoFeet.Feet feetSW = _paf.GetFeetBySide(bay, "_SW");
                FunctionConf_PergolaAutoFeet.Feet feetSE = _paf.GetFeetBySide(bay, "_SE");
                if (feetS != null && !feetS.Hidden && feetSW != null && feetSE != null) {
                    w = feetS.go3D.transform.localPosition.x - feetSW.go3D.transform.localPosition.x;
                    d = feetSE.go3D.transform.localPosition.x - feetS.go3D.transform.localPosition.x;
                } else {
                    w = bay.Width;
                }
            } else if (side == "_E") {
                error |= _paf.GetBay(bay.PosW + 1, bay.PosD) != null;
                FunctionConf_PergolaAutoFeet.Feet feetE = _paf.GetFeetBySide(bay, "_E");
                FunctionConf_PergolaAutoFeet.Feet feetNE = _paf.GetFeetBySide(bay, "_NE");
                FunctionConf_PergolaAutoFeet.Feet feetSE = _paf.GetFeetBySide(bay, "_SE");
                if (feetE != null && !feetE.Hidden && feetNE != null && feetSE != null) {
                    w = feetNE.go3D.transform.localPosition.z - feetE.go3D.transform.localPosition.z;
                    d = feetE.go3D.transform.localPosition.z - feetSE.go3D.transform.localPosition.z;
                } else {
                    w = bay.Depth;
                }
            } else if (side == "_W") {
                error |= _paf.GetBay(bay.PosW - 1, bay.PosD) != null;
                FunctionConf_PergolaAutoFeet.Feet feetW = _paf.GetFeetBySide(bay, "_W");
                FunctionConf_PergolaAutoFeet.Feet feetNW = _paf.GetFeetBySide(bay, "_NW");
                FunctionConf_PergolaAutoFeet.Feet feetSW = _paf.GetFeetBySide(bay, "_SW");
                if (feetW != null && !feetW.Hidden && feetNW != null && feetSW != null) {
                    w = feetNW.go3D.transform.localPosition.z - feetW.go3D.transform.localPosition.z;
                    d = feetW.go3D.transform.localPosition.z - feetSW.go3D.transform.localPosition.z;
                } else {
                    w = bay.Depth;
                }
            }
            // A span of zero means nothing was measured and is not tested. The 0.001 margin lets a
            // span up to widthMax + 0.001 (5.701 by default) still pass.
            if (!w.Equals(0)) error |= w > widthMax + 0.001f;
            if (!d.Equals(0)) error |= d > widthMax + 0.001f;
            return !error;
        }
        return false;
    }
}
