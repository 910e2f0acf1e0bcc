/*
 * Generates and tracks the lighting spots around pergola bays, keeping one PeripheralData per bay
 * name. Build removes a bay's existing spots and, when the bay is active and passes
 * TestPeripheralData, calls BuildSinglePeripheral. That method checks the blind, glass, trellis
 * and fanlight options on each of the four sides to decide whether spots appear, how large they
 * are and how far they sit off the beam. Every spot is a child of RootPeripheral and is named
 * after its bay and side, so a later rebuild can find it. Init must run before RootPeripheral or
 * any option lookup is used, since both go through the stored configurator. The per-bay dictionary
 * round-trips through either a binary stream or an ArrayList, with the same field order in both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.IO;

public class Peripheral_PAF : MonoBehaviour, IPergolaAutoFeet
{
    #region DATA
    /// <summary>
    /// Per-bay settings, stored once per bay name in _peripheralsData.
    /// </summary>
    public class PeripheralData
    {
        /// <summary>
        /// When false, Build creates no spots for the bay; Build also sets it to false when
        /// TestPeripheralData fails.
        /// </summary>
        public bool Active;
        /// <summary>
        /// When true, spots on a side with no active glass, trellis or fanlight are built at full
        /// scale; otherwise they are built at half scale.
        /// </summary>
        public bool Model;
        /// <summary>
        /// Selects the grouped layout, which takes its spot count from GetNbSpotsByWidth and uses
        /// 0.2 spacing, instead of one spot per whole 1.2 of side length.
        /// </summary>
        public bool SettingUp;
    }
    #endregion

    #region CONST
    /// <summary>
    /// Spacing between spots in the default layout; it is also the divisor that gives their count
    /// and the minimum bay side accepted by TestPeripheralData.
    /// </summary>
    public const float spacingPeripheral = 1.2f;
    public const float spacingGrouped = 0.2f;
    #endregion

    #region FIELDS
    /// <summary>
    /// Prefab cloned once for every spot.
    /// </summary>
    public GameObject meshRef;
    public static ContextDataModel cdm;
    private FunctionConf_PergolaAutoFeet _paf;
    private Transform _rootTubeSpot;
    /// <summary>
    /// Keyed by bay name; a bay without an entry gets no spots.
    /// </summary>
    private Dictionary<string, PeripheralData> _peripheralsData = new Dictionary<string, PeripheralData>();
    #endregion

    #region PROPERTIES
    /// <summary>
    /// Looks for a child named "peripheral" under the configurator's RootPivot, creates it with an
    /// identity local transform when missing, and caches the result; Init must have set the
    /// configurator first.
    /// </summary>
    public Transform RootPeripheral
    {
        get
        {
            if (_rootTubeSpot != null)
                return _rootTubeSpot;
            _rootTubeSpot = _paf.RootPivot.Find("peripheral");
            if(_rootTubeSpot == null)
            {
                _rootTubeSpot = new GameObject("peripheral").transform;
                _rootTubeSpot.parent = _paf.RootPivot;
                _rootTubeSpot.localPosition = Vector3.zero;
                _rootTubeSpot.localRotation = Quaternion.identity;
                _rootTubeSpot.localScale = Vector3.one;
            }
            return _rootTubeSpot;
        }
        set
        {
            _rootTubeSpot = value;
        }
    }
    #endregion

    #region UNITY METHODS
    private void Start()
    {
        cdm = new ContextDataModel();
    }
    #endregion

    #region PUBLIC METHODS
    /// <summary>
    /// The children are copied into a list first, because destroying them immediately while
    /// iterating the transform would change the collection being walked.
    /// </summary>
    public void Clear()
    {
        List<GameObject> garbage = new List<GameObject>();
        foreach (Transform T in RootPeripheral)
        {
            garbage.Add(T.gameObject);
        }
        foreach (GameObject G in garbage)
        {
            DestroyImmediate(G);
        }
    }

    /// <summary>
    /// Only the configurator is kept; parent is not used.
    /// </summary>
    public void Init(Transform parent, FunctionConf_PergolaAutoFeet origin)
    {
        _paf = origin;
    }

    /// <summary>
    /// Removes the bay's spots by name prefix, then rebuilds only when the bay's data is active and
    /// valid. Invalid data is switched off so later builds skip the bay. The coroutine finishes in
    /// a single step.
    /// </summary>
    public IEnumerator Build(FunctionConf_PergolaAutoFeet.Bay bay, Vector4 nsew)
    {
        foreach(Transform T in RootPeripheral)
        {
            if (T.name.StartsWith(bay.Name))
                Destroy(T.gameObject);
        }

        PeripheralData PData = GetPeripheralData(bay);
        if (PData != null && PData.Active)
        {
            if (TestPeripheralData(bay))
                BuildSinglePeripheral(bay);
            else
                PData.Active = false;
        }
        yield break;
    }

    /// <summary>
    /// Reads the layout written by SaveOption: an int count, then for each bay its name and the
    /// Active, Model and SettingUp booleans in that order. Existing entries are discarded first,
    /// and a repeated name keeps its last values.
    /// </summary>
    public void LoadOption(BinaryReader buf)
    {
        int count = buf.ReadInt32();
        _peripheralsData.Clear();
        for (int i = 0; i < count; i++)
        {
            string bayName = buf.ReadString();
            PeripheralData PData = new PeripheralData();
            PData.Active = buf.ReadBoolean();
            PData.Model = buf.ReadBoolean();
            PData.SettingUp = buf.ReadBoolean();
            _peripheralsData[bayName] = PData;
        }
    }
    public void SaveOption(BinaryWriter buf)
    {
        buf.Write(_peripheralsData.Count);
        foreach (KeyValuePair<string, PeripheralData> kVP in _peripheralsData)
        {
            buf.Write(kVP.Key);
            PeripheralData PData = kVP.Value;
            buf.Write(PData.Active);
            buf.Write(PData.Model);
            buf.Write(PData.SettingUp);
        }
    }
    /// <summary>
    /// Holds the same sequence as SaveOption, boxed into an ArrayList: the count first, then a name
    /// and three booleans per bay. SetConfig reads it back by position.
    /// </summary>
    public ArrayList GetConfig()
    {
        ArrayList al = new ArrayList();
        al.Add(_peripheralsData.Count);
        foreach (KeyValuePair<string, PeripheralData> kVP in _peripheralsData)
        {
            al.Add(kVP.Key);
            PeripheralData PData = kVP.Value;
            al.Add(PData.Active);
            al.Add(PData.Model);
            al.Add(PData.SettingUp);
        }
        return al;
    }

    /// <summary>
    /// The casts assume the exact layout produced by GetConfig; a list in another order or of
    /// shorter length throws.
    /// </summary>
    public void SetConfig(ArrayList al)
    {
        _peripheralsData.Clear();
        int index = 0;
        int count = (int)al[index++];
        for (int j = 0; j < count; j++)
        {
            string bayName = (string)al[index++];
            PeripheralData PData = new PeripheralData();
            PData.Active = (bool)al[index++];
            PData.Model = (bool)al[index++];
            PData.SettingUp = (bool)al[index++];
            _peripheralsData[bayName] = PData;
        }
    }
    #endregion
    #region PRIVATE METHODS
    /// <summary>
    /// Gives the spot count for the grouped layout from a side length. For example, 2.5 or less
    /// gives 0, 3.0 gives 2, 4.0 gives 3, 5.0 gives 4, and anything above 6.1 gives 5.
    /// </summary>
    private int GetNbSpotsByWidth(float width)
    {
        if (width <= 2.5f)
        {
            return 0;
        }
        else if (width <= 3.3f)
        {
            return 2;
        }
        else if (width <= 4.3f)
        {
            return 3;
        }
        else if (width <= 6.1f)
        {
            return 4;
        }

        return 5;
    }

    public void CheckLights(bool _night)
    {
        bool show;

        foreach (Transform T in RootPeripheral)
        {
            show = _night;
            T.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Handles the sides N, S, E and W in turn with the same steps. Only the beam name, the length
    /// used (width for N and S, depth for E and W), the axis the spots spread along and the
    /// direction of the offset differ.
    /// </summary>
    public void BuildSinglePeripheral(FunctionConf_PergolaAutoFeet.Bay bay)
    {
        string bayName = bay.Name;
        if (!_peripheralsData.ContainsKey(bayName))
            return;
        PeripheralData PData = _peripheralsData[bayName];
        if (!PData.Active)
            return;

        //Check if there is somthing else attachd to this peripheral
        Blind_PAF B = (_paf.GetOptionByType(typeof(Blind_PAF))) as Blind_PAF;
        Glass_PAF G = (_paf.GetOptionByType(typeof(Glass_PAF))) as Glass_PAF;
        Trellised_PAF T = (_paf.GetOptionByType(typeof(Trellised_PAF))) as Trellised_PAF;
        Fanlight_PAF f = (_paf.GetOptionByType(typeof(Fanlight_PAF))) as Fanlight_PAF;

        // A side is skipped when it has an active blind that is not in blindMode.
        Blind_PAF.PergolaBlindData BD = B != null ? B.GetBlindData(bay, "_N") : null;
        if (BD == null || !BD.Active || BD.blindMode)
        {
            //Let's check if there is a Glass or a Trellised panel blocking the peripherals
            Glass_PAF.PergolaGlassData GD = G != null ? G.GetGlassData(bay, "_N") : null;
            Trellised_PAF.PergolaTrellisedData Td = T != null ? T.GetTrellisedData(bay, "_N") : null;
            Fanlight_PAF.PergolaFanlightData fld = f != null ? f.GetFanlightData(bay, "_N") : null;
            // True only when no glass, trellis or fanlight is active on this side.
            bool OpenSpot = (GD == null || !GD.Active) && (Td == null || !Td.Active) && (fld == null || !fld.Active);

            float scaleX = PData.Model && OpenSpot ? 1 : .5f;
            // The shift off the beam line is 0 on an open side, 0.25 when only a trellis or
            // fanlight is active, and 0.5 when glass is active. It is scaled by a tenth of the
            // beam's local z scale.
            float offsetZ = OpenSpot ? 0 : .25f * (GD != null && GD.Active ? 2 : 1);

            // Glass data with five or more swing doors removes the side's spots, whether or not
            // the glass is active.
            if (GD == null || GD.NbSwingDoors < 5)
            {
                Transform refBeam = _paf.RootFrame.Find(bay.Name + "_beam_N");
                // The beam's rendered centre, expressed in the beam parent's local space; only x
                // and z are used, and the height comes from the configurator.
                Vector3 anchorPoint = refBeam.parent.InverseTransformPoint(refBeam.GetComponent<Renderer>().bounds.center);
                float Offset = PData.SettingUp ? spacingGrouped : spacingPeripheral;
                // Example: a width of 4.0 in the default layout gives floor(4.0 / 1.2) = 3 spots.
                // In the grouped layout, GetNbSpotsByWidth(4.0) also gives 3, but at 0.2 spacing.
                int nb = PData.SettingUp ? GetNbSpotsByWidth(bay.Width) : Mathf.FloorToInt(bay.Width / spacingPeripheral);
                for (int i = 0; i < nb; i++)
                {
                    Vector3 pos = new Vector3(anchorPoint.x, _paf.Height, anchorPoint.z);
                    // Centres the row on the anchor. With 3 spots the factor is 1, so the offsets
                    // are -1, 0 and 1 times Offset, which is -1.2, 0 and 1.2 in the default
                    // layout.
                    float factor = (nb - 1) / 2f;
                    pos.x += (i - factor) * Offset;
                    // North spots move toward negative z and south spots toward positive z.
                    pos.z -= refBeam.localScale.z / 10f * offsetZ;

                    // Names start with the bay name so that Build can delete the bay's spots by
                    // prefix.
                    string sName = bay.Name + "_peripheral_N_" + i;
                    GameObject go = Instantiate(meshRef);
                    go.name = sName;
                    go.transform.parent = RootPeripheral;
                    go.transform.localPosition = pos;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one * scaleX;
                    ObjData.FixShaders(go);
                }
            }
        }


        BD = B != null ? B.GetBlindData(bay, "_S") : null;
        if (BD == null || !BD.Active || BD.blindMode)
        {
            Glass_PAF.PergolaGlassData GD = G != null ? G.GetGlassData(bay, "_S") : null;
            Trellised_PAF.PergolaTrellisedData Td = T != null ? T.GetTrellisedData(bay, "_S") : null;
            Fanlight_PAF.PergolaFanlightData fld = f != null ? f.GetFanlightData(bay, "_S") : null;
            bool OpenSpot = (GD == null || !GD.Active) && (Td == null || !Td.Active) && (fld == null || !fld.Active);
            float scaleX = PData.Model && OpenSpot ? 1 : .5f;
            float offsetZ = OpenSpot ? 0 : .25f * (GD != null && GD.Active ? 2 : 1);

            if (GD == null || GD.NbSwingDoors < 5)
            {
                Transform refBeam = _paf.RootFrame.Find(bay.Name + "_beam_S");
                Vector3 anchorPoint = refBeam.parent.InverseTransformPoint(refBeam.GetComponent<Renderer>().bounds.center);
                float Offset = PData.SettingUp ? spacingGrouped : spacingPeripheral;
                int nb = PData.SettingUp ? GetNbSpotsByWidth(bay.Width) : Mathf.FloorToInt(bay.Width / spacingPeripheral);
                for (int i = 0; i < nb; i++)
                {
                    Vector3 pos = new Vector3(anchorPoint.x, _paf.Height, anchorPoint.z);
                    float factor = (nb - 1) / 2f;
                    pos.x += (i - factor) * Offset;
                    pos.z += refBeam.localScale.z / 10f * offsetZ;

                    GameObject go = Instantiate(meshRef);
                    go.name = bay.Name + "_peripheral_S_" + i;
                    go.transform.parent = RootPeripheral;
                    go.transform.localPosition = pos;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one * scaleX;
                    ObjData.FixShaders(go);
                }
            }
        }


        BD = B != null ? B.GetBlindData(bay, "_E") : null;
        if (BD == null || !BD.Active || BD.blindMode)
        {
            Glass_PAF.PergolaGlassData GD = G != null ? G.GetGlassData(bay, "_E") : null;
            Trellised_PAF.PergolaTrellisedData Td = T != null ? T.GetTrellisedData(bay, "_E") : null;
            Fanlight_PAF.PergolaFanlightData fld = f != null ? f.GetFanlightData(bay, "_E") : null;
            bool OpenSpot = (GD == null || !GD.Active) && (Td == null || !Td.Active) && (fld == null || !fld.Active);
            float scaleX = PData.Model && OpenSpot ? 1 : .5f;
            float offsetZ = OpenSpot ? 0 : .25f * (GD != null && GD.Active ? 2 : 1);

            if (GD == null || GD.NbSwingDoors < 5)
            {
                Transform refBeam = _paf.RootFrame.Find(bay.Name + "_beam_E");
                Vector3 anchorPoint = refBeam.parent.InverseTransformPoint(refBeam.GetComponent<Renderer>().bounds.center);
                float Offset = PData.SettingUp ? spacingGrouped : spacingPeripheral;
                // East and west sides use the bay depth and spread the row along z instead of x.
                int nb = PData.SettingUp ? GetNbSpotsByWidth(bay.Depth) : Mathf.FloorToInt(bay.Depth / spacingPeripheral);
                for (int i = 0; i < nb; i++)
                {
                    Vector3 pos = new Vector3(anchorPoint.x, _paf.Height, anchorPoint.z);
                    float factor = (nb - 1) / 2f;
                    pos.z += (i - factor) * Offset;
                    // East spots move toward negative x; west spots move toward positive x.
                    pos.x -= refBeam.localScale.z / 10f * offsetZ;

                    GameObject go = Instantiate(meshRef);
                    go.name = bay.Name + "_peripheral_E_" + i;
                    go.transform.parent = RootPeripheral;
                    go.transform.localPosition = pos;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one * scaleX;
                    ObjData.FixShaders(go);
                }
            }
        }


        BD = B != null ? B.GetBlindData(bay, "_W") : null;
        if (BD == null || !BD.Active || BD.blindMode)
        {
            Glass_PAF.PergolaGlassData GD = G != null ? G.GetGlassData(bay, "_W") : null;
            Trellised_PAF.PergolaTrellisedData Td = T != null ? T.GetTrellisedData(bay, "_W") : null;
            Fanlight_PAF.PergolaFanlightData fld = f != null ? f.GetFanlightData(bay, "_W") : null;
            bool OpenSpot = (GD == null || !GD.Active) && (Td == null || !Td.Active) && (fld == null || !fld.Active);
            float scaleX = PData.Model && OpenSpot ? 1 : .5f;
            float offsetZ = OpenSpot ? 0 : .25f * (GD != null && GD.Active ? 2 : 1);

            if (GD == null || GD.NbSwingDoors < 5)
            {
                Transform refBeam = _paf.RootFrame.Find(bay.Name + "_beam_W");
                Vector3 anchorPoint = refBeam.parent.InverseTransformPoint(refBeam.GetComponent<Renderer>().bounds.center);
                float Offset = PData.SettingUp ? spacingGrouped : spacingPeripheral;
                int nb = PData.SettingUp ? GetNbSpotsByWidth(bay.Depth) : Mathf.FloorToInt(bay.Depth / spacingPeripheral);
                for (int i = 0; i < nb; i++)
                {
                    Vector3 pos = new Vector3(anchorPoint.x, _paf.Height, anchorPoint.z);
                    float factor = (nb - 1) / 2f;
                    pos.z += (i - factor) * Offset;
                    pos.x += refBeam.localScale.z / 10f * offsetZ;

                    GameObject go = Instantiate(meshRef);
                    go.name = bay.Name + "_peripheral_W_" + i;
                    go.transform.parent = RootPeripheral;
                    go.transform.localPosition = pos;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one * scaleX;
                    ObjData.FixShaders(go);
                }
            }
        }

        // Once all sides are built, the configurator's lights are refreshed for the current day or
        // night mode so the new spots match it.
        _paf.UpdateLights(Zalnorel.Global.PC.objMontage.GetSM().NightMode ? DayNightModeEnum.Night : DayNightModeEnum.Day);
    }

    /// <summary>
    /// Returns null when the bay has no stored settings.
    /// </summary>
    public PeripheralData GetPeripheralData(FunctionConf_PergolaAutoFeet.Bay bay)
    {
        string bayName = bay.Name;
        if (!_peripheralsData.ContainsKey(bayName))
            return null;
        return _peripheralsData[bayName];
    }

    /// <summary>
    /// Adds or replaces the entry for the bay name. The same object is stored, so later changes
    /// made through pd apply here too.
    /// </summary>
    public void SetPeripheralData(FunctionConf_PergolaAutoFeet.Bay bay, PeripheralData pd)
    {
        string bayName = bay.Name;
        _peripheralsData[bayName] = pd;
    }
    /// <summary>
    /// A bay is valid unless it is null, all four of its sides hold active glass with exactly five
    /// swing doors, or it has settings and both its width and depth are below 1.2, where the
    /// default layout fits no spot. With no glass option, any non-null bay passes.
    /// </summary>
    public bool TestPeripheralData(FunctionConf_PergolaAutoFeet.Bay bay)
    {
        if (bay == null)
            return false;
        Glass_PAF G = (_paf.GetOptionByType(typeof(Glass_PAF))) as Glass_PAF;
        if (G == null)
            return true;

        Glass_PAF.PergolaGlassData GD = G.GetGlassData(bay, "_N");
        int emptyPanel = (GD == null || !GD.Active || GD.NbSwingDoors != 5) ? 0 : 1;

        GD = G.GetGlassData(bay, "_S");
        emptyPanel += (GD == null || !GD.Active || GD.NbSwingDoors != 5) ? 0 : 1;

        GD = G.GetGlassData(bay, "_E");
        emptyPanel += (GD == null || !GD.Active || GD.NbSwingDoors != 5) ? 0 : 1;

        GD = G.GetGlassData(bay, "_W");
        emptyPanel += (GD == null || !GD.Active || GD.NbSwingDoors != 5) ? 0 : 1;

        bool error = emptyPanel == 4;

        if (GetPeripheralData(bay) != null)
            error |= bay.Width < spacingPeripheral && bay.Depth < spacingPeripheral;

        return !error;
    }
    #endregion
}
