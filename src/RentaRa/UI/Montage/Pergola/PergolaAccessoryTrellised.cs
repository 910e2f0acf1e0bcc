/*
 * Edits trellises on the sides of the selected pergola bay: the user picks N, S, E or W, toggles a
 * trellis there and adjusts its position and width. Clicks on side buttons or on scene gizmos
 * reach the OnChooseSide handlers. These create or flip that side's PergolaTrellisedData in the
 * Trellised_PAF option, have FuncPAF regenerate, and then call UpdateButtonsState to re-derive the
 * usable sides, the selected side and the slider values. Each frame, Update reads the generated
 * trellis transform back into the slider texts and places indicators over the side gizmos. The
 * _oldSelectedSide field decides whether a click turns a side on or off.
 */
using Zalnorel.Global;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;



namespace RentaRa.UI.Montage.Pergola
{
    /// <summary>
    /// Sides are identified everywhere by the suffix strings "_N", "_S", "_E" and "_W". A suffix is
    /// appended to a bay's Name to find its trellis child under RootTrellised, and with "_gizmo" it
    /// finds the bay's gizmo child under RootGizmo.
    /// </summary>
    public class PergolaAccessoryTrellised : PergolaUIFunctionsBase
    {
        [Header("Sliders")]
        [SerializeField] private SliderController positionSlider;
        [SerializeField] private SliderController widthSlider;

        [Header("Sides Buttons")]
        [SerializeField] private GameObject sideButtonsHolder;
        /// <summary>
        /// One button per side. Its Active flag marks a side with no neighbouring bay, and its
        /// Selected flag decides in Update whether the delete icon is shown.
        /// </summary>
        [SerializeField] private PergolaSideButton ItemActionButtonSelectN;
        [SerializeField] private PergolaSideButton ItemActionButtonSelectS;
        [SerializeField] private PergolaSideButton ItemActionButtonSelectE;
        [SerializeField] private PergolaSideButton ItemActionButtonSelectW;

        /// <summary>
        /// The single button currently carrying the selected mark; SelectSideButton and
        /// ClearSelectedSide keep at most one button marked.
        /// </summary>
        private PergolaItemButton _selectedSideButton;

        private string _selectedSide;
        /// <summary>
        /// Side recorded after the last toggle or button refresh. The OnChooseSide handlers compare
        /// against it, so clicking the side that is already recorded turns its trellis off instead
        /// of on.
        /// </summary>
        private string _oldSelectedSide;

        /// <summary>
        /// Cached in Start and again in Open; Update uses it to project gizmo positions to screen
        /// points.
        /// </summary>
        private Camera mainCamera;


        /// <summary>
        /// Setting a known side sets its button's Selected flag and moves the visual mark to it,
        /// while any other value, such as "" or null, only removes the mark. The value is stored
        /// first, so a side whose button field is unassigned is still remembered but leaves the
        /// previous mark in place.
        /// </summary>
        public string SelectedSide
        {
            set
            {
                _selectedSide = value;
                if (_selectedSide == "_N")
                {
                    if (ItemActionButtonSelectN != null)
                    {
                        ItemActionButtonSelectN.Selected = true;
                        SelectSideButton(ItemActionButtonSelectN);
                    }
                    return;
                }
                else if (_selectedSide == "_S")
                {
                    if(ItemActionButtonSelectS != null)
                    {
                        ItemActionButtonSelectS.Selected = true;
                        SelectSideButton(ItemActionButtonSelectS);
                    }
                    return;
                }
                else if (_selectedSide == "_W")
                {
                    if (ItemActionButtonSelectW != null)
                    {
                        ItemActionButtonSelectW.Selected = true;
                        SelectSideButton(ItemActionButtonSelectW);

                    }
                    return;
                }
                else if (_selectedSide == "_E")
                {
                    if (ItemActionButtonSelectE != null)
                    {
                        ItemActionButtonSelectE.Selected = true;
                        SelectSideButton(ItemActionButtonSelectE);
                    }
                    return;
                }
                else
                {
                    // Reached for empty, null or unrecognised values. Only the mark is removed
                    // here; the Selected flag of the previously marked button is not reset.
                    ClearSelectedSide();
                }
            }

            get
            {
                return _selectedSide;
            }
        }

