/*
 * Drives the window-box panel for the selected pergola bay, which has four corner buttons: NW, NE,
 * SE and SW. Open clears the corner mark, works out which corners can hold a window box from each
 * corner's foot and the stored WindowBox_PAF data, and shows the bay gizmos. While the panel is
 * open, Update places an add or delete indicator over each active corner gizmo every frame. Clicks
 * on the side buttons or on a gizmo in the scene go through the OnChooseSide methods, which toggle
 * the stored data, call FuncPAF.GenerateCR and refresh the buttons. Clicking another part of the
 * pergola moves the selection to the closest bay.
 */
using UnityEngine;

namespace RentaRa.UI.Montage.Pergola
{
    // CLASS ****************************************************************************** PergolaAccessoryWindowBox
    //
    //
    public class PergolaAccessoryWindowBox : PergolaUIFunctionsBase
    {
        [Header("Sides Buttons")]
        [SerializeField] private GameObject sideButtonsHolder;
        /// <summary>
        /// The side keys "_NW", "_NE", "_SE" and "_SW" are shared by the window-box data, the foot
        /// lookup and the gizmo names. Update gives these buttons indicator indices 0, 1, 2 and 3,
        /// in the order NW, NE, SE, SW.
        /// </summary>
        [SerializeField] private PergolaSideButton ItemActionButtonSelectNW;
        [SerializeField] private PergolaSideButton ItemActionButtonSelectNE;
        [SerializeField] private PergolaSideButton ItemActionButtonSelectSE;
        [SerializeField] private PergolaSideButton ItemActionButtonSelectSW;

        /// <summary>
        /// Button whose selection mark is shown; SelectSideButton and ClearSelectedSide keep at
        /// most one mark visible through this reference.
        /// </summary>
        private PergolaItemButton _selectedSideButton;
        /// <summary>
        /// Current side key, or empty when no corner is selected.
        /// </summary>
        private string            _selectedSide;
        /// <summary>
        /// Side committed by the last click or refresh; the OnChooseSide methods compare against it
        /// to decide whether a click turns a corner on or off.
        /// </summary>
        private string            _oldSelectedSide;

        public string SelectedSide
        {
            get { return _selectedSide; }
            // A recognised key whose button is assigned flags that button Selected and moves the
            // mark onto it; any other value, including "", only clears the mark. The Selected flag
            // of a previously chosen button is left unchanged.
            set
            {
                _selectedSide = value;
                if (_selectedSide == "_NW" && ItemActionButtonSelectNW != null)
                {
                    ItemActionButtonSelectNW.Selected = true;
                    SelectSideButton(ItemActionButtonSelectNW);
                }
                else if (_selectedSide == "_NE" && ItemActionButtonSelectNE != null)
                {
                    ItemActionButtonSelectNE.Selected = true;
                    SelectSideButton(ItemActionButtonSelectNE);
                }
                else if (_selectedSide == "_SW" && ItemActionButtonSelectSW != null)
                {
                    ItemActionButtonSelectSW.Selected = true;
                    SelectSideButton(ItemActionButtonSelectSW);
                }
                else if (_selectedSide == "_SE" && ItemActionButtonSelectSE != null)
                {
                    ItemActionButtonSelectSE.Selected = true;
                    SelectSideButton(ItemActionButtonSelectSE);
                }
                else
                    ClearSelectedSide();
            }
        }

        /// <summary>
        /// Start runs once per component, so listeners are registered a single time however often
        /// the panel opens and closes.
        /// </summary>
        private void Start()
        {
            SetupSideButtons();
        }

