/*
 * Builds trellis panels with their upright mountings along the sides of pergola bays, keyed by bay
 * name plus a side suffix "_N", "_S", "_E" or "_W". Per-side settings live in a dictionary of
 * PergolaTrellisedData, which LoadOption/SaveOption and GetConfig/SetConfig serialize in the same
 * field order. Build takes an nsew mask, and for each flagged side with an active entry,
 * BuildSingleTrellised finds or creates the panel and mountings under the "trellised" pivot. It
 * then sizes and places them from the bay dimensions, foot size and neighbouring bays. Init must
 * run first, since the pivot and every build read the parent configurator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// ReSharper disable once CheckNamespace

public class Trellised_PAF : MonoBehaviour, IPergolaAutoFeet
{
    public GameObject meshRef;
    public GameObject mountingRef;

    /// <summary>
    /// Inset of panel and mountings from the bay edge along the side's normal.
    /// </summary>
    private float _claustraWidth = (6f / 100f);
    /// <summary>
    /// Extra inset applied to mountings only.
    /// </summary>
    private float _decalBorder = (5f / 1000f);
    /// <summary>
    /// X and Z scale of each mounting; its Y scale is the pergola height.
    /// </summary>
    private float _montantSize = (5f / 100f);
    /// <summary>
    /// End margin kept on each side when the mounting spacing has to shrink to fit a narrow panel.
    /// </summary>
    private float _deltaMax = (15f / 100f);
    /// <summary>
    /// Default gap between mountings; a panel no wider than this gets no mountings at all.
    /// </summary>
    private float _spacingAmounts = 1.25f; 
    /// <summary>
    /// Panels at least this wide get three mountings instead of two.
    /// </summary>
    private float _secondMinWidth = 2.80f;
    /// <summary>
    /// Lower and upper bounds (with _widthMax) of the panel width that td.Width interpolates
    /// between.
    /// </summary>
    private float _widthMin = 1.8f;
    private float _widthMax = 3.7f;

    /// <summary>
    /// Lazily finds or creates the "trellised" child of the parent's RootPivot with an identity
    /// local transform and caches it; requires Init to have set _paf.
    /// </summary>
    public Transform RootTrellised
    {
        get
        {
            if (_rootTrellised != null) return _rootTrellised;

            _rootTrellised = _paf.RootPivot.Find("trellised");
            if (_rootTrellised == null)
            {
                _rootTrellised = new GameObject("trellised").transform;
                _rootTrellised.parent = _paf.RootPivot;
                _rootTrellised.localPosition = Vector3.zero;
                _rootTrellised.localRotation = Quaternion.identity;
                _rootTrellised.localScale = Vector3.one;
            }

            return _rootTrellised;
        }
        set => _rootTrellised = value;
    }

    private FunctionConf_PergolaAutoFeet _paf;
    private GameObject _claustras;
    private GameObject _cubeMask;

    private float _timer;
    private const float _refresh = 0.15f;
    private Transform _rootTrellised;

    /// <summary>
    /// Keyed by bay name plus side suffix, e.g. "B1_N"; entries are only added through
    /// SetTrellisedData, LoadOption or SetConfig.
    /// </summary>
    private Dictionary<string, PergolaTrellisedData> _trellisedData = new();
    
    private string _selectedTrellised = "";
    public string SelectedTrellised
    {
        get => _selectedTrellised;
        set => _selectedTrellised = value;
    }
    
    void Awake()
    {
    }


    void OnDestroy()
    {
    }

    /// <summary>
    /// Width and Position are fractions used by BuildSingleTrellised: Width picks the size between
    /// the bounds and Position slides the panel across the free span. PartialWidth and FromLeft are
    /// only stored and serialized here.
    /// </summary>
    public class PergolaTrellisedData : FunctionConf_PergolaAutoFeet.IPergolaData
    {
        public bool Active;
        public float Width;
        public float Position;
        public bool PartialWidth = true;
        public bool FromLeft = true;
    }

    /// <summary>
    /// Children are gathered before destruction so the transform's child list is not modified while
    /// enumerated.
    /// </summary>
    public void Clear()
    {
        var lst = new List<GameObject>();
        foreach (Transform child in RootTrellised)
            lst.Add(child.gameObject);

        foreach (var r in lst)
            DestroyImmediate(r);
    }


    //IPergolaAutoFeet Functions

    public void Init(Transform parent, FunctionConf_PergolaAutoFeet origin)
    {
        _paf = origin;
    }

    /// <summary>
    /// Mask components map as x = north, y = south, w = west, z = east, and each must equal exactly
    /// 1 to build that side. Runs synchronously when enumerated and yields no frames.
    /// </summary>
    public IEnumerator Build(FunctionConf_PergolaAutoFeet.Bay bay, Vector4 nsew)
    {
        if (nsew.x.Equals(1f))
        {
            PergolaTrellisedData tdN = GetTrellisedData(bay, "_N");
            if (tdN != null && tdN.Active)
                BuildSingleTrellised(bay, "_N");
            
        }
        if (nsew.y.Equals(1f))
        {
            PergolaTrellisedData tdS = GetTrellisedData(bay, "_S");
            if (tdS != null && tdS.Active)
                BuildSingleTrellised(bay, "_S");
            
        }
        if (nsew.w.Equals(1f))
        {
            PergolaTrellisedData tdW = GetTrellisedData(bay, "_W");
            if (tdW != null && tdW.Active)
                BuildSingleTrellised(bay, "_W");
        }
        if (nsew.z.Equals(1f))
        {
            PergolaTrellisedData tdE = GetTrellisedData(bay, "_E");
            if (tdE != null && tdE.Active)
                BuildSingleTrellised(bay, "_E");
        }

        yield break;
    }

    /// <summary>
    /// Reads a count, then per entry the key and Active, PartialWidth, FromLeft, Width, Position;
    /// this order must match SaveOption exactly. Existing entries are discarded first.
    /// </summary>
    public void LoadOption(BinaryReader buf)
    {
        var c = buf.ReadInt32();
        _trellisedData.Clear();
        for (var i = 0; i < c; i++)
        {
            var k = buf.ReadString();
            var v = new PergolaTrellisedData();
            v.Active = buf.ReadBoolean();
            v.PartialWidth = buf.ReadBoolean();
            v.FromLeft = buf.ReadBoolean();
            v.Width = buf.ReadSingle();
            v.Position = buf.ReadSingle();
            _trellisedData[k] = v;
        }
    }

    public void SaveOption(BinaryWriter buf)
    {
        buf.Write(_trellisedData.Count);
        foreach (var kv in _trellisedData)
        {
            buf.Write(kv.Key);
            var v = kv.Value;
            buf.Write(v.Active);
            buf.Write(v.PartialWidth);
            buf.Write(v.FromLeft);
            buf.Write(v.Width);
            buf.Write(v.Position);
        }
    }

    /// <summary>
    /// Flattened as count followed by six values per entry, in the same order SetConfig reads them.
    /// </summary>
    public ArrayList GetConfig()
    {
        ArrayList al = new ArrayList();
        al.Add(_trellisedData.Count);
        foreach (var kv in _trellisedData)
        {
            al.Add(kv.Key);
            var v = kv.Value;
            al.Add(v.Active);
            al.Add(v.PartialWidth);
            al.Add(v.FromLeft);
            al.Add(v.Width);
            al.Add(v.Position);
        }

        return al;
    }

    /// <summary>
    /// Casts unbox, so each element must be boxed as exactly int, string, bool or float; a double
    /// where a float is expected would throw.
    /// </summary>
    public void SetConfig(ArrayList al)
    {
        _trellisedData.Clear();
        var idx = 0;
        var c = (int)al[idx++];
        for (var i = 0; i < c; i++)
        {
            var k = (string)al[idx++];
            var v = new PergolaTrellisedData();
            v.Active = (bool)al[idx++];
            v.PartialWidth = (bool)al[idx++];
            v.FromLeft = (bool)al[idx++];
            v.Width = (float)al[idx++];
            v.Position = (float)al[idx++];
            _trellisedData[k] = v;
        }
    }

    /// <summary>
    /// Returns silently when the side has no entry. Each case follows the same recipe along the
    /// side's axis: usable length between feet, widened for neighbouring bays, panel width
    /// interpolated and clamped, position slid by td.Position, then mountings spread around the
    /// panel centre.
    /// </summary>
    private void BuildSingleTrellised(FunctionConf_PergolaAutoFeet.Bay bay, string side)
    {

        var sideName = bay.Name + side;

        if (!_trellisedData.ContainsKey(sideName))
            return;

        var td = _trellisedData[sideName];

        // Existing objects are found by name so repeated builds move them rather than duplicating
        // them.
        var t = RootTrellised.Find(sideName);
        if (t == null)
        {
            t = Instantiate<GameObject>(meshRef).transform;
            t.gameObject.AddComponent<TagSelection>();
            t.parent = RootTrellised;
            t.name = sideName;
            ObjData.FixShaders(t.gameObject);
        }

        t.GetComponentInChildren<Renderer>().material = _paf.MatFrame;

        // Mountings are placed at half height while the panel is placed at full height.
        float trellisHeight = _paf.Height;
        float trellisHeight2 = trellisHeight / 2;

        switch (side)
        {
            case "_N":
                // Length left between the two feet on this side, e.g. width 4 with foot size 0.1
                // gives 3.8.
                float trellisWidth_N = bay.Width - _paf.feetSize * 2;
                var trellisPosX_N = _paf.feetSize;
                var bay_n = _paf.GetBay(bay.PosW - 1, bay.PosD, true);
                // Each neighbouring bay found along the width axis adds half a foot size and
                // shifts the start by a quarter, so with both neighbours the start is unchanged
                // and the length grows by one foot size.
                if (bay_n != null)
                {
                    trellisPosX_N -= _paf.feetSize / 4;
                    trellisWidth_N += _paf.feetSize / 2;
                }
                var bay_s = _paf.GetBay(bay.PosW + 1, bay.PosD, true);
                if (bay_s != null)
                {
                    trellisPosX_N += _paf.feetSize / 4;
                    trellisWidth_N += _paf.feetSize / 2;
                }
                float tmpTW_N = trellisWidth_N;
                // Upper bound is the length capped at _widthMax; e.g. 3.8 becomes 3.7.
                if (tmpTW_N > _widthMax)
                    tmpTW_N = _widthMax;

                float tmpTWm_N = trellisWidth_N;
                // Lower bound is the length capped at _widthMin, e.g. 1.8; when the length is at
                // most 1.8 both bounds equal it and td.Width has no effect.
                if (tmpTWm_N > _widthMin)
                    tmpTWm_N = _widthMin;

                // Linear interpolation, e.g. td.Width 0.5 gives 0.5 × (3.7 − 1.8) + 1.8 = 2.75.
                float trellisFinalWidth_N = td.Width * (tmpTW_N - tmpTWm_N) + tmpTWm_N;
                // Panel centre: half its width after the start, plus td.Position of the free span;
                // e.g. 1.375 + 0.1 + (3.8 − 2.75) × 0.5 = 2.0.
                float trellisFinalPos_N = trellisFinalWidth_N / 2 + trellisPosX_N + (trellisWidth_N - trellisFinalWidth_N) * td.Position;


                if(trellisFinalWidth_N > _spacingAmounts)
                {
                var spacingAmounts_N = _spacingAmounts;
                // When the panel cannot hold the default gap plus both 0.15 margins, the gap
                // becomes width − 0.3 − 0.01; e.g. width 1.5 gives 1.19.
                if (trellisFinalWidth_N <= _spacingAmounts + (2f * _deltaMax))
                    spacingAmounts_N = trellisFinalWidth_N - 2f * _deltaMax - 0.01f;

                var nbAmounts_N = 2;
                if (trellisFinalWidth_N >= _secondMinWidth) { nbAmounts_N = 3; }
                // Offset of the first mounting from the panel centre so that the group is centred;
                // e.g. width 2.75, two mountings, gap 1.25 gives 0.75 − 1.375 = −0.625, placing
                // them at 1.375 and 2.625 about centre 2.0.
                float trellisPosAmounts_N = ((trellisFinalWidth_N - (nbAmounts_N - 1) * spacingAmounts_N) / 2) - (trellisFinalWidth_N / 2);

                Vector3 trellisMountingSizeFinal_N = new Vector3(_montantSize, trellisHeight, _montantSize);
                for (int i = 0; i < nbAmounts_N; i++)
                    {

                        // Mountings are keyed by side name plus index, so a later rebuild with the
                        // same count reuses them.
                        var tm = RootTrellised.Find(sideName + "_mounting" + i);
                        if (tm == null)
                        {
                            tm = Instantiate<GameObject>(mountingRef).transform;
                            tm.gameObject.AddComponent<TagSelection>();
                            tm.name = sideName + "_mounting" + i;
                            tm.parent = RootTrellised;
                            ObjData.FixShaders(tm.gameObject);
                        }


                        tm.GetComponentInChildren<Renderer>().material = _paf.MatFrame;

                        // Along X the mountings run on the north face, inset from the bay depth by
                        // the panel inset plus _decalBorder.
                        tm.localPosition = bay.Pos3D + new Vector3(trellisFinalPos_N + trellisPosAmounts_N + (spacingAmounts_N * i), trellisHeight2, bay.Depth - _claustraWidth - _decalBorder);
                        tm.localRotation = Quaternion.identity;
                        tm.Rotate(new Vector3(0, 0, 0));
                        tm.localScale = trellisMountingSizeFinal_N;
                    }
                }



                Vector3 trellisSizeFinal_N = new Vector3(trellisFinalWidth_N, trellisHeight, 1);
                // Z scale stays 1, so only the width and height come from the computed values; the
                // panel sits an eighth of a foot size plus the inset in from the north edge.
                t.localPosition = bay.Pos3D + new Vector3(trellisFinalPos_N, trellisHeight, bay.Depth - _paf.feetSize / 8 - _claustraWidth);
                t.localRotation = Quaternion.identity;
                t.Rotate(new Vector3(0, 0, 0));
                t.localScale = trellisSizeFinal_N;

                break;

            // Mirrors the north case, measured from the depth origin instead of the far edge and
            // turned 180 degrees.
            case "_S":
                float trellisWidth_S = bay.Width - _paf.feetSize * 2;
                var trellisPosX_S = _paf.feetSize;
                var bay_n_ = _paf.GetBay(bay.PosW - 1, bay.PosD, true);
                if (bay_n_ != null)
                {
                    trellisPosX_S -= _paf.feetSize / 4;
                    trellisWidth_S += _paf.feetSize / 2;
                }
                var bay_s_ = _paf.GetBay(bay.PosW + 1, bay.PosD, true);
                if (bay_s_ != null)
                {
                    trellisPosX_S += _paf.feetSize / 4;
                    trellisWidth_S += _paf.feetSize / 2;
                }
                float tmpTW_S = trellisWidth_S;
                if (tmpTW_S > _widthMax)
                    tmpTW_S = _widthMax;

                float tmpTWm_S = trellisWidth_S;
                if (tmpTWm_S > _widthMin)
                    tmpTWm_S = _widthMin;

                float trellisFinalWidth_S= td.Width * (tmpTW_S - tmpTWm_S) + tmpTWm_S;
                float trellisFinalPos_S = trellisFinalWidth_S / 2 + trellisPosX_S + (trellisWidth_S - trellisFinalWidth_S) * td.Position;


                if(trellisFinalWidth_S > _spacingAmounts)
                {
                var spacingAmounts_S = _spacingAmounts;
                if (trellisFinalWidth_S <= _spacingAmounts + (2f * _deltaMax))
                    spacingAmounts_S = trellisFinalWidth_S - 2f * _deltaMax - 0.01f;

                var nbAmounts_S = 2;
                if (trellisFinalWidth_S >= _secondMinWidth) { nbAmounts_S = 3; }
                float trellisPosAmounts_S = ((trellisFinalWidth_S - (nbAmounts_S - 1) * spacingAmounts_S) / 2) - (trellisFinalWidth_S / 2);



                Vector3 trellisMountingSizeFinal_S = new Vector3(_montantSize, trellisHeight, _montantSize);
                for (int i = 0; i < nbAmounts_S; i++)
                    {

                        var tm = RootTrellised.Find(sideName + "_mounting" + i);
                        if (tm == null)
                        {
                            tm = Instantiate<GameObject>(mountingRef).transform;
                            tm.gameObject.AddComponent<TagSelection>();

                            tm.name = sideName + "_mounting" + i;
                            tm.parent = RootTrellised;
                            ObjData.FixShaders(tm.gameObject);
                        }


                        tm.GetComponentInChildren<Renderer>().material = _paf.MatFrame;

                        // Inset measured from the bay's Z origin rather than from its depth.
                        tm.localPosition = bay.Pos3D + new Vector3(trellisFinalPos_S + trellisPosAmounts_S + (spacingAmounts_S * i), trellisHeight2, _claustraWidth + _decalBorder);
                        tm.localRotation = Quaternion.identity;
                        tm.Rotate(new Vector3(0, 180, 0));
                        tm.localScale = trellisMountingSizeFinal_S;
                    }
                }



                Vector3 trellisSizeFinal_S = new Vector3(trellisFinalWidth_S, trellisHeight, 1);
                t.localPosition = bay.Pos3D + new Vector3(trellisFinalPos_S, trellisHeight, _paf.feetSize / 8 + _claustraWidth);
                t.localRotation = Quaternion.identity;
                t.Rotate(new Vector3(0, 180, 0));
                t.localScale = trellisSizeFinal_S;

                break;

            // Uses bay depth and neighbours along the depth axis, so positions fall on Z while X
            // is fixed near the bay width; turned 90 degrees.
            case "_E":
                float trellisWidth_E = bay.Depth - _paf.feetSize * 2;
                var trellisPosX_E = _paf.feetSize;
                var bay_e = _paf.GetBay(bay.PosW, bay.PosD - 1, true);
                if (bay_e != null)
                {
                    trellisPosX_E -= _paf.feetSize / 4;
                    trellisWidth_E += _paf.feetSize / 2;
                }
                var bay_w = _paf.GetBay(bay.PosW, bay.PosD + 1, true);
                if (bay_w != null)
                {
                    trellisPosX_E += _paf.feetSize / 4;
                    trellisWidth_E += _paf.feetSize / 2;
                }
                float tmpTW_E = trellisWidth_E;
                if (tmpTW_E > _widthMax)
                    tmpTW_E = _widthMax;

                float tmpTWm_E = trellisWidth_E;
                if (tmpTWm_E > _widthMin)
                    tmpTWm_E = _widthMin;

                float trellisFinalWidth_E = td.Width * (tmpTW_E - tmpTWm_E) + tmpTWm_E;
                float trellisFinalPos_E = trellisFinalWidth_E / 2 + trellisPosX_E + (trellisWidth_E - trellisFinalWidth_E) * td.Position;


                if(trellisFinalWidth_E > _spacingAmounts)
                {
                var spacingAmounts_E = _spacingAmounts;
                if (trellisFinalWidth_E <= _spacingAmounts + (2f * _deltaMax))
                    spacingAmounts_E = trellisFinalWidth_E - 2f * _deltaMax - 0.01f;

                var nbAmounts_E = 2;
                if (trellisFinalWidth_E >= _secondMinWidth) { nbAmounts_E = 3; }
                float trellisPosAmounts_E = ((trellisFinalWidth_E - (nbAmounts_E - 1) * spacingAmounts_E) / 2) - (trellisFinalWidth_E / 2);



                Vector3 trellisMountingSizeFinal_E = new Vector3(_montantSize, trellisHeight, _montantSize);
                for (int i = 0; i < nbAmounts_E; i++)
                    {

                        var tm = RootTrellised.Find(sideName + "_mounting" + i);
                        if (tm == null)
                        {
                            tm = Instantiate<GameObject>(mountingRef).transform;
                            tm.gameObject.AddComponent<TagSelection>();
                            tm.name = sideName + "_mounting" + i;
                            tm.parent = RootTrellised;
                            ObjData.FixShaders(tm.gameObject);
                        }


                        // This case reads the renderer from the mounting's root object rather than
                        // its children.
                        tm.GetComponent<Renderer>().material = _paf.MatFrame;

                        tm.localPosition = bay.Pos3D + new Vector3(bay.Width - _claustraWidth - _decalBorder, trellisHeight2, trellisFinalPos_E + trellisPosAmounts_E + (spacingAmounts_E * i));
                        tm.localRotation = Quaternion.identity;
                        tm.Rotate(new Vector3(0, 90, 0));
                        tm.localScale = trellisMountingSizeFinal_E;
                    }

                }

                Vector3 trellisSizeFinal_E = new Vector3(trellisFinalWidth_E, trellisHeight, 1);
                t.localPosition = bay.Pos3D + new Vector3(bay.Width - _paf.feetSize / 8 - _claustraWidth, trellisHeight, trellisFinalPos_E);
                t.localRotation = Quaternion.identity;
                t.Rotate(new Vector3(0, 90, 0));
                t.localScale = trellisSizeFinal_E;

                break;

            // Same as the east case, placed near X = 0 and turned 270 degrees.
            case "_W":
                float trellisWidth_W = bay.Depth - _paf.feetSize * 2;
                var trellisPosX_W = _paf.feetSize;
                var bay_e_ = _paf.GetBay(bay.PosW, bay.PosD - 1, true);
                if (bay_e_ != null)
                {
                    trellisPosX_W -= _paf.feetSize / 4;
                    trellisWidth_W += _paf.feetSize / 2;
                }
                var bay_w_ = _paf.GetBay(bay.PosW, bay.PosD + 1, true);
                if (bay_w_ != null)
                {
                    trellisPosX_W += _paf.feetSize / 4;
                    trellisWidth_W += _paf.feetSize / 2;
                }
                float tmpTW_W = trellisWidth_W;
                if (tmpTW_W > _widthMax)
                    tmpTW_W = _widthMax;

                float tmpTWm_W = trellisWidth_W;
                if (tmpTWm_W > _widthMin)
                    tmpTWm_W = _widthMin;
 
                float trellisFinalWidth_W = td.Width * (tmpTW_W - tmpTWm_W) + tmpTWm_W;
                float trellisFinalPos_W = trellisFinalWidth_W / 2 + trellisPosX_W + (trellisWidth_W - trellisFinalWidth_W) * td.Position;

                if(trellisFinalWidth_W > _spacingAmounts)
                {
                var spacingAmounts_W = _spacingAmounts;
                if (trellisFinalWidth_W <= _spacingAmounts + (2f * _deltaMax))
                    spacingAmounts_W = trellisFinalWidth_W - 2f * _deltaMax - 0.01f;

                var nbAmounts_W = 2;
                if (trellisFinalWidth_W >= _secondMinWidth) { nbAmounts_W = 3; }
                float trellisPosAmounts_W = ((trellisFinalWidth_W - (nbAmounts_W - 1) * spacingAmounts_W) / 2) - (trellisFinalWidth_W / 2);

                Vector3 trellisMountingSizeFinal_W = new Vector3(_montantSize, trellisHeight, _montantSize);
                for (int i = 0; i < nbAmounts_W; i++)
                    {

                        var tm = RootTrellised.Find(sideName + "_mounting" + i);
                        if (tm == null)
                        {
                            tm = Instantiate<GameObject>(mountingRef).transform;
                            tm.gameObject.AddComponent<TagSelection>();
                            tm.name = sideName + "_mounting" + i;
                            tm.parent = RootTrellised;
                            ObjData.FixShaders(tm.gameObject);
                        }



                        tm.GetComponent<Renderer>().material = _paf.MatFrame;

                        tm.localPosition = bay.Pos3D + new Vector3(_claustraWidth + _decalBorder, trellisHeight2, trellisFinalPos_W + trellisPosAmounts_W + (spacingAmounts_W * i));
                        tm.localRotation = Quaternion.identity;
                        tm.Rotate(new Vector3(0, 270, 0));
                        tm.localScale = trellisMountingSizeFinal_W;
                    }

                }

                Vector3 trellisSizeFinal_W = new Vector3(trellisFinalWidth_W, trellisHeight, 1);
                // Panel inset from the west edge by an eighth of a foot size plus the panel inset,
                // centred at the computed position along Z.
                t.localPosition = bay.Pos3D + new Vector3(_paf.feetSize / 8 + _claustraWidth, trellisHeight, trellisFinalPos_W);
                t.localRotation = Quaternion.identity;
                t.Rotate(new Vector3(0, 270, 0));
                t.localScale = trellisSizeFinal_W;

                break;
        }
    }

    /// <summary>
    /// Resolves the side suffix for the given name through the parent's GetOptionSide, then looks
    /// it up as GetTrellisedData does.
    /// </summary>
    public PergolaTrellisedData GetTrellisedDataByName(FunctionConf_PergolaAutoFeet.Bay bay, string nameTrellised)
    {
        var m_side = _paf.GetOptionSide(bay, nameTrellised);

        return GetTrellisedData(bay, m_side);
    }
    /// <summary>
    /// Returns null rather than throwing when the bay has no entry for that side.
    /// </summary>
    public PergolaTrellisedData GetTrellisedData(FunctionConf_PergolaAutoFeet.Bay bay, string side)
    {
        var sideName = bay.Name + side;
        if (!_trellisedData.ContainsKey(sideName))
            return null;

        return _trellisedData[sideName];
    }

    /// <summary>
    /// Adds or replaces the entry; the passed object is stored as is, so later changes to it are
    /// seen by builds and saves.
    /// </summary>
    public void SetTrellisedData(FunctionConf_PergolaAutoFeet.Bay bay, string side, PergolaTrellisedData td)
    {
        var sideName = bay.Name + side;

        _trellisedData[sideName] = td;
    }
}