        /// <summary>
        /// Side button listeners are added here rather than in OnEnable, because Start runs once
        /// per component and re-enabling the panel does not add them again. Both sliders get a 0 to
        /// 1 range, start at 0 and format with two decimals.
        /// </summary>
        private void Start()
        {

            positionSlider.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.Position), new Vector2(0, 1), StaticStrings.Units.heightUnit, 0, "F2");
            widthSlider.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.Width), new Vector2(0, 1), StaticStrings.Units.heightUnit, 0, "F2");
            SetupSideButtons();

            mainCamera = Camera.main;
        }



        /// <summary>
        /// Slider subscriptions follow the component's enabled state and are removed again in
        /// OnDisable, so a disable/enable cycle never leaves two handlers attached.
        /// </summary>
        private void OnEnable()
        {
            positionSlider.OnValueChanged += OnPositionSliderValueChanged;
            widthSlider.OnValueChanged += OnWidthValueChanged;
        }

        private void OnDisable()
        {
            positionSlider.OnValueChanged -= OnPositionSliderValueChanged;
            widthSlider.OnValueChanged -= OnWidthValueChanged;
        }

        /// <summary>
        /// Runs each frame only while the panel is open, a target exists and bay gizmos are
        /// displayed. It refreshes both slider texts from the generated trellis transform of the
        /// selected side and then positions the four side indicators. A blank text is shown
        /// whenever the bay, the option, the side or the transform is missing.
        /// </summary>
        private void Update()
        {
            if (!isOpened || GameObjectToConfigure == null)
            {
                return;
            }
            if (FuncPAF == null)
            {
                return;
            }
            FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
            if (selectedBay != null)
            {
                if (FuncPAF.DisplayBayGizmos)
                {
                    Trellised_PAF trellised = FuncPAF.GetOptionByType(typeof(Trellised_PAF)) as Trellised_PAF;
                    if (selectedBay != null && trellised != null && !string.IsNullOrEmpty(SelectedSide))
                    {
                        // The generated trellis child is named after the bay plus the side suffix,
                        // e.g. a bay named Bay3 with side "_E" is looked up as Bay3_E.
                        string TrellisedChildName = selectedBay.Name + SelectedSide;
                        Transform tr = trellised.RootTrellised.Find(TrellisedChildName);
                        if (tr != null)
                        {// x & z scale has the same value, buts shows only one of them (x)
                            widthSlider.SetTextValue(tr.localScale.x.ToString("0.00") + " " + StaticStrings.Units.heightUnit);
                            
                        }
                        else
                        { 
                            widthSlider.SetTextValue(" ");
                        }
                    }
                    else
                    { 
                        widthSlider.SetTextValue(" ");
                    }
                    if (selectedBay != null && trellised != null && !string.IsNullOrEmpty(SelectedSide))
                    {
                        // The reference offset starts at one foot size and shifts by a quarter
                        // foot for each neighbouring bay: minus for a bay at PosW - 1, plus for
                        // one at PosW + 1. With feetSize 0.12, a bay only at PosW - 1 gives 0.09,
                        // one only at PosW + 1 gives 0.15, and both or neither give 0.12.
                        float PositionComp = FuncPAF.feetSize;
                        FunctionConf_PergolaAutoFeet.Bay rightBay = FuncPAF.GetBay(selectedBay.PosW - 1, selectedBay.PosD, true);
                        if (rightBay != null)
                        {
                            PositionComp -= (FuncPAF.feetSize / 4);
                        }
                        FunctionConf_PergolaAutoFeet.Bay leftBay = FuncPAF.GetBay(selectedBay.PosW + 1, selectedBay.PosD, true);
                        if (leftBay != null)
                        {
                            PositionComp += (FuncPAF.feetSize / 4);
                        }
                        string TrellisedChildName = selectedBay.Name + SelectedSide;
                        Transform tr = trellised.RootTrellised.Find(TrellisedChildName);
                        if (tr != null)
                        {
                            // N and S trellises are measured along local x, E and W along local z.
                            // The shown value subtracts the offset and half the x scale, so x 1.50
                            // with offset 0.12 and scale 1.00 displays 0.88 followed by the height
                            // unit.
                            float position =
                                (SelectedSide == "_N" || SelectedSide == "_S")
                                ? tr.localPosition.x
                                : tr.localPosition.z;
                            // x & z scale has the same value, buts shows only one of them (x)
                            positionSlider.SetTextValue((position - PositionComp - tr.localScale.x / 2).ToString("0.00") + " " + StaticStrings.Units.heightUnit);
                        }
                        else
                        {
                            positionSlider.SetTextValue(" ");
                        }
                    }
                    else
                    {
                        positionSlider.SetTextValue(" ");
                    }

                    // Indicator index 0 belongs to N, 1 to S, 2 to E and 3 to W. For a usable side
                    // whose gizmo exists, a missing or inactive trellis sets the indicator with
                    // state true and shows the add icon at the gizmo's screen point. An active
                    // trellis sets state false and shows the delete icon only when that side's
                    // button is selected. Every other case hides the icon.
                    if (ItemActionButtonSelectN.Active)
                    {
                        // Gizmo children are named after the bay plus "_gizmo_" and the side
                        // letter, the same pattern SelectSubObject splits apart when a gizmo is
                        // clicked.
                        string GizmoChildName = selectedBay.Name + "_gizmo_N";
                        Transform tr = FuncPAF.RootGizmo.Find(GizmoChildName);
                        if (tr != null)
                        {
                            // WorldToScreenPoint returns a Vector3; assigning it to a Vector2
                            // keeps only the x and y pixel coordinates and drops the depth.
                            Vector2 gizmoPoint = mainCamera.WorldToScreenPoint(tr.position);
                            Trellised_PAF.PergolaTrellisedData TrellisedData = trellised.GetTrellisedData(selectedBay, "_N");
                            if (TrellisedData != null && TrellisedData.Active)
                            {
                                if (ItemActionButtonSelectN.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, false, gizmoPoint);
                                    ItemActionButtonSelectN.ActivateDeleteIcon();
                                }
                                else
                                {
                                    ItemActionButtonSelectN.HideIcon();
                                }
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, true, gizmoPoint);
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

                    // Same steps as for N, using indicator index 1, the "_gizmo_S" child and the
                    // "_S" data.
                    if (ItemActionButtonSelectS.Active)
                    {
                        string GizmoChildName = selectedBay.Name + "_gizmo_S";
                        Transform tr = FuncPAF.RootGizmo.Find(GizmoChildName);
                        if (tr != null)
                        {
                            Vector2 gizmoPoint = mainCamera.WorldToScreenPoint(tr.position);
                            Trellised_PAF.PergolaTrellisedData TrellisedData = trellised.GetTrellisedData(selectedBay, "_S");
                            if (TrellisedData != null && TrellisedData.Active)
                            {
                                if (ItemActionButtonSelectS.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, false, gizmoPoint);
                                    ItemActionButtonSelectS.ActivateDeleteIcon();
                                }
                                else
                                {
                                    ItemActionButtonSelectS.HideIcon();
                                }
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, true, gizmoPoint);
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

                    // Same steps as for N, using indicator index 2, the "_gizmo_E" child and the
                    // "_E" data.
                    if (ItemActionButtonSelectE.Active)
                    {
                        string GizmoChildName = selectedBay.Name + "_gizmo_E";
                        Transform tr = FuncPAF.RootGizmo.Find(GizmoChildName);
                        if (tr != null)
                        {
                            Vector2 gizmoPoint = mainCamera.WorldToScreenPoint(tr.position);
                            Trellised_PAF.PergolaTrellisedData TrellisedData = trellised.GetTrellisedData(selectedBay, "_E");
                            if (TrellisedData != null && TrellisedData.Active)
                            {
                                if (ItemActionButtonSelectE.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, false, gizmoPoint);
                                    ItemActionButtonSelectE.ActivateDeleteIcon();
                                }
                                else
                                {
                                    ItemActionButtonSelectE.HideIcon();
                                }
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, true, gizmoPoint);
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

                    // Same steps as for N, using indicator index 3, the "_gizmo_W" child and the
                    // "_W" data.
                    if (ItemActionButtonSelectW.Active)
                    {
                        string GizmoChildName = selectedBay.Name + "_gizmo_W";
                        Transform tr = FuncPAF.RootGizmo.Find(GizmoChildName);
                        if (tr != null)
                        {
                            Vector2 gizmoPoint = mainCamera.WorldToScreenPoint(tr.position);
                            Trellised_PAF.PergolaTrellisedData TrellisedData = trellised.GetTrellisedData(selectedBay, "_W");
                            if (TrellisedData != null && TrellisedData.Active)
                            {
                                if (ItemActionButtonSelectW.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, false, gizmoPoint);
                                    ItemActionButtonSelectW.ActivateDeleteIcon();
                                }
                                else
                                {
                                    ItemActionButtonSelectW.HideIcon();
                                }
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, true, gizmoPoint);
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

        /// <summary>
        /// Clears any marked side before UpdateButtonsState, so the refresh can choose the first
        /// side with an active trellis. It then shows gizmos for all four sides, re-caches the
        /// camera and fills the header.
        /// </summary>
        public override void Open()
        {
            base.Open();
            ClearSelectedSide();
            UpdateButtonsState();
            UpdateBayModelGizmos();
            mainCamera = Camera.main;


            // Cuts the target's name at its first '(' and upper-cases the rest, e.g. "Pergola
            // (Clone)" becomes "PERGOLA " with its trailing space kept.
            string GetLeftText()
            {
                string name = GameObjectToConfigure.name;
                name = name.Substring(0, name.IndexOf('('));
                return name.ToUpper();
            }

            // Formats width, depth and area with two integer and two decimal digits, e.g. width
            // 3.5 and depth 4 give "03.50 x 04.00 m  -  14.00 m²  ".
            string GetRightText()
            {
                FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
                return bay.Width.ToString("00.00")+" x "+bay.Depth.ToString("00.00")+" m  -  "+ (bay.Width * bay.Depth).ToString("00.00")+" m²  ";
            }

            pergolaDesigner.SetHeaderText(stringTable.TryGetLocalizedValue(StaticStrings.HeaderPergolaTrellised), GetLeftText(), GetRightText());


        }


        /// <summary>
        /// After the base close, hides the action indicators and turns off all bay gizmos.
        /// </summary>
        public override void Close()
        {
            base.Close();
            pergolaDesigner.PergolaActionIndicators.SetVisibility(false);
            FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
        }
        /// <summary>
        /// A clicked object's name is split on '_'. For a gizmo such as "Bay3_gizmo_N", the second
        /// part is "gizmo" and the third part gives the side, which is toggled only when that
        /// side's button is active. Any other object is treated as a request to move to the bay
        /// closest to it. Indicators are removed in every case.
        /// </summary>
        public override void SelectSubObject()
        {
            string[] partsName = PC.objObjInteraction.SelectedSubObject.name.Split('_');
            // Matching "gizmo" in the second part relies on the bay name itself containing no
            // underscore.
            if (partsName.Length >= 2)
            {
                if (partsName[1].Equals("gizmo"))
                {
                    string FacingString = "_" + partsName[2];

                    if (FacingString == "_N" && ItemActionButtonSelectN.Active)
                    {
                        OnChooseSideN();
                    }
                    else if (FacingString == "_S" && ItemActionButtonSelectS.Active)
                    {
                        OnChooseSideS();
                    }
                    else if (FacingString == "_E" && ItemActionButtonSelectE.Active)
                    {
                        OnChooseSideE();
                    }
                    else if (FacingString == "_W" && ItemActionButtonSelectW.Active)
                    {
                        OnChooseSideW();
                    }
                }
                else
                {
                    // Select CLOSEST BAY
                    FunctionConf_PergolaAutoFeet.Bay CurrentBay = FuncPAF.GetSelectedBay();
                    FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetClosestBay(CurrentBay, PC.objObjInteraction.SelectedSubObject);
                    // Nothing changes when the closest bay is already the selected one. Otherwise
                    // the side is cleared before UpdateButtonsState so the new bay can choose its
                    // own first active trellis side. Gizmos are then shown only for sides without
                    // a neighbour, packed as x = N, y = S, z = E, w = W.
                    if (bay != null && FuncPAF.SelectedBayIndex != bay.Index)
                    {
                        FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
                        FuncPAF.SelectedBayIndex = bay.Index;
                        SelectedSide = "";
                        UpdateButtonsState();

                        Vector4 NSEW = Vector4.zero;
                        if (ItemActionButtonSelectN.Active) { NSEW.x = 1; };
                        if (ItemActionButtonSelectS.Active) { NSEW.y = 1; };
                        if (ItemActionButtonSelectE.Active) { NSEW.z = 1; };
                        if (ItemActionButtonSelectW.Active) { NSEW.w = 1; };
                        FuncPAF.DisplayBayGizmosNSEW = NSEW;

                        FuncPAF.ShowBayGizmos(false, true, NSEW);
                    }
                }
            }
            pergolaDesigner.PergolaActionIndicators.RemoveIndicators();
        }

        /// <summary>
        /// Hides and then re-shows the bay gizmos with all four sides enabled through Vector4.one,
        /// and makes the action indicators visible. SelectSubObject, by contrast, enables only the
        /// sides whose buttons are active.
        /// </summary>
        private void UpdateBayModelGizmos()
        {
            FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
            Vector4 NSEW = Vector4.one;
            FuncPAF.DisplayBayGizmosNSEW = NSEW;

            FuncPAF.ShowBayGizmos(false, true, FuncPAF.DisplayBayGizmosNSEW);

            pergolaDesigner.PergolaActionIndicators.SetVisibility(true);
        }

        /// <summary>
        /// Re-derives the side buttons and sliders for the selected bay. It does nothing when
        /// FuncPAF or the bay is missing, and it disables all four buttons when there is no
        /// Trellised_PAF option.
        /// </summary>
        private void UpdateButtonsState()
        {
            if (FuncPAF == null)
            {
                return;
            }
            FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
            if (bay != null)
            {
                Trellised_PAF trellised = FuncPAF.GetOptionByType(typeof(Trellised_PAF)) as Trellised_PAF;
                if (trellised != null)
                {
                    // Keeps the current side. If that is empty, the first side in N, S, E, W order
                    // whose trellis data is active is chosen, whether or not that side's button is
                    // active.
                    string NewSelectOption = SelectedSide;

                    // A side is usable only when no bay sits next to it: N checks PosD + 1, S
                    // checks PosD - 1, E checks PosW + 1 and W checks PosW - 1.
                    bool active = FuncPAF.GetBay(bay.PosW, bay.PosD + 1, true) == null;
                    ItemActionButtonSelectN.Active = active;
                    Trellised_PAF.PergolaTrellisedData CurrentTrellised = trellised.GetTrellisedData(bay, "_N");
                    if (string.IsNullOrEmpty(NewSelectOption) && CurrentTrellised != null && CurrentTrellised.Active)
                    { NewSelectOption = "_N"; }



                    active = FuncPAF.GetBay(bay.PosW, bay.PosD - 1, true) == null;
                    ItemActionButtonSelectS.Active = active;
                    CurrentTrellised = trellised.GetTrellisedData(bay, "_S");
                    if (string.IsNullOrEmpty(NewSelectOption) && CurrentTrellised != null && CurrentTrellised.Active)
                    { NewSelectOption = "_S"; }



                    active = FuncPAF.GetBay(bay.PosW + 1, bay.PosD, true) == null;
                    ItemActionButtonSelectE.Active = active;
                    CurrentTrellised = trellised.GetTrellisedData(bay, "_E");
                    if (string.IsNullOrEmpty(NewSelectOption) && CurrentTrellised != null && CurrentTrellised.Active)
                    { NewSelectOption = "_E"; }



                    active = FuncPAF.GetBay(bay.PosW - 1, bay.PosD, true) == null;
                    ItemActionButtonSelectW.Active = active;
                    CurrentTrellised = trellised.GetTrellisedData(bay, "_W");
                    if (string.IsNullOrEmpty(NewSelectOption) && CurrentTrellised != null && CurrentTrellised.Active)
                    { NewSelectOption = "_W"; }



                    // Assigning through the property marks the chosen button. Recording the same
                    // value in _oldSelectedSide means the next click on that side turns it off.
                    SelectedSide = NewSelectOption;
                    _oldSelectedSide = SelectedSide;


                    // With an active trellis on the chosen side, the sliders are enabled and
                    // loaded from its stored Position and Width. Otherwise, including when no side
                    // is chosen, they are disabled and parked at the 0.5 midpoint.
                    CurrentTrellised = trellised.GetTrellisedData(bay, SelectedSide);
                    if (CurrentTrellised != null && CurrentTrellised.Active)

                    {
                        positionSlider.SetIsActive(true);
                        positionSlider.SetSliderFromRange(CurrentTrellised.Position);
                        widthSlider.SetIsActive(true);
                        widthSlider.SetValueFromRange(CurrentTrellised.Width);
                    }
                    else
                    {
                        positionSlider.SetIsActive(false);
                        positionSlider.SetSliderFromRange(0.5f);
                        widthSlider.SetIsActive(false);
                        widthSlider.SetValueFromRange(0.5f);
                    }

                }
                else
                {
                    ItemActionButtonSelectN.Active = false;
                    ItemActionButtonSelectS.Active = false;
                    ItemActionButtonSelectW.Active = false;
                    ItemActionButtonSelectE.Active = false;
                }
            }
        }

        /// <summary>
        /// Wires each side button's click to its matching handler; called once from Start.
        /// </summary>
        private void SetupSideButtons()
        {
            ItemActionButtonSelectN.Button.onClick.AddListener(() =>
            {
                OnChooseSideN();
            });
            ItemActionButtonSelectS.Button.onClick.AddListener(() =>
            {
                OnChooseSideS();
            });
            ItemActionButtonSelectE.Button.onClick.AddListener(() =>
            {
                OnChooseSideE();
            });
            ItemActionButtonSelectW.Button.onClick.AddListener(() =>
            {
                OnChooseSideW();
            });
        }

        /// <summary>
        /// Toggles the N trellis of the selected bay. Missing data is created with width and
        /// position 0 and stored before it is flipped. The trellis becomes active unless N is the
        /// recorded side, in which case it is turned off and the side cleared. Example: with N
        /// recorded, a click on N deactivates it and sets the side to "", and the closing
        /// UpdateButtonsState then selects any other side whose data is still active, or disables
        /// the sliders.
        /// </summary>
        private void OnChooseSideN()
        {
            FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
            Trellised_PAF trellised = FuncPAF.GetOptionByType(typeof(Trellised_PAF)) as Trellised_PAF;
            if (bay != null && trellised != null)
            {
                Trellised_PAF.PergolaTrellisedData TrellisedData = trellised.GetTrellisedData(bay, "_N");
                if (TrellisedData == null)
                {
                    TrellisedData = new Trellised_PAF.PergolaTrellisedData();
                    TrellisedData.Width = 0f;
                    TrellisedData.Position = 0f;
                    trellised.SetTrellisedData(bay, "_N", TrellisedData);
                }
                TrellisedData.Active = _oldSelectedSide != "_N";
                if (TrellisedData.Active)
                {
                    // Called only when the side is being turned on, with the bay, side and data of
                    // the trellis being activated.
                    FuncPAF.HideOtherOptions(bay, "_N", TrellisedData);
                }
                SelectedSide = TrellisedData.Active ? "_N" : "";
                _oldSelectedSide = SelectedSide;
                ItemActionButtonSelectN.Selected = TrellisedData.Active;
                // Rebuilds the pergola after the data change, before the button and slider refresh
                // reads it.
                FuncPAF.GenerateCR(true);
            }
            // Runs even when no bay or option was found, so the buttons and sliders are re-derived
            // from the current data after every click.
            UpdateButtonsState();
        }
        /// <summary>
        /// Same toggle as OnChooseSideN, applied to the "_S" side and its button.
        /// </summary>
        private void OnChooseSideS()
        {
            FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
            Trellised_PAF trellised = FuncPAF.GetOptionByType(typeof(Trellised_PAF)) as Trellised_PAF;
            if (bay != null && trellised != null)
            {
                Trellised_PAF.PergolaTrellisedData TrellisedData = trellised.GetTrellisedData(bay, "_S");
                if (TrellisedData == null)
                {
                    TrellisedData = new Trellised_PAF.PergolaTrellisedData();
                    TrellisedData.Width = 0f;
                    TrellisedData.Position = 0f;
                    trellised.SetTrellisedData(bay, "_S", TrellisedData);
                }
                TrellisedData.Active = _oldSelectedSide != "_S";
                if (TrellisedData.Active)
                {
                    FuncPAF.HideOtherOptions(bay, "_S", TrellisedData);
                }
                SelectedSide = TrellisedData.Active ? "_S" : "";
                _oldSelectedSide = SelectedSide;
                ItemActionButtonSelectS.Selected = TrellisedData.Active;
                FuncPAF.GenerateCR(true);
            }
            UpdateButtonsState();
        }
        /// <summary>
        /// Same toggle as OnChooseSideN, applied to the "_E" side and its button.
        /// </summary>
        private void OnChooseSideE()
        {
            FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
            Trellised_PAF trellised = FuncPAF.GetOptionByType(typeof(Trellised_PAF)) as Trellised_PAF;
            if (bay != null && trellised != null)
            {
                Trellised_PAF.PergolaTrellisedData TrellisedData = trellised.GetTrellisedData(bay, "_E");
                if (TrellisedData == null)
                {
                    TrellisedData = new Trellised_PAF.PergolaTrellisedData();
                    TrellisedData.Width = 0f;
                    TrellisedData.Position = 0f;
                    trellised.SetTrellisedData(bay, "_E", TrellisedData);
                }
                TrellisedData.Active = _oldSelectedSide != "_E";
                if (TrellisedData.Active)
                {
                    FuncPAF.HideOtherOptions(bay, "_E", TrellisedData);
                }
                SelectedSide = TrellisedData.Active ? "_E" : "";
                _oldSelectedSide = SelectedSide;
                ItemActionButtonSelectE.Selected = TrellisedData.Active;
                FuncPAF.GenerateCR(true);
            }
            UpdateButtonsState();
        }
        /// <summary>
        /// Same toggle as OnChooseSideN, applied to the "_W" side and its button.
        /// </summary>
        private void OnChooseSideW()
        {
            FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
            Trellised_PAF trellised = FuncPAF.GetOptionByType(typeof(Trellised_PAF)) as Trellised_PAF;
            if (bay != null && trellised != null)
            {
                Trellised_PAF.PergolaTrellisedData TrellisedData = trellised.GetTrellisedData(bay, "_W");
                if (TrellisedData == null)
                {
                    TrellisedData = new Trellised_PAF.PergolaTrellisedData();
                    TrellisedData.Width = 0f;
                    TrellisedData.Position = 0f;
                    trellised.SetTrellisedData(bay, "_W", TrellisedData);
                }
                TrellisedData.Active = _oldSelectedSide != "_W";
                if (TrellisedData.Active)
                {
                    FuncPAF.HideOtherOptions(bay, "_W", TrellisedData);
                }
                SelectedSide = TrellisedData.Active ? "_W" : "";
                _oldSelectedSide = SelectedSide;
                ItemActionButtonSelectW.Selected = TrellisedData.Active;
                FuncPAF.GenerateCR(true);
            }
            UpdateButtonsState();
        }

        /// <summary>
        /// Unmarks the previous button before marking the new one, so at most one side carries the
        /// selected mark.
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
        /// Removes the mark and forgets the button; the button's Selected flag is left unchanged.
        /// </summary>
        private void ClearSelectedSide()
        {
            if (_selectedSideButton != null)
            {
                _selectedSideButton.DeSelectMark();
            }
            _selectedSideButton = null;
        }

        /// <summary>
        /// Writes the slider value into the current side's Position. When no trellis option or side
        /// data matches, nothing is stored, but GenerateCR(false) still runs.
        /// </summary>
        private void OnPositionSliderValueChanged(float value)
        {
            FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
            Trellised_PAF trellised = FuncPAF.GetOptionByType(typeof(Trellised_PAF)) as Trellised_PAF;
            Trellised_PAF.PergolaTrellisedData TrellisedData = trellised != null ? trellised.GetTrellisedData(bay, SelectedSide) : null;
            if (TrellisedData != null)
            {
                TrellisedData.Position = value;
            }
            FuncPAF.GenerateCR(false);
        }
        /// <summary>
        /// Same as the position handler, but it stores Width and calls GenerateCR with true.
        /// </summary>
        private void OnWidthValueChanged(float value)
        {
            FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
            Trellised_PAF trellised = FuncPAF.GetOptionByType(typeof(Trellised_PAF)) as Trellised_PAF;
            Trellised_PAF.PergolaTrellisedData TrellisedData = trellised != null ? trellised.GetTrellisedData(bay, SelectedSide) : null;
            if (TrellisedData != null)
            {
                TrellisedData.Width = value;
            }
            FuncPAF.GenerateCR(true);
        }
    }
}
