/*
 * Drives the pergola blind panel, where the user picks one of the four sides of the selected bay
 * (identified by the strings "_N", "_S", "_E", "_W") and toggles a blind there. For that side the
 * user also sets the mounting (tunnel or front, stored as blindMode), the covering (screen or
 * window, stored as blindType), the color and the opening. Start wires the button listeners once,
 * Open sets up the buttons, derives their state, shows the bay gizmos and caches the main camera,
 * and Update then places the per-side indicators and add/delete icons every frame. The selected
 * side is kept in _selectedSide and _oldSelectedSide, and UpdateButtonsState rederives it after
 * every change.
 */
using System.Collections.Generic;
using Zalnorel.Global;
using UnityEngine;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace RentaRa.UI.Montage.Pergola
{
    public class PergolaAccessoryBlind : PergolaUIFunctionsBase
    {
        /// <summary>
        /// Setting a side marks its button through SelectSideButton and sets its Selected flag, but
        /// only when that button is assigned. Any other value, including "" or null, or a side
        /// whose button is null, falls to the last branch, which unmarks the previously marked side
        /// button and forgets it.
        /// </summary>
        public string SelectedSide
        {
            get => _selectedSide;
            set
            {
                _selectedSide = value;
                if (_selectedSide == "_N" && ItemActionButtonSelectN != null)
                {
                    ItemActionButtonSelectN.Selected = true;
                    SelectSideButton(ItemActionButtonSelectN);
                }
                else if (_selectedSide == "_S" && ItemActionButtonSelectS != null)
                {
                    ItemActionButtonSelectS.Selected = true;
                    SelectSideButton(ItemActionButtonSelectS);
                }
                else if (_selectedSide == "_W" && ItemActionButtonSelectW != null)
                {
                    ItemActionButtonSelectW.Selected = true;
                    SelectSideButton(ItemActionButtonSelectW);
                }
                else if (_selectedSide == "_E" && ItemActionButtonSelectE != null)
                {
                    ItemActionButtonSelectE.Selected = true;
                    SelectSideButton(ItemActionButtonSelectE);
                }
                else if (_selectedSideButton != null)
                {
                    _selectedSideButton.DeSelectMark();
                    _selectedSideButton = null;
                }
            }
        }

        /// <summary>
        /// The tunnel and front buttons write blindMode on the selected side's blind data (tunnel
        /// writes false, front writes true). The screen and window buttons switch the color palette
        /// between "blind" and "cristal".
        /// </summary>
        [Header("Top Buttons")]
        [SerializeField]
        private PergolaItemButton tunnelButton;
        [SerializeField]
        private PergolaItemButton frontButton;
        [Space]
        [SerializeField]
        private PergolaItemButton screenButton;
        [SerializeField]
        private PergolaItemButton windowButton;

        [Header("Colors Scroll rect")]
        [SerializeField]
        private PergolaGridColorChart gridColorChart;

        /// <summary>
        /// The four side buttons also expose an Active flag, set by UpdateButtonsState from the
        /// side test, and Update reads it to decide whether a side's gizmo icon is shown.
        /// </summary>
        [Header("Sides Buttons")]
        [SerializeField]
        private GameObject sideButtonsHolder;
        [SerializeField]
        private PergolaSideButton ItemActionButtonSelectN;
        [SerializeField]
        private PergolaSideButton ItemActionButtonSelectS;
        [SerializeField]
        private PergolaSideButton ItemActionButtonSelectE;
        [SerializeField]
        private PergolaSideButton ItemActionButtonSelectW;

        [Header("Bottom")]
        [SerializeField]
        private SliderController openingSlider;

        /// <summary>
        /// Marked button of the tunnel/front group. SelectWindowButtonType keeps at most one of the
        /// pair marked.
        /// </summary>
        private PergolaItemButton _selectedWindowType;
        /// <summary>
        /// Marked button of the screen/window group, kept by SelectBlindButtonType.
        /// </summary>
        private PergolaItemButton _selectedBlindType;
        private PergolaSideButton _selectedSideButton;
        /// <summary>
        /// Set to "blind" or "cristal" by the screen and window buttons. OnColorButtonPressed sets
        /// blindType to true only when this equals "cristal", so it stays false while the value is
        /// still "".
        /// </summary>
        private string _selectedBlindName = "";

        private string _selectedSide;
        /// <summary>
        /// The side that was selected after the last toggle or refresh. OnChooseSide* compares
        /// against it, so a second click on the same side turns that side's blind off instead of
        /// on.
        /// </summary>
        private string _oldSelectedSide;

        /// <summary>
        /// Listeners are added here and nowhere else, so they are wired once per component. The
        /// slider works on the normalized OpeningMin..OpeningMax range and starts at OpeningMin.
        /// </summary>
        private void Start()
        {
            SetUpButtonActions();
            SetupSideButtons();

            openingSlider.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.HeaderOpening), new Vector2(OpeningMin, OpeningMax), StaticStrings.Units.centMeter, OpeningMin);
        }


        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps a single handler attached across
        /// repeated enable/disable cycles.
        /// </summary>
        private void OnEnable()
        {
            openingSlider.OnValueChanged += OnSliderValueChanged;
        }


        private void OnDisable()
        {
            openingSlider.OnValueChanged -= OnSliderValueChanged;
        }

        // gizmo positioning:
        Camera mainCamera;

        /// <summary>
        /// The slider value is a fraction of the opening. Update scales it to a height for display.
        /// </summary>
        private const float OpeningMin = 0f;
        private const float OpeningMax = 1f;

        /// <summary>
        /// Runs only while isOpened, and only when there is an object to configure, a FuncPAF, a
        /// selected bay, and DisplayBayGizmos is set. Each frame it rewrites the slider text and
        /// then handles N, S, E and W in turn.
        /// </summary>
        private void Update()
        {
            if (isOpened)
            {
                if (GameObjectToConfigure == null)
                {
                    return;
                }

                if (FuncPAF == null)
                {
                    return;
                }

                FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
                if (bay != null)
                {
                    //show gizmo
                    if (FuncPAF.DisplayBayGizmos)
                    {
                        Blind_PAF blind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;

                        // The displayed text is (value + OpeningMin) × (Height − beamSizeH) × 100
                        // / (OpeningMax − OpeningMin), rounded by the "0" format. For example, a
                        // value of 0.5 with Height 2.5 and beamSizeH 0.2 gives 0.5 × 2.3 × 100 =
                        // 115, shown with the centMeter unit.
                        openingSlider.SetTextValue(((openingSlider.SliderValue + OpeningMin) * (FuncPAF.Height - FuncPAF.beamSizeH) * 100f / (OpeningMax - OpeningMin)).ToString("0") + " " + StaticStrings.Units.centMeter);

                        // The gizmo for a side is a child of RootGizmo named bay name + "_gizmo_"
                        // + letter. If an active blind exists there, a selected side gets
                        // indicator state false and the delete icon, while an unselected side only
                        // hides its icon. If no active blind exists, the side gets indicator state
                        // true and the add icon. An inactive button or a missing gizmo hides the
                        // icon. Indicator index 0 is N.
                        if (ItemActionButtonSelectN.Active)
                        {
                            string rn = bay.Name + "_gizmo_N";
                            Transform rt = FuncPAF.RootGizmo.Find(rn);
                            if (rt != null)
                            {
                                Vector2 rScreenPos = mainCamera.WorldToScreenPoint(rt.position);
                                Blind_PAF.PergolaBlindData rData = blind_PAF.GetBlindData(bay, "_N");
                                if (rData != null && rData.Active)
                                {
                                    if (ItemActionButtonSelectN.Selected)
                                    {
                                        pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, false, rScreenPos);
                                        ItemActionButtonSelectN.ActivateDeleteIcon();
                                    }
                                    else
                                    {
                                        ItemActionButtonSelectN.HideIcon();
                                    }
                                }
                                else
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, true, rScreenPos);
                                    ItemActionButtonSelectN.ActivateAddIcon();
                                }
                            }
                            else
                            {
                                ItemActionButtonSelectN.HideIcon();
                            }
                        }
                        else
                        {
                            ItemActionButtonSelectN.HideIcon();
                        }

                        // Same handling for S, using indicator index 1.
                        if (ItemActionButtonSelectS.Active)
                        {
                            string rn = bay.Name + "_gizmo_S";
                            Transform rt = FuncPAF.RootGizmo.Find(rn);
                            if (rt != null)
                            {
                                Vector2 rScreenPos = mainCamera.WorldToScreenPoint(rt.position);
                                Blind_PAF.PergolaBlindData rData = blind_PAF.GetBlindData(bay, "_S");
                                if (rData != null && rData.Active)
                                {
                                    if (ItemActionButtonSelectS.Selected)
                                    {
                                        pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, false, rScreenPos);
                                        ItemActionButtonSelectS.ActivateDeleteIcon();
                                    }
                                    else
                                    {
                                        ItemActionButtonSelectS.HideIcon();
                                    }
                                }
                                else
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, true, rScreenPos);
                                    ItemActionButtonSelectS.ActivateAddIcon();
                                }
                            }
                            else
                            {
                                ItemActionButtonSelectS.HideIcon();
                            }
                        }
                        else
                        {
                            ItemActionButtonSelectS.HideIcon();
                        }

                        // Same handling for E, using indicator index 2.
                        if (ItemActionButtonSelectE.Active)
                        {
                            string rn = bay.Name + "_gizmo_E";
                            Transform rt = FuncPAF.RootGizmo.Find(rn);
                            if (rt != null)
                            {
                                Vector2 rScreenPos = mainCamera.WorldToScreenPoint(rt.position);
                                Blind_PAF.PergolaBlindData rData = blind_PAF.GetBlindData(bay, "_E");
                                if (rData != null && rData.Active)
                                {
                                    if (ItemActionButtonSelectE.Selected)
                                    {
                                        pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, false, rScreenPos);
                                        ItemActionButtonSelectE.ActivateDeleteIcon();
                                    }
                                    else
                                    {
                                        ItemActionButtonSelectE.HideIcon();
                                    }
                                }
                                else
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, true, rScreenPos);
                                    ItemActionButtonSelectE.ActivateAddIcon();
                                }
                            }
                            else
                            {
                                ItemActionButtonSelectE.HideIcon();
                            }
                        }
                        else
                        {
                            ItemActionButtonSelectE.HideIcon();
                        }

                        // Same handling for W, using indicator index 3.
                        if (ItemActionButtonSelectW.Active)
                        {
                            string rn = bay.Name + "_gizmo_W";
                            Transform rt = FuncPAF.RootGizmo.Find(rn);
                            if (rt != null)
                            {
                                Vector2 rScreenPos = mainCamera.WorldToScreenPoint(rt.position);
                                Blind_PAF.PergolaBlindData rData = blind_PAF.GetBlindData(bay, "_W");
                                if (rData != null && rData.Active)
                                {
                                    if (ItemActionButtonSelectW.Selected)
                                    {
                                        pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, false, rScreenPos);
                                        ItemActionButtonSelectW.ActivateDeleteIcon();
                                    }
                                    else
                                    {
                                        ItemActionButtonSelectW.HideIcon();
                                    }
                                }
                                else
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, true, rScreenPos);
                                    ItemActionButtonSelectW.ActivateAddIcon();
                                }
                            }
                            else
                            {
                                ItemActionButtonSelectW.HideIcon();
                            }
                        }
                        else
                        {
                            ItemActionButtonSelectW.HideIcon();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The header text needs a selected bay and an object name that contains '('. The camera is
        /// cached here, after the buttons and gizmos have been refreshed.
        /// </summary>
        public override void Open()
        {
            // Keeps the name up to the first '(' and uppercases it. For example, "Pergola(Clone)"
            // becomes "PERGOLA". A name without '(' makes IndexOf return −1, which Substring does
            // not accept.
            string GetLeftText()
            {
                string rt = GameObjectToConfigure.name;
                rt = rt.Substring(0, rt.IndexOf('('));
                return rt.ToUpper();
            }

            string GetRightText()
            {
                FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
                // Width 3 and depth 4 give "03.00 x 04.00 m  -  12.00 m²  ". The "00.00" format
                // pads to two integer digits and two decimals.
                string rt = bay.Width.ToString("00.00") + " x " + bay.Depth.ToString("00.00") + " m  -  " + (bay.Width * bay.Depth).ToString("00.00") + " m²  ";
                return rt;
            }

            base.Open();

            // UpdateButtonsState must run before UpdateBayModelGizmos returns control to Update,
            // because it sets the side buttons' Active flags that Update reads.
            SetupButttonsData();
            UpdateButtonsState();
            UpdateBayModelGizmos();

            mainCamera = Camera.main;

            pergolaDesigner.SetHeaderText(stringTable.TryGetLocalizedValue(StaticStrings.HeaderPergolaBlind), GetLeftText(), GetRightText());
        }

        /// <summary>
        /// Hides both the screen-space indicators and the bay gizmos, so that neither stays visible
        /// after the panel closes.
        /// </summary>
        public override void Close()
        {
            base.Close();

            pergolaDesigner.PergolaActionIndicators.SetVisibility(false);
            FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
        }

        /// <summary>
        /// Gizmos are hidden first and then shown again with all four NSEW components at 1, so on
        /// Open every side's gizmo is requested, whatever the side tests say. The vector order is
        /// x=N, y=S, z=E, w=W, matching SelectSubObject.
        /// </summary>
        private void UpdateBayModelGizmos()
        {
            FuncPAF.ShowBayGizmos(false, false, Vector4.zero);

            Vector4 rNSEW = Vector4.one;
            FuncPAF.DisplayBayGizmosNSEW = rNSEW;
            FuncPAF.ShowBayGizmos(false, true, FuncPAF.DisplayBayGizmosNSEW);

            pergolaDesigner.PergolaActionIndicators.SetVisibility(true);
        }

        /// <summary>
        /// The clicked sub-object's name is split on '_'. For example, "Bay1_gizmo_S" gives
        /// ["Bay1","gizmo","S"], so the side is "_S", and it is toggled only if the S button is
        /// Active. A name whose second part is not "gizmo" is treated as a click on the structure
        /// and may switch bays.
        /// </summary>
        public override void SelectSubObject()
        {
            string[] rSplit = PC.objObjInteraction.SelectedSubObject.name.Split('_');
            if (rSplit.Length >= 2)
            {
                // Reading rSplit[2] here assumes a gizmo name has at least three parts.
                bool rTypeIsGizmo = rSplit[1].Equals("gizmo") ? true : false;
                if (rTypeIsGizmo)
                {
                    string rSide = "_" + rSplit[2];
                    if (rSide == "_N" && ItemActionButtonSelectN.Active)
                    {
                        OnChooseSideN();
                    }
                    else if (rSide == "_S" && ItemActionButtonSelectS.Active)
                    {
                        OnChooseSideS();
                    }
                    else if (rSide == "_E" && ItemActionButtonSelectE.Active)
                    {
                        OnChooseSideE();
                    }
                    else if (rSide == "_W" && ItemActionButtonSelectW.Active)
                    {
                        OnChooseSideW();
                    }
                }
                else
                {
                    FunctionConf_PergolaAutoFeet.Bay rCurrentBay = FuncPAF.GetSelectedBay();
                    // The closest bay to the clicked object replaces the current one only when it
                    // differs. Clicking inside the already selected bay changes nothing here.
                    FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetClosestBay(rCurrentBay, PC.objObjInteraction.SelectedSubObject);
                    if (rBay != null && FuncPAF.SelectedBayIndex != rBay.Index)
                    {
                        FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
                        FuncPAF.SelectedBayIndex = rBay.Index;
                        // Clearing the side unmarks the old bay's side button. UpdateButtonsState
                        // may then pick the first active side of the new bay.
                        SelectedSide = "";
                        UpdateButtonsState();
                        // This runs after UpdateButtonsState, because the Active flags it reads
                        // belong to the new bay. Only sides that pass their test get their gizmo
                        // shown.
                        Vector4 rNSEW = Vector4.zero;
                        rNSEW.x = ItemActionButtonSelectN.Active ? 1f : 0f;
                        rNSEW.y = ItemActionButtonSelectS.Active ? 1f : 0f;
                        rNSEW.z = ItemActionButtonSelectE.Active ? 1f : 0f;
                        rNSEW.w = ItemActionButtonSelectW.Active ? 1f : 0f;
                        FuncPAF.DisplayBayGizmosNSEW = rNSEW;
                        FuncPAF.ShowBayGizmos(false, true, rNSEW);
                    }
                }
            }

            // Indicators are removed after every sub-object click, whichever branch ran.
            pergolaDesigner.PergolaActionIndicators.RemoveIndicators();
        }

        /// <summary>
        /// Does nothing without a bay, a blind option and a selected side. It stores the chart's
        /// selected color ID in both the side's blind data and the materials configuration, keyed
        /// by the lowercased FunctionName. blindType is written only here, from _selectedBlindName,
        /// and GenerateCR runs last so that it sees both updates.
        /// </summary>
        public override void OnColorButtonPressed()
        {
            FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetSelectedBay();
            Blind_PAF rBlind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
            if (rBay != null)
            {
                if (rBlind_PAF != null && !string.IsNullOrEmpty(SelectedSide))
                {
                    Function_PergolaDesigner rFuncPD = FuncPAF.GetFuncPD("Blind");
                    Blind_PAF.PergolaBlindData rData = rBlind_PAF.GetBlindData(rBay, SelectedSide);
                    if (rData != null)
                    {
                        rData.MaterialIndex = gridColorChart.GetSelectedID();
                        rData.blindType = _selectedBlindName.Equals("cristal");

                        Dictionary<string, int> rMatConf = rFuncPD.GetMaterialsConfiguration();
                        rMatConf[rFuncPD.FunctionName.ToLower()] = gridColorChart.GetSelectedID();
                        rFuncPD.ApplyMaterialsConfiguration(rMatConf);
                        FuncPAF.GenerateCR();
                    }
                }
            }
        }

        /// <summary>
        /// Each side button calls its OnChooseSide* handler. Gizmo clicks reach the same handlers
        /// through SelectSubObject.
        /// </summary>
        private void SetupSideButtons()
        {
            ItemActionButtonSelectN.Button.onClick.AddListener(() => OnChooseSideN());
            ItemActionButtonSelectS.Button.onClick.AddListener(() => OnChooseSideS());
            ItemActionButtonSelectE.Button.onClick.AddListener(() => OnChooseSideE());
            ItemActionButtonSelectW.Button.onClick.AddListener(() => OnChooseSideW());
        }

        /// <summary>
        /// Toggles the N blind. Missing data is created and registered first. Active becomes true
        /// unless N was the last selected side. For example, with _oldSelectedSide "" a click turns
        /// N on and selects it, and a second click turns it off and clears the selection.
        /// UpdateButtonsState always runs afterwards and, when the selection is empty, selects the
        /// first other active side in N, S, E, W order.
        /// </summary>
        private void OnChooseSideN()
        {
            FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetSelectedBay();
            Blind_PAF rBlind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
            if (rBay != null && rBlind_PAF != null)
            {
                Blind_PAF.PergolaBlindData rData = rBlind_PAF.GetBlindData(rBay, "_N");
                if (rData == null)
                {
                    rData = new Blind_PAF.PergolaBlindData();
                    rBlind_PAF.SetBlindData(rBay, "_N", rData);
                }
                rData.Active = _oldSelectedSide != ("_N") ? true : false;
                if (rData.Active)
                {
                    // Runs only when the side is turned on. HideOtherOptions receives the bay, the
                    // side and its data.
                    FuncPAF.HideOtherOptions(rBay, "_N", rData);
                }
                SelectedSide = rData.Active ? "_N" : "";
                // Kept equal to SelectedSide so that the next click on the same side is detected
                // as a toggle-off.
                _oldSelectedSide = SelectedSide;
                ItemActionButtonSelectN.Selected = rData.Active;
                FuncPAF.GenerateCR();
            }
            UpdateButtonsState();
        }

        /// <summary>
        /// Same toggle as OnChooseSideN, for the S side.
        /// </summary>
        private void OnChooseSideS()
        {
            FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetSelectedBay();
            Blind_PAF rBlind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
            if (rBay != null && rBlind_PAF != null)
            {
                Blind_PAF.PergolaBlindData rData = rBlind_PAF.GetBlindData(rBay, "_S");
                if (rData == null)
                {
                    rData = new Blind_PAF.PergolaBlindData();
                    rBlind_PAF.SetBlindData(rBay, "_S", rData);
                }
                rData.Active = _oldSelectedSide != ("_S") ? true : false;
                if (rData.Active)
                {
                    FuncPAF.HideOtherOptions(rBay, "_S", rData);
                }
                SelectedSide = rData.Active ? "_S" : "";
                _oldSelectedSide = SelectedSide;
                ItemActionButtonSelectS.Selected = rData.Active;
                FuncPAF.GenerateCR();
            }
            UpdateButtonsState();
        }

        /// <summary>
        /// Same toggle as OnChooseSideN, for the E side.
        /// </summary>
        private void OnChooseSideE()
        {
            FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetSelectedBay();
            Blind_PAF rBlind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
            if (rBay != null && rBlind_PAF != null)
            {
                Blind_PAF.PergolaBlindData rData = rBlind_PAF.GetBlindData(rBay, "_E");
                if (rData == null)
                {
                    rData = new Blind_PAF.PergolaBlindData();
                    rBlind_PAF.SetBlindData(rBay, "_E", rData);
                }
                rData.Active = _oldSelectedSide != ("_E") ? true : false;
                if (rData.Active)
                {
                    FuncPAF.HideOtherOptions(rBay, "_E", rData);
                }
                SelectedSide = rData.Active ? "_E" : "";
                _oldSelectedSide = SelectedSide;
                ItemActionButtonSelectE.Selected = rData.Active;
                FuncPAF.GenerateCR();
            }
            UpdateButtonsState();
        }

        /// <summary>
        /// Same toggle as OnChooseSideN, for the W side.
        /// </summary>
        private void OnChooseSideW()
        {
            FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetSelectedBay();
            Blind_PAF rBlind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
            if (rBay != null && rBlind_PAF != null)
            {
                Blind_PAF.PergolaBlindData rData = rBlind_PAF.GetBlindData(rBay, "_W");
                if (rData == null)
                {
                    rData = new Blind_PAF.PergolaBlindData();
                    rBlind_PAF.SetBlindData(rBay, "_W", rData);
                }
                rData.Active = _oldSelectedSide != ("_W") ? true : false;
                if (rData.Active)
                {
                    FuncPAF.HideOtherOptions(rBay, "_W", rData);
                }
                SelectedSide = rData.Active ? "_W" : "";
                _oldSelectedSide = SelectedSide;
                ItemActionButtonSelectW.Selected = rData.Active;
                FuncPAF.GenerateCR();
            }
            UpdateButtonsState();
        }

        /// <summary>
        /// Every listener returns early without a bay, a blind option or a selected side. The
        /// tunnel and front handlers also assume blind data exists for the selected side, which
        /// holds once OnChooseSide* or UpdateButtonsState has selected it.
        /// </summary>
        private void SetUpButtonActions()
        {
            tunnelButton.Button.onClick.AddListener(() =>
            {
                FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetSelectedBay();
                Blind_PAF rBlind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
                if (rBay != null)
                {
                    if (rBlind_PAF != null && !string.IsNullOrEmpty(SelectedSide))
                    {
                        // Only a change from front (true) to tunnel (false) acts. The blind is
                        // then rebuilt as a coroutine at the bay's offset, followed by GenerateCR
                        // and a refresh of button state.
                        if (rBlind_PAF.GetBlindData(rBay, SelectedSide).blindMode)
                        {
                            rBlind_PAF.GetBlindData(rBay, SelectedSide).blindMode = false;
                            StartCoroutine(rBlind_PAF.Build(rBay, FuncPAF.GetBayOffset(rBay)));
                            FuncPAF.GenerateCR();
                            UpdateButtonsState();
                        }
                    }
                }
            });

            frontButton.Button.onClick.AddListener(() =>
            {
                FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetSelectedBay();
                Blind_PAF rBlind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
                if (rBay != null)
                {
                    if (rBlind_PAF != null && !string.IsNullOrEmpty(SelectedSide))
                    {
                        // Only a change from tunnel (false) to front (true) acts, mirroring the
                        // tunnel handler.
                        if (!rBlind_PAF.GetBlindData(rBay, SelectedSide).blindMode)
                        {
                            rBlind_PAF.GetBlindData(rBay, SelectedSide).blindMode = true;
                            StartCoroutine(rBlind_PAF.Build(rBay, FuncPAF.GetBayOffset(rBay)));
                            FuncPAF.GenerateCR();
                            UpdateButtonsState();
                        }
                    }
                }
            });


            // Switches the color chart to the "blind" palette and keeps the current chart
            // selection if it exists there. If the stored material ID is absent from the new
            // palette, the first entry is chosen and applied. The side's blindType is not changed
            // here; OnColorButtonPressed writes it.
            screenButton.Button.onClick.AddListener(() =>
            {
                FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetSelectedBay();
                Blind_PAF rBlind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
                if (rBay != null)
                {
                    if (rBlind_PAF != null && !string.IsNullOrEmpty(SelectedSide))
                    {
                        _selectedBlindName = "blind";
                        Function_PergolaDesigner rFuncPD = FuncPAF.GetFuncPD("Blind");
                        int iD = gridColorChart.GetSelectedID();
                        List<Function_PergolaDesigner.PergolaColorData> colorData = rFuncPD.GetColorChart("blind");
                        gridColorChart.SetUp(colorData, this, iD);


                        Dictionary<string, int> rMatConf = rFuncPD.GetMaterialsConfiguration();
                        string functionName = rFuncPD.FunctionName.ToLower();
                        // The lookup uses the lowercased FunctionName as the key, the same key
                        // OnColorButtonPressed and UpdateButtonsState use.
                        if (!gridColorChart.IsIdPresent(rMatConf[functionName]))
                        {
                            gridColorChart.SetSelectedIndex(0);
                            rMatConf[rFuncPD.FunctionName.ToLower()] = gridColorChart.GetSelectedID();
                            rFuncPD.ApplyMaterialsConfiguration(rMatConf);
                            FuncPAF.GenerateCR();
                        }
                        SelectBlindButtonType(screenButton);
                    }
                }
            });

            // Same as the screen handler, but with the "cristal" palette and name. That name is
            // what later sets blindType to true in OnColorButtonPressed.
            windowButton.Button.onClick.AddListener(() =>
            {
                FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetSelectedBay();
                Blind_PAF rBlind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
                if (rBay != null)
                {
                    if (rBlind_PAF != null && !string.IsNullOrEmpty(SelectedSide))
                    {
                        _selectedBlindName = "cristal";
                        Function_PergolaDesigner rFuncPD = FuncPAF.GetFuncPD("Blind");
                        int iD = gridColorChart.GetSelectedID();
                        List<Function_PergolaDesigner.PergolaColorData> colorData = rFuncPD.GetColorChart("cristal");
                        gridColorChart.SetUp(colorData, this, iD);


                        Dictionary<string, int> rMatConf = rFuncPD.GetMaterialsConfiguration();
                        string functionName = rFuncPD.FunctionName.ToLower();
                        if (!gridColorChart.IsIdPresent(rMatConf[functionName]))
                        {
                            gridColorChart.SetSelectedIndex(0);
                            rMatConf[rFuncPD.FunctionName.ToLower()] = gridColorChart.GetSelectedID();
                            rFuncPD.ApplyMaterialsConfiguration(rMatConf);
                            FuncPAF.GenerateCR();
                        }
                        SelectBlindButtonType(windowButton);
                    }
                }
            });
        }



        /// <summary>
        /// Derives all panel state from the selected bay's blind data. Each side in the order N, S,
        /// E, W is tested with its feet and current blindMode. A side that fails has its data
        /// deactivated and its button set inactive. When no side is selected, the first
        /// still-active side in that order becomes the selection.
        /// </summary>
        private void UpdateButtonsState()
        {
            Debug.Log("Update button state");
            if (FuncPAF == null)
            {
                return;
            }
            Function_PergolaDesigner rFuncPD = FuncPAF.GetFuncPD("Blind");
            if (rFuncPD == null)
            {
                Debug.LogError("FunctionPD is null");
            }

            FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetSelectedBay();
            if (rBay != null)
            {
                Blind_PAF rBlind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
                if (rBlind_PAF != null)
                {


                    string rSelectedSide = SelectedSide;


                    FunctionConf_PergolaAutoFeet.Feet rFeet = FuncPAF.GetFeetBySide(rBay, "_N");
                    Blind_PAF.PergolaBlindData rData = rBlind_PAF.GetBlindData(rBay, "_N");
                    // A null data entry is tested as tunnel mode (false), and no data is created
                    // for it.
                    bool rTestRes = rBlind_PAF.TestBlindSide(rBay, "_N", rFeet, rData != null ? rData.blindMode : false);
                    if (!rTestRes && rData != null)
                    {
                        rData.Active = false;
                    }
                    ItemActionButtonSelectN.Active = rTestRes;
                    if (string.IsNullOrEmpty(rSelectedSide) && rData != null && rData.Active)
                    {
                        rSelectedSide = "_N";
                    }


                    rFeet = FuncPAF.GetFeetBySide(rBay, "_S");
                    rData = rBlind_PAF.GetBlindData(rBay, "_S");
                    rTestRes = rBlind_PAF.TestBlindSide(rBay, "_S", rFeet, rData != null ? rData.blindMode : false);
                    if (!rTestRes && rData != null)
                    {
                        rData.Active = false;
                    }
                    ItemActionButtonSelectS.Active = rTestRes;
                    if (string.IsNullOrEmpty(rSelectedSide) && rData != null && rData.Active)
                    {
                        rSelectedSide = "_S";
                    }


                    rFeet = FuncPAF.GetFeetBySide(rBay, "_E");
                    rData = rBlind_PAF.GetBlindData(rBay, "_E");
                    rTestRes = rBlind_PAF.TestBlindSide(rBay, "_E", rFeet, rData != null ? rData.blindMode : false);
                    if (!rTestRes && rData != null)
                    {
                        rData.Active = false;
                    }
                    ItemActionButtonSelectE.Active = rTestRes;
                    if (string.IsNullOrEmpty(rSelectedSide) && rData != null && rData.Active)
                    {
                        rSelectedSide = "_E";
                    }


                    rFeet = FuncPAF.GetFeetBySide(rBay, "_W");
                    rData = rBlind_PAF.GetBlindData(rBay, "_W");
                    rTestRes = rBlind_PAF.TestBlindSide(rBay, "_W", rFeet, rData != null ? rData.blindMode : false);
                    if (!rTestRes && rData != null)
                    {
                        rData.Active = false;
                    }
                    ItemActionButtonSelectW.Active = rTestRes;
                    if (string.IsNullOrEmpty(rSelectedSide) && rData != null && rData.Active)
                    {
                        rSelectedSide = "_W";
                    }    


                    // Assigning through the property moves the side button mark. Syncing
                    // _oldSelectedSide keeps the toggle logic of OnChooseSide* consistent with the
                    // derived selection.
                    SelectedSide = rSelectedSide;
                    _oldSelectedSide = SelectedSide;

                    rData = rBlind_PAF.GetBlindData(rBay, SelectedSide);
                    rFeet = FuncPAF.GetFeetBySide(rBay, SelectedSide);
                    if (rData != null)
                    {

                        // Each mounting button is enabled only if the side passes the test in that
                        // mode. A button is marked only when its mode matches the stored blindMode
                        // and its test passes.
                        rTestRes = rBlind_PAF.TestBlindSide(rBay, SelectedSide, rFeet, false);
                        tunnelButton.Interactable = rTestRes;
                        if (rTestRes && !rData.blindMode)
                        {
                            SelectWindowButtonType(tunnelButton);
                        }


                        rTestRes = rBlind_PAF.TestBlindSide(rBay, SelectedSide, rFeet, true);
                        frontButton.Interactable = rTestRes;
                        if (rTestRes && rData.blindMode)
                        {
                            SelectWindowButtonType(frontButton);
                        }

                        // True only when a side is selected. It enables the screen and window
                        // buttons, and the covering button that matches the stored blindType is
                        // marked.
                        rTestRes = !string.IsNullOrEmpty((SelectedSide));
                        openingSlider.SetIsActive(rTestRes);
                        // The slider is moved to the stored Opening of the selected side.
                        openingSlider.SetValueFromRange(rData.Opening);
                        screenButton.Interactable = rTestRes;
                        if (rTestRes && !rData.blindType)
                        {
                            SelectBlindButtonType(screenButton);
                        }
                        windowButton.Interactable = rTestRes;
                        if (rTestRes && rData.blindType)
                        {
                            SelectBlindButtonType(windowButton);
                        }
                        openingSlider.SetIsActive(true);
                        Dictionary<string, int> rMatConf = rFuncPD.GetMaterialsConfiguration();
                        // When the configuration lacks the key, it is fetched again with rebuild
                        // set, so that the indexer below can find the function name.
                        if (rMatConf == null || !rMatConf.ContainsKey(rFuncPD.FunctionName.ToLower()))
                        {
                            rMatConf = rFuncPD.GetMaterialsConfiguration(rebuild: true);
                        }

                        // The palette follows the stored blindType: "cristal" when it is true,
                        // "blind" when it is false. The chart opens on the configured material ID.
                        List<Function_PergolaDesigner.PergolaColorData> colorData = rFuncPD.GetColorChart(rData.blindType ? "cristal" : "blind");
                        gridColorChart.SetUp(colorData, this, rMatConf[rFuncPD.FunctionName.ToLower()]);
                        return;
                    }
                    else
                    {
                        // When the selected side has no blind data, every control is disabled and
                        // all marks are cleared.
                        tunnelButton.Interactable = false;
                        frontButton.Interactable = false;
                        screenButton.Interactable = false;
                        windowButton.Interactable = false;
                        openingSlider.SetIsActive(false);
                        gridColorChart.ClearButtons();
                        ClearSelectedButtons();
                    }

                }
                else
                {
                    // When there is no blind option, the panel is disabled the same way as when
                    // the side has no data.
                    tunnelButton.Interactable = false;
                    frontButton.Interactable = false;
                    screenButton.Interactable = false;
                    windowButton.Interactable = false;
                    openingSlider.SetIsActive(false);
                    ClearSelectedButtons();
                    gridColorChart.ClearButtons();
                }
            }
        }

        /// <summary>
        /// Loads each top button's image key and localized label. Open calls it every time the
        /// panel opens.
        /// </summary>
        private void SetupButttonsData()
        {
            tunnelButton.LoadImage("buttonBlindTunnel", stringTable.TryGetLocalizedValue(StaticStrings.ButtonPergolaBlindTunnel));
            frontButton.LoadImage("buttonBlindFront", stringTable.TryGetLocalizedValue(StaticStrings.ButtonPergolaBlindFront));
            screenButton.LoadImage("buttonBlindScreen", stringTable.TryGetLocalizedValue(StaticStrings.ButtonPergolaBlindScreen));
            windowButton.LoadImage("buttonBlindWindow", stringTable.TryGetLocalizedValue(StaticStrings.ButtonPergolaBlindCristal));
        }

        /// <summary>
        /// Writes the slider value into the selected side's Opening and updates only that blind's
        /// opening, without a rebuild. It expects a selected bay, a blind option and data for
        /// SelectedSide.
        /// </summary>
        private void OnSliderValueChanged(float value)
        {
            FunctionConf_PergolaAutoFeet.Bay rBay = FuncPAF.GetSelectedBay();
            Blind_PAF rBlind_PAF = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
            rBlind_PAF.GetBlindData(rBay, SelectedSide).Opening = value;
            rBlind_PAF.UpdateBlindOpening(rBay, SelectedSide);
        }

        /// <summary>
        /// Clears the marks and references of all three selection groups. The SelectedSide and
        /// _oldSelectedSide strings are left unchanged.
        /// </summary>
        private void ClearSelectedButtons()
        {
            if (_selectedWindowType != null)
            {
                _selectedWindowType.DeSelectMark();
            }

            _selectedWindowType = null;

            if (_selectedBlindType != null)
            {
                _selectedBlindType.DeSelectMark();
            }
            _selectedBlindType = null;

            if (_selectedSideButton != null)
            {
                _selectedSideButton.DeSelectMark();
            }

            _selectedSideButton = null;
        }


        /// <summary>
        /// Keeps at most one side button marked by unmarking the previous one first.
        /// </summary>
        private void SelectSideButton(PergolaSideButton pergolaSideButton)
        {
            if (_selectedSideButton != null)
            {
                _selectedSideButton.DeSelectMark();
            }

            _selectedSideButton = pergolaSideButton;
            _selectedSideButton.MarkSelected();
        }


        /// <summary>
        /// Keeps at most one of the tunnel/front buttons marked.
        /// </summary>
        private void SelectWindowButtonType(PergolaItemButton button)
        {
            Debug.Log($"Selecting window type : {button.gameObject.name}");
            if (_selectedWindowType != null)
            {
                _selectedWindowType.DeSelectMark();
            }

            _selectedWindowType = button;
            _selectedWindowType.MarkSelected();
        }


        /// <summary>
        /// Keeps at most one of the screen/window buttons marked.
        /// </summary>
        private void SelectBlindButtonType(PergolaItemButton button)
        {
            Debug.Log($"Selecting blind type : {button.gameObject.name}");

            if (_selectedBlindType != null)
            {
                _selectedBlindType.DeSelectMark();
            }

            _selectedBlindType = button;
            _selectedBlindType.MarkSelected();
        }
    }
}