        /// <summary>
        /// Works only while the panel is open with an object to configure, and only draws when a
        /// bay is selected and its gizmos are displayed.
        /// </summary>
        private void Update()
        {
            if (isOpened && GameObjectToConfigure != null)
            {
                if (FuncPAF == null)
                    return;

                FunctionConf_PergolaAutoFeet.Bay pafBay = FuncPAF.GetSelectedBay();

                if (pafBay != null && FuncPAF.DisplayBayGizmos)
                {
                    // The four corner blocks below are identical apart from the side key and the
                    // indicator index.
                    WindowBox_PAF windowbox_PAF = FuncPAF.GetOptionByType(typeof(WindowBox_PAF)) as WindowBox_PAF;

                    if (ItemActionButtonSelectNW.Active)
                    {
                        // Gizmo children are named "<bay name>_gizmo_<side>", the same pattern
                        // SelectSubObject splits when a gizmo is clicked.
                        string firstLevelModel = pafBay.Name + "_gizmo_" + "NW";
                        Transform t = FuncPAF.RootGizmo.Find(firstLevelModel);
                        if (t != null)
                        {
                            Vector3 anchor = t.localPosition;
                            // Multiplying the local position by the parent's local-to-world matrix
                            // gives the gizmo's world position, which the main camera then
                            // projects to screen pixels for the indicator.
                            anchor              = t.parent.localToWorldMatrix.MultiplyPoint(anchor);
                            Vector2 screenPoint = Camera.main.WorldToScreenPoint(anchor);

                            WindowBox_PAF.PergolaWindowboxData frameData = windowbox_PAF.GetWindowBoxData(pafBay, "_NW");
                            // If an active window box already exists, a selected corner gets
                            // indicator state false and the delete icon, while an unselected one
                            // shows no icon. Missing or inactive data falls to the else branch,
                            // which offers the add icon with state true.
                            if (frameData != null && frameData.Active)
                            {
                                if (ItemActionButtonSelectNW.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, false, screenPoint);
                                    ItemActionButtonSelectNW.ActivateDeleteIcon();
                                }
                                else
                                    ItemActionButtonSelectNW.HideIcon();
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, true, screenPoint);
                                ItemActionButtonSelectNW.ActivateAddIcon();
                            }
                        }
                        else
                            ItemActionButtonSelectNW.HideIcon();
                    }
                    else
                        ItemActionButtonSelectNW.HideIcon();

                    // Same as NW, with side "_NE" and indicator index 1.
                    if (ItemActionButtonSelectNE.Active)
                    {
                        string firstLevelModel = pafBay.Name + "_gizmo_" + "NE";
                        Transform t = FuncPAF.RootGizmo.Find(firstLevelModel);
                        if (t != null)
                        {
                            Vector3 anchor = t.localPosition;
                            anchor              = t.parent.localToWorldMatrix.MultiplyPoint(anchor);
                            Vector2 screenPoint = Camera.main.WorldToScreenPoint(anchor);

                            WindowBox_PAF.PergolaWindowboxData frameData = windowbox_PAF.GetWindowBoxData(pafBay, "_NE");
                            if (frameData != null && frameData.Active)
                            {
                                if (ItemActionButtonSelectNE.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, false, screenPoint);
                                    ItemActionButtonSelectNE.ActivateDeleteIcon();
                                }
                                else
                                    ItemActionButtonSelectNE.HideIcon();
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, true, screenPoint);
                                ItemActionButtonSelectNE.ActivateAddIcon();
                            }
                        }
                        else
                            ItemActionButtonSelectNE.HideIcon();
                    }
                    else
                        ItemActionButtonSelectNE.HideIcon();

                    // SE uses indicator index 2.
                    if (ItemActionButtonSelectSE.Active)
                    {
                        string firstLevelModel = pafBay.Name + "_gizmo_" + "SE";
                        Transform t = FuncPAF.RootGizmo.Find(firstLevelModel);
                        if (t != null)
                        {
                            Vector3 anchor = t.localPosition;
                            anchor              = t.parent.localToWorldMatrix.MultiplyPoint(anchor);
                            Vector2 screenPoint = Camera.main.WorldToScreenPoint(anchor);

                            WindowBox_PAF.PergolaWindowboxData frameData = windowbox_PAF.GetWindowBoxData(pafBay, "_SE");
                            if (frameData != null && frameData.Active)
                            {
                                if (ItemActionButtonSelectSE.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, false, screenPoint);
                                    ItemActionButtonSelectSE.ActivateDeleteIcon();
                                }
                                else
                                    ItemActionButtonSelectSE.HideIcon();
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, true, screenPoint);
                                ItemActionButtonSelectSE.ActivateAddIcon();
                            }
                        }
                        else
                            ItemActionButtonSelectSE.HideIcon();
                    }
                    else
                        ItemActionButtonSelectSE.HideIcon();

                    // SW uses indicator index 3.
                    if (ItemActionButtonSelectSW.Active)
                    {
                        string firstLevelModel = pafBay.Name + "_gizmo_" + "SW";
                        Transform t = FuncPAF.RootGizmo.Find(firstLevelModel);
                        if (t != null)
                        {
                            Vector3 anchor = t.localPosition;
                            anchor              = t.parent.localToWorldMatrix.MultiplyPoint(anchor);
                            Vector2 screenPoint = Camera.main.WorldToScreenPoint(anchor);

                            WindowBox_PAF.PergolaWindowboxData frameData = windowbox_PAF.GetWindowBoxData(pafBay, "_SW");
                            if (frameData != null && frameData.Active)
                            {
                                if (ItemActionButtonSelectSW.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, false, screenPoint);
                                    ItemActionButtonSelectSW.ActivateDeleteIcon();
                                }
                                else
                                    ItemActionButtonSelectSW.HideIcon();
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, true, screenPoint);
                                ItemActionButtonSelectSW.ActivateAddIcon();
                            }
                        }
                        else
                            ItemActionButtonSelectSW.HideIcon();
                    }
                    else
                        ItemActionButtonSelectSW.HideIcon();
                }
            }
        }

        public override void Open()
        {
            base.Open();

            // Only the mark is removed here; _selectedSide keeps its value, so UpdateButtonsState
            // below keeps a previous non-empty selection instead of picking the first active
            // corner.
            ClearSelectedSide();
            UpdateButtonsState();
            // Shows the gizmos for all four corners and turns on the action indicators that Update
            // then positions.
            UpdateBayModelGizmos();

            string GetLeftText()
            {
                // Keeps the text before the first '(' and uppercases it; for example, "WindowBox
                // (Clone)" gives "WINDOWBOX " with its trailing space.
                string originalName        = GameObjectToConfigure.name;
                string desiredNameAccessor = originalName.Substring(0, originalName.IndexOf('('));
                return desiredNameAccessor.ToUpper();
            }

            string GetRightText()
            {
                FunctionConf_PergolaAutoFeet.Bay bayData = FuncPAF.GetSelectedBay();
                // Both dimensions and the area use the 00.00 format, so a 3.5 by 4 bay reads
                // "03.50 x 04.00 m  -  14.00 m²  ".
                return $"{bayData.Width:00.00} x {bayData.Depth:00.00} m" +
                        $"  -  {(bayData.Width * bayData.Depth):00.00} m²  ";
            }

            pergolaDesigner.SetHeaderText(stringTable.TryGetLocalizedValue(StaticStrings.HeaderPergolaWindowBox), GetLeftText(), GetRightText());
        }

        public override void Close()
        {
            // Undoes what Open turned on: the action indicators and the bay gizmos.
            base.Close();

            pergolaDesigner.PergolaActionIndicators.SetVisibility(false);
            FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
        }

        /// <summary>
        /// Handles a click on a pergola sub-object while this panel is open. A corner gizmo toggles
        /// that corner, anything else may switch to another bay, and the indicators are removed in
        /// every case.
        /// </summary>
        public override void SelectSubObject()
        {
            // Splits the clicked object's name on '_'; for a bay named B1, the gizmo B1_gizmo_NE
            // yields "B1", "gizmo", "NE" and so the key "_NE".
            string[] currentCoverSelected = Zalnorel.Global.PC.objObjInteraction.SelectedSubObject.name.Split('_');

            if (currentCoverSelected.Length >= 2)
            {
                if (currentCoverSelected[1].Equals("gizmo"))
                {
                    string id = "_" + currentCoverSelected[2];

                    // A click on the gizmo of a disabled corner is ignored.
                    if (id == "_NW" && ItemActionButtonSelectNW.Active)
                        OnChooseSideNW();
                    else if (id == "_NE" && ItemActionButtonSelectNE.Active)
                        OnChooseSideNE();
                    else if (id == "_SE" && ItemActionButtonSelectSE.Active)
                        OnChooseSideSE();
                    else if (id == "_SW" && ItemActionButtonSelectSW.Active)
                        OnChooseSideSW();
                }
                else
                {
                    FunctionConf_PergolaAutoFeet.Bay bayData    = FuncPAF.GetSelectedBay();
                    // For a non-gizmo click, this finds the bay closest to the clicked object,
                    // starting from the selected bay; nothing changes when that bay is already
                    // selected.
                    FunctionConf_PergolaAutoFeet.Bay bayOfPanel = FuncPAF.GetClosestBay(bayData, Zalnorel.Global.PC.objObjInteraction.SelectedSubObject);
                    if (bayOfPanel != null && FuncPAF.SelectedBayIndex != bayOfPanel.Index)
                    {
                        FuncPAF.ShowBayGizmos(true, false, Vector4.zero);
                        FuncPAF.SelectedBayIndex = bayOfPanel.Index;
                        // Clearing the side before UpdateButtonsState lets the refresh select the
                        // first corner of the new bay that has active data, checked in the order
                        // NW, NE, SE, SW.
                        SelectedSide             = "";
                        UpdateButtonsState();

                        // Builds the gizmo mask from the refreshed buttons: x for NW, y for NE, z
                        // for SE, w for SW, with 1 meaning shown. A bay whose NE and SW corners
                        // are disabled gives (1, 0, 1, 0).
                        Vector4 displayNSEW = Vector4.zero;
                        if (ItemActionButtonSelectNW.Active)
                            displayNSEW.x = 1;
                        if (ItemActionButtonSelectNE.Active)
                            displayNSEW.y = 1;
                        if (ItemActionButtonSelectSE.Active)
                            displayNSEW.z = 1;
                        if (ItemActionButtonSelectSW.Active)
                            displayNSEW.w = 1;

                        FuncPAF.DisplayBayGizmosNSEW = displayNSEW;
                        FuncPAF.ShowBayGizmos(true, true, displayNSEW);
                    }
                }
            }

            // Runs for every click, whether or not it selected anything.
            pergolaDesigner.PergolaActionIndicators.RemoveIndicators();
        }

        /// <summary>
        /// Hides the gizmos first, then shows all four corners with the mask Vector4.one, which is
        /// also stored in DisplayBayGizmosNSEW, and makes the action indicators visible.
        /// </summary>
        private void UpdateBayModelGizmos()
        {
            FuncPAF.ShowBayGizmos(false, false, Vector2.zero);

            Vector4 displayNSEW = Vector4.one;
            FuncPAF.DisplayBayGizmosNSEW = displayNSEW;
            FuncPAF.ShowBayGizmos(true, true, FuncPAF.DisplayBayGizmosNSEW);

            pergolaDesigner.PergolaActionIndicators.SetVisibility(true);
        }

        /// <summary>
        /// Recomputes which corner buttons are usable for the selected bay and which corner is
        /// selected. A corner is enabled when TestWindowBoxData accepts it, unless its foot is
        /// hidden or raised above zero; in that case the button is disabled and any stored window
        /// box there is switched off. If nothing is selected, the first corner in NW, NE, SE, SW
        /// order that still has active data becomes the selection.
        /// </summary>
        private void UpdateButtonsState()
        {
            // Returns with the buttons untouched when there is no FuncPAF, and likewise below when
            // no bay is selected.
            if (FuncPAF == null)
                return;

            FunctionConf_PergolaAutoFeet.Bay pafBay = FuncPAF.GetSelectedBay();
            if (pafBay != null)
            {
                WindowBox_PAF windowbox_PAF = FuncPAF.GetOptionByType(typeof(WindowBox_PAF)) as WindowBox_PAF;
                if (windowbox_PAF != null)
                {
                    // Working copy of the selection; each corner below may fill it only while it
                    // is still empty.
                    string selectedSide = SelectedSide;

                    bool activeButton = windowbox_PAF.TestWindowBoxData(pafBay, "_NW");
                    FunctionConf_PergolaAutoFeet.Feet side = FuncPAF.GetFeetBySide(pafBay, "_NW");

                    WindowBox_PAF.PergolaWindowboxData windowboxData = windowbox_PAF.GetWindowBoxData(pafBay, "_NW");
                    // A hidden or elevated foot overrides TestWindowBoxData, and switching off the
                    // stored data also makes the selection check below skip this corner.
                    if (side.Hidden || side.Elevation > 0)
                    {
                        activeButton = false;
                        if (windowboxData != null)
                            windowboxData.Active = false;
                    }

                    ItemActionButtonSelectNW.Active = activeButton;
                    // Example: with no selection, NW data inactive and NE data active, NE becomes
                    // the selection, and SE and SW cannot replace it even if active.
                    if (string.IsNullOrEmpty(selectedSide) && windowboxData != null && windowboxData.Active)
                        selectedSide = "_NW";

                    activeButton = windowbox_PAF.TestWindowBoxData(pafBay, "_NE");
                    side         = FuncPAF.GetFeetBySide(pafBay, "_NE");

                    windowboxData = windowbox_PAF.GetWindowBoxData(pafBay, "_NE");
                    if (side.Hidden || side.Elevation > 0)
                    {
                        activeButton = false;
                        if (windowboxData != null)
                            windowboxData.Active = false;
                    }

                    ItemActionButtonSelectNE.Active = activeButton;
                    if (string.IsNullOrEmpty(selectedSide) && windowboxData != null && windowboxData.Active)
                        selectedSide = "_NE";

                    activeButton = windowbox_PAF.TestWindowBoxData(pafBay, "_SE");
                    side         = FuncPAF.GetFeetBySide(pafBay, "_SE");

                    windowboxData = windowbox_PAF.GetWindowBoxData(pafBay, "_SE");
                    if (side.Hidden || side.Elevation > 0)
                    {
                        activeButton = false;
                        if (windowboxData != null)
                            windowboxData.Active = false;
                    }

                    ItemActionButtonSelectSE.Active = activeButton;
                    if (string.IsNullOrEmpty(selectedSide) && windowboxData != null && windowboxData.Active)
                        selectedSide = "_SE";

                    activeButton = windowbox_PAF.TestWindowBoxData(pafBay, "_SW");
                    side         = FuncPAF.GetFeetBySide(pafBay, "_SW");

                    windowboxData = windowbox_PAF.GetWindowBoxData(pafBay, "_SW");
                    if (side.Hidden || side.Elevation > 0)
                    {
                        activeButton = false;
                        if (windowboxData != null)
                            windowboxData.Active = false;
                    }

                    ItemActionButtonSelectSW.Active = activeButton;
                    if (string.IsNullOrEmpty(selectedSide) && windowboxData != null && windowboxData.Active)
                        selectedSide = "_SW";

                    // Assigning through the property moves the mark, and syncing _oldSelectedSide
                    // means the next click on this corner turns it off.
                    SelectedSide  = selectedSide;
                    _oldSelectedSide = SelectedSide;
                }
                else
                {
                    // Without a WindowBox_PAF option, no corner can be edited.
                    ItemActionButtonSelectNW.Active = false;
                    ItemActionButtonSelectNE.Active = false;
                    ItemActionButtonSelectSE.Active = false;
                    ItemActionButtonSelectSW.Active = false;
                }
            }
        }

        private void SetupSideButtons()
        {
            // Each lambda sends a button click to the same handler that a gizmo click reaches
            // through SelectSubObject.
            ItemActionButtonSelectNW.Button.onClick.AddListener(() => { OnChooseSideNW(); });
            ItemActionButtonSelectNE.Button.onClick.AddListener(() => { OnChooseSideNE(); });
            ItemActionButtonSelectSE.Button.onClick.AddListener(() => { OnChooseSideSE(); });
            ItemActionButtonSelectSW.Button.onClick.AddListener(() => { OnChooseSideSW(); });
        }

        /// <summary>
        /// Toggles the NW window box for the selected bay, creating and storing empty data on first
        /// use. Clicking the corner recorded in _oldSelectedSide turns it off and clears the
        /// selection; any other corner is turned on and selected. Example: with _oldSelectedSide
        /// "_NE", clicking NW makes NW active and selects "_NW", while the NE data keeps its Active
        /// flag; clicking NW again makes it inactive and sets the selection to "".
        /// </summary>
        private void OnChooseSideNW()
        {
            FunctionConf_PergolaAutoFeet.Bay      pafBay        = FuncPAF.GetSelectedBay();
            WindowBox_PAF                         windowbox_PAF = FuncPAF.GetOptionByType(typeof(WindowBox_PAF)) as WindowBox_PAF;
            if (pafBay != null && windowbox_PAF != null)
            {
                WindowBox_PAF.PergolaWindowboxData windowboxData = windowbox_PAF.GetWindowBoxData(pafBay, "_NW");
                if (windowboxData == null)
                {
                    windowboxData = new WindowBox_PAF.PergolaWindowboxData();
                    windowbox_PAF.SetWindowBoxData(pafBay, "_NW", windowboxData);
                }

                windowboxData.Active = _oldSelectedSide != "_NW";
                SelectedSide         = windowboxData.Active ? "_NW" : "";
                _oldSelectedSide     = SelectedSide;

                ItemActionButtonSelectNW.Selected = windowboxData.Active;
                // FuncPAF.GenerateCR(true) is called only when a bay and the option exist, whereas
                // UpdateButtonsState below always runs.
                FuncPAF.GenerateCR(true);
            }

            // If the click cleared the selection, this refresh selects the first corner that still
            // has active data.
            UpdateButtonsState();
        }

        /// <summary>
        /// Same toggle as OnChooseSideNW, for the NE corner.
        /// </summary>
        private void OnChooseSideNE()
        {
            FunctionConf_PergolaAutoFeet.Bay      pafBay        = FuncPAF.GetSelectedBay();
            WindowBox_PAF                         windowbox_PAF = FuncPAF.GetOptionByType(typeof(WindowBox_PAF)) as WindowBox_PAF;
            if (pafBay != null && windowbox_PAF != null)
            {
                WindowBox_PAF.PergolaWindowboxData windowboxData = windowbox_PAF.GetWindowBoxData(pafBay, "_NE");
                if (windowboxData == null)
                {
                    windowboxData = new WindowBox_PAF.PergolaWindowboxData();
                    windowbox_PAF.SetWindowBoxData(pafBay, "_NE", windowboxData);
                }

                windowboxData.Active = _oldSelectedSide != "_NE";
                SelectedSide         = windowboxData.Active ? "_NE" : "";
                _oldSelectedSide     = SelectedSide;

                ItemActionButtonSelectNE.Selected = windowboxData.Active;
                FuncPAF.GenerateCR(true);
            }

            UpdateButtonsState();
        }

        /// <summary>
        /// Same toggle as OnChooseSideNW, for the SE corner.
        /// </summary>
        private void OnChooseSideSE()
        {
            FunctionConf_PergolaAutoFeet.Bay      pafBay        = FuncPAF.GetSelectedBay();
            WindowBox_PAF                         windowbox_PAF = FuncPAF.GetOptionByType(typeof(WindowBox_PAF)) as WindowBox_PAF;
            if (pafBay != null && windowbox_PAF != null)
            {
                WindowBox_PAF.PergolaWindowboxData windowboxData = windowbox_PAF.GetWindowBoxData(pafBay, "_SE");
                if (windowboxData == null)
                {
                    windowboxData = new WindowBox_PAF.PergolaWindowboxData();
                    windowbox_PAF.SetWindowBoxData(pafBay, "_SE", windowboxData);
                }

                windowboxData.Active = _oldSelectedSide != "_SE";
                SelectedSide         = windowboxData.Active ? "_SE" : "";
                _oldSelectedSide     = SelectedSide;

                ItemActionButtonSelectSE.Selected = windowboxData.Active;
                FuncPAF.GenerateCR(true);
            }

            UpdateButtonsState();
        }

        /// <summary>
        /// Same toggle as OnChooseSideNW, for the SW corner.
        /// </summary>
        private void OnChooseSideSW()
        {
            FunctionConf_PergolaAutoFeet.Bay      pafBay        = FuncPAF.GetSelectedBay();
            WindowBox_PAF                         windowbox_PAF = FuncPAF.GetOptionByType(typeof(WindowBox_PAF)) as WindowBox_PAF;
            if (pafBay != null && windowbox_PAF != null)
            {
                WindowBox_PAF.PergolaWindowboxData windowboxData = windowbox_PAF.GetWindowBoxData(pafBay, "_SW");
                if (windowboxData == null)
                {
                    windowboxData = new WindowBox_PAF.PergolaWindowboxData();
                    windowbox_PAF.SetWindowBoxData(pafBay, "_SW", windowboxData);
                }

                windowboxData.Active = _oldSelectedSide != "_SW";
                SelectedSide         = windowboxData.Active ? "_SW" : "";
                _oldSelectedSide     = SelectedSide;

                ItemActionButtonSelectSW.Selected = windowboxData.Active;
                FuncPAF.GenerateCR(true);
            }

            UpdateButtonsState();
        }

        /// <summary>
        /// Keeps a single mark by hiding the previous button's mark before showing the new one;
        /// only the mark changes, not the buttons' Selected flags.
        /// </summary>
        private void SelectSideButton(PergolaSideButton pergolaSideButton)
        {
            if (_selectedSideButton != null)
                _selectedSideButton.DeSelectMark();

            _selectedSideButton = pergolaSideButton;
            _selectedSideButton.MarkSelected();
        }

        /// <summary>
        /// Hides the mark and forgets the button, while the side key in _selectedSide stays as it
        /// is.
        /// </summary>
        private void ClearSelectedSide()
        {
            if (_selectedSideButton != null)
            {
                _selectedSideButton.DeSelectMark();
            }

            _selectedSideButton = null;
        }
    }
}
