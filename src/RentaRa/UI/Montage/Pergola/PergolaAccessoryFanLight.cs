/*
 * Shows and edits the fanlights of the selected bay of the configured pergola. There is one side
 * button for each of north, south, east and west, and each side is coded as "_N", "_S", "_E" or
 * "_W". A side can be toggled by clicking its button or by clicking its gizmo in the scene, and
 * Update keeps on-screen add/delete indicators over those gizmos every frame. Each toggle writes
 * the bay's fanlight data through the fanlight option and calls GenerateCR. UpdateButtonsState
 * then re-derives which buttons are available and which side is selected, keeping SelectedSide and
 * _oldSelectedSide in step. Clicking a part of another bay switches the selected bay and shows
 * gizmos only for the sides whose buttons are active.
 */
using Zalnorel;
using UnityEngine;
using UnityEngine.Events;
using static FunctionConf_PergolaAutoFeet;

namespace RentaRa.UI.Montage.Pergola
{
    public class PergolaAccessoryFanLight : PergolaUIFunctionsBase
    {
        [Header("Sides Buttons")] [SerializeField]
        private GameObject sideButtonsHolder;

        /// <summary>
        /// There is one button per side. North, south, east and west map to indicator indices 0, 1,
        /// 2 and 3 in Update, and to the x, y, z and w components of the gizmo display mask in
        /// SelectSubObject.
        /// </summary>
        [SerializeField] private PergolaSideButton ItemActionButtonSelectN;
        [SerializeField] private PergolaSideButton ItemActionButtonSelectS;
        [SerializeField] private PergolaSideButton ItemActionButtonSelectE;
        [SerializeField] private PergolaSideButton ItemActionButtonSelectW;
        
        /// <summary>
        /// Holds the side code of the marked side ("_N", "_S", "_E" or "_W"), or empty when no side
        /// is marked. The same suffix is passed to the fanlight data calls.
        /// </summary>
        private string _selectedSide;
        /// <summary>
        /// Holds the last side committed by UpdateButtonsState or by a side click. The OnChooseSide
        /// methods compare against it to decide whether a click turns a side on or off.
        /// </summary>
        private string  _oldSelectedSide;
        /// <summary>
        /// Cached in Start from Camera.main, the first enabled camera tagged MainCamera, so Update
        /// does not look it up every frame.
        /// </summary>
        private Camera mainCamera;
        /// <summary>
        /// Points to the button that currently shows the selection mark, so the next
        /// SelectSideButton or ClearSelectedSide can unmark it. It is null when no side is marked.
        /// </summary>
        private PergolaItemButton _selectedSideButton;
        public string SelectedSide
        {
            get => _selectedSide;
            // Setting a recognised code whose button is assigned sets that button's Selected flag
            // and moves the mark to it. An empty or unknown code, or a missing button, only clears
            // the mark. The Selected flags of the other buttons are not touched here.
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
                else if(_selectedSide == "_E" && ItemActionButtonSelectE != null)
                {
                    ItemActionButtonSelectE.Selected = true;
                    SelectSideButton(ItemActionButtonSelectE);
                }
                else
                {
                    ClearSelectedSide();
                }
            }
        }
        
        /// <summary>
        /// Click listeners are attached once here, independent of Open, and the camera is cached
        /// for projecting gizmo positions to the screen.
        /// </summary>
        private void Start()
        {
            SetupSideButtons();
            
            mainCamera = Camera.main;
        }

        /// <summary>
        /// Runs every frame, but acts only while the panel is open, a pergola is being configured,
        /// a bay is selected and its gizmos are displayed. For each side it repositions and
        /// switches that side's indicator and sets the button icon.
        /// </summary>
        private void Update()
        {
            if (isOpened && GameObjectToConfigure != null) 
            {
                if (FuncPAF == null)
                {
                    return;
                }

                Bay selectedBay = FuncPAF.GetSelectedBay();

                if (selectedBay != null && FuncPAF.DisplayBayGizmos)
                {
                    // The fanlight option is fetched once per frame and shared by the four side
                    // blocks below.
                    Fanlight_PAF fanlightOption = FuncPAF.GetOptionByType(typeof(Fanlight_PAF)) as Fanlight_PAF;
                                    
                    // test gizmos N S E W
                    if (ItemActionButtonSelectN.Active)
                    {
                        // Gizmos are found by name under RootGizmo. For example, a bay named b1
                        // gives b1_gizmo_N, the same pattern SelectSubObject splits apart.
                        string bayGizmoName = $"{selectedBay.Name}_gizmo_N";
                        
                        Transform bayGizmoTransform = FuncPAF.RootGizmo.Find(bayGizmoName);
                     
                        if(bayGizmoTransform != null)
                        {
                            // The gizmo's world position is projected to screen pixels so the
                            // indicator sits over it. Converting to Vector2 drops the depth
                            // component.
                            Vector2 screenPosition = mainCamera.WorldToScreenPoint(bayGizmoTransform.position);
                            
                            Fanlight_PAF.PergolaFanlightData pergolaFanlightData = fanlightOption.GetFanlightData(selectedBay, "_N");
                                    
                            // A side with active fanlight data gets the delete state (false) and
                            // the delete icon only while its button is selected. An active but
                            // unselected side just hides its icon and leaves its indicator as it
                            // was.
                            if (pergolaFanlightData != null && pergolaFanlightData.Active)
                            {
                                if (ItemActionButtonSelectN.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, false, screenPosition);
                                    ItemActionButtonSelectN.ActivateDeleteIcon();
                                }
                                else
                                {
                                    ItemActionButtonSelectN.HideIcon();
                                }
                            }
                            else
                            {
                                // When this side has no fanlight data, or inactive data, indicator
                                // 0 is set with state true and the button shows the add icon.
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, true, screenPosition);
                                ItemActionButtonSelectN.ActivateAddIcon();
                            }
                        }
                        else
                        {
                            // With no gizmo found for this side, the icon is hidden and the
                            // indicator is left unchanged.
                            ItemActionButtonSelectN.HideIcon();
                        }
                    }
                    else
                    {
                        ItemActionButtonSelectN.HideIcon();
                    }

                    // The south block follows the north pattern with indicator index 1.
                    if (ItemActionButtonSelectS.Active)
                    {
                        string bayGizmoName = $"{selectedBay.Name}_gizmo_S";
                        
                        Transform bayGizmoTransform = FuncPAF.RootGizmo.Find(bayGizmoName);

                        if (bayGizmoTransform != null)
                        {
                            Vector2 screenPosition = mainCamera.WorldToScreenPoint(bayGizmoTransform.position);
                            
                            Fanlight_PAF.PergolaFanlightData pergolaFanlightData = fanlightOption.GetFanlightData(selectedBay, "_S");

                            if (pergolaFanlightData != null && pergolaFanlightData.Active)
                            {
                                if (ItemActionButtonSelectS.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, false, screenPosition);
                                    ItemActionButtonSelectS.ActivateDeleteIcon();
                                }
                                else
                                {
                                    ItemActionButtonSelectS.HideIcon();
                                }
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, true, screenPosition);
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

                    // The east block follows the same pattern with indicator index 2.
                    if (ItemActionButtonSelectE.Active)
                    {
                        string bayGizmoName = $"{selectedBay.Name}_gizmo_E";
                        
                        Transform bayGizmoTransform = FuncPAF.RootGizmo.Find(bayGizmoName);

                        if (bayGizmoTransform != null)
                        {
                            Vector2 screenPosition = mainCamera.WorldToScreenPoint(bayGizmoTransform.position);

                            Fanlight_PAF.PergolaFanlightData pergolaFanlightData = fanlightOption.GetFanlightData(selectedBay, "_E");
                                        
                            if (pergolaFanlightData != null && pergolaFanlightData.Active)
                            {
                                if (ItemActionButtonSelectE.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, false, screenPosition);
                                    ItemActionButtonSelectE.ActivateDeleteIcon();
                                }
                                else
                                {
                                    ItemActionButtonSelectE.HideIcon();
                                }
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, true, screenPosition);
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

                    // The west block follows the same pattern with indicator index 3.
                    if (ItemActionButtonSelectW.Active)
                    {
                        string bayGizmoName = $"{selectedBay.Name}_gizmo_W";
                        
                        Transform bayGizmoTransform = FuncPAF.RootGizmo.Find(bayGizmoName);
                            
                        if (bayGizmoTransform != null)
                        {
                            Vector2 screenPosition = mainCamera.WorldToScreenPoint(bayGizmoTransform.position);

                            Fanlight_PAF.PergolaFanlightData pergolaFanlightData = fanlightOption.GetFanlightData(selectedBay, "_W");
                                        
                            if (pergolaFanlightData != null && pergolaFanlightData.Active)
                            {
                                if (ItemActionButtonSelectW.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, false, screenPosition);
                                    ItemActionButtonSelectW.ActivateDeleteIcon();
                                }
                                else
                                {
                                    ItemActionButtonSelectW.HideIcon();
                                }
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, true, screenPosition);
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
        /// base.Open runs first. The old side mark is then cleared, so UpdateButtonsState starts
        /// from an empty selection and picks a default side for this bay. After that the header is
        /// filled, and the gizmos are shown last, once the buttons match the bay.
        /// </summary>
        public override void Open()
        {
            // Takes the configured object's name up to its first '(' and upper-cases it. For
            // example, "Pergola(1)" gives "PERGOLA".
            string GetLeftText()
            {
                string objectName = GameObjectToConfigure.name;
                // delete after "("
                objectName = objectName.Substring(0, objectName.IndexOf('('));
                return objectName.ToUpper();
            }
            
            string GetRightText()
            {
                Bay selectedBay = FuncPAF.GetSelectedBay();

                // Formats the bay size with two integer and two decimal digits, using the current
                // culture's decimal separator. A 3.5 by 4 bay gives "03.50 x 04.00 m  -  14.00 m²
                // ".
                return selectedBay.Width.ToString("00.00") + " x " + selectedBay.Depth.ToString("00.00") + " m  -  " +
                       (selectedBay.Width * selectedBay.Depth).ToString("00.00") + " m²  ";
            }
            
            base.Open();
            
            // to clear pergola piece selection
            ClearSelectedSide();

            // update button state
            UpdateButtonsState();
            
            // set header text
            pergolaDesigner.SetHeaderText(stringTable.TryGetLocalizedValue(StaticStrings.HeaderPergolaFanlight),
                GetLeftText(), GetRightText());

            // Shows all four side gizmos and makes the indicators visible once button state is
            // known.
            UpdateBayModelGizmos();   
        }

        /// <summary>
        /// Undoes what Open turned on: it hides the indicators and hides every bay gizmo with a
        /// zero mask.
        /// </summary>
        public override void Close()
        {
            base.Close();
            
            // disable indicators
            pergolaDesigner.PergolaActionIndicators.SetVisibility(false);
            
            FuncPAF.ShowBayGizmos(false,false, Vector4.zero);
        }
        
        /// <summary>
        /// Handles a click on a scene sub-object by splitting its name on '_'. A gizmo name such as
        /// b1_gizmo_S toggles that side if its button is active. Any other name, such as b1_N, is
        /// treated as a part of a bay and may switch the selected bay.
        /// </summary>
        public override void SelectSubObject()
        {
            string[] nameParts = Zalnorel.Global.PC.objObjInteraction.SelectedSubObject.name.Split('_');

            if (nameParts.Length >= 2)
            {
                if (nameParts[1].Equals("gizmo"))
                {
                    // The third name part is the side letter. For example, b1_gizmo_S gives parts
                    // b1, gizmo and S, so the code becomes "_S".
                    string gizmoSide = "_" + nameParts[2];
                    
                    if (gizmoSide == "_N" && ItemActionButtonSelectN.Active)
                    {
                        OnChooseSideN();
                    }
                    else if (gizmoSide == "_S" && ItemActionButtonSelectS.Active)
                    {
                        OnChooseSideS();
                    }
                    else if (gizmoSide == "_E" && ItemActionButtonSelectE.Active)
                    {
                        OnChooseSideE();
                    }
                    else if (gizmoSide == "_W" && ItemActionButtonSelectW.Active)
                    {
                        OnChooseSideW();
                    }
                }
                else // Ex: b1_N
                {
                    // Update the Bay
                    Bay selectedBay = FuncPAF.GetSelectedBay();
                    // Finds the bay closest to the clicked object, measured from the current bay.
                    // Nothing changes when the hit is the bay that is already selected.
                    Bay bayHit = FuncPAF.GetClosestBay(selectedBay, Zalnorel.Global.PC.objObjInteraction.SelectedSubObject);

                    if (bayHit != null && FuncPAF.SelectedBayIndex != bayHit.Index)
                    {
                        // Hide actually selected bay gizmo
                        FuncPAF.ShowBayGizmos(false,false, Vector4.zero);
                        
                        // Update selected bay index
                        FuncPAF.SelectedBayIndex = bayHit.Index;

                        // The side is cleared before the buttons are recomputed because
                        // UpdateButtonsState only picks a default side when the current one is
                        // empty. Without this, the previous bay's side would carry over, and the
                        // setter would leave the old mark on screen.
                        SelectedSide = "";
                        
                        // Update option buttons
                        UpdateButtonsState();

                        // New display gizmos flag
                        Vector4 displayBayGizmos = Vector4.zero;
                        
                        // The mask is built from the button states just recomputed for the new
                        // bay. For example, with only the N and E buttons active the mask is (1,
                        // 0, 1, 0).
                        if (ItemActionButtonSelectN.Active)
                        {
                            displayBayGizmos.x = 1;
                        }

                        if (ItemActionButtonSelectS.Active)
                        {
                            displayBayGizmos.y = 1;
                        }
                                            
                        if (ItemActionButtonSelectE.Active)
                        {
                            displayBayGizmos.z = 1;
                        }
                                            
                        if (ItemActionButtonSelectW.Active)
                        {
                            displayBayGizmos.w = 1; 
                        }
                        
                        // The mask is stored on FuncPAF as the current display mask, then used to
                        // show only those gizmos of the new bay.
                        FuncPAF.DisplayBayGizmosNSEW = displayBayGizmos;
                        
                        FuncPAF.ShowBayGizmos(false,true, displayBayGizmos);
                    }
                }
            }

            // Indicators are removed after every sub-object click, whichever branch ran, including
            // names that match neither case.
            pergolaDesigner.PergolaActionIndicators.RemoveIndicators();
        }


        /// <summary>
        /// Recomputes each side button's Active flag from TestFanlightSide for the selected bay,
        /// then settles the selected side. A side already in SelectedSide is kept. Otherwise the
        /// first side, in N, S, E, W order, whose fanlight data exists and is active is chosen. For
        /// example, with S and W active and nothing selected, "_S" wins. With no selected bay
        /// nothing is changed.
        /// </summary>
        private void UpdateButtonsState()
        {
            if (FuncPAF == null)
            {
                return;
            }

            Bay bay = FuncPAF.GetSelectedBay();

            if (bay != null)
            {
                Fanlight_PAF fanlightOption = FuncPAF.GetOptionByType(typeof(Fanlight_PAF)) as Fanlight_PAF;

                if (fanlightOption != null)
                {
                    // A local copy is used so the SelectedSide setter, and its mark update, runs
                    // only once at the end.
                    string selectedSide = SelectedSide;
                    
                    // North
                    bool isMounted = fanlightOption.TestFanlightSide(bay, "_N");
                    Fanlight_PAF.PergolaFanlightData data = null;
                    
                    ItemActionButtonSelectN.Active = isMounted;
                    data = fanlightOption.GetFanlightData(bay, "_N");

                    if (string.IsNullOrEmpty(selectedSide) && data != null && data.Active)
                    {
                        selectedSide = "_N";
                    }
                    
                    // South
                    isMounted = fanlightOption.TestFanlightSide(bay, "_S");

                    ItemActionButtonSelectS.Active = isMounted;
                    data = fanlightOption.GetFanlightData(bay, "_S");

                    if (string.IsNullOrEmpty(selectedSide) && data != null && data.Active)
                    {
                        selectedSide = "_S";
                    }
                    
                    // east
                    isMounted = fanlightOption.TestFanlightSide(bay, "_E");

                    ItemActionButtonSelectE.Active = isMounted;
                    data = fanlightOption.GetFanlightData(bay, "_E");

                    if (string.IsNullOrEmpty(selectedSide) && data != null && data.Active)
                    {
                        selectedSide = "_E";
                    }
                    
                    // west
                    isMounted = fanlightOption.TestFanlightSide(bay, "_W");

                    ItemActionButtonSelectW.Active = isMounted;
                    data = fanlightOption.GetFanlightData(bay, "_W");

                    if (string.IsNullOrEmpty(selectedSide) && data != null && data.Active)
                    {
                        selectedSide = "_W";
                    }

                    // The result goes through the setter so the mark follows it, and
                    // _oldSelectedSide is synced, so the next click on this side toggles it off.
                    SelectedSide = selectedSide;
                    _oldSelectedSide = SelectedSide;
                }
                else
                {
                    // Without a fanlight option, every side button is made inactive, which also
                    // hides their icons on the next Update.
                    ItemActionButtonSelectN.Active = false;
                    ItemActionButtonSelectS.Active = false;
                    ItemActionButtonSelectW.Active = false;
                    ItemActionButtonSelectE.Active = false;
                }
            }

           
        }
        
        /// <summary>
        /// Shows the gizmos for all four sides of the bay, using a mask of ones whatever the button
        /// states are, and makes the indicators visible. The first ShowBayGizmos call with a zero
        /// mask runs before the new mask is stored.
        /// </summary>
        private void UpdateBayModelGizmos()
        {
            // ensure no display
            FuncPAF.ShowBayGizmos(false,false, Vector4.zero);

            Vector4 displayBayGizmosNSEW =  Vector4.one;
           
            FuncPAF.DisplayBayGizmosNSEW = displayBayGizmosNSEW;
            
            FuncPAF.ShowBayGizmos(false,true, FuncPAF.DisplayBayGizmosNSEW);

            pergolaDesigner.PergolaActionIndicators.SetVisibility(true);
        }

        #region Side Buttons Logic
        
        /// <summary>
        /// Wires each button's onClick to its side handler. It is called once from Start; calling
        /// it again would stack duplicate listeners, because AddListener does not check for
        /// existing ones.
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
        /// Toggles the north fanlight of the selected bay. Nothing is written when either the bay
        /// or the fanlight option is missing.
        /// </summary>
        private void OnChooseSideN()
        {
            Bay selectedBay = FuncPAF.GetSelectedBay();
            
            Fanlight_PAF fanlightOption =
                FuncPAF.GetOptionByType(typeof(Fanlight_PAF)) as Fanlight_PAF;
            
            if (selectedBay != null && fanlightOption != null)
            {
                Fanlight_PAF.PergolaFanlightData data = fanlightOption.GetFanlightData(selectedBay, "_N");
                // Missing data is created and stored first, so the toggle below always has an
                // entry to write.
                if (data == null)
                {
                    // create it !
                    data = new Fanlight_PAF.PergolaFanlightData();
                    fanlightOption.SetFanlightData(selectedBay, "_N", data);
                }
                
                // The side turns on unless it was the last committed side. If _oldSelectedSide is
                // "_S", a click on N activates N; a second click on N then finds "_N" and
                // deactivates it.
                data.Active = _oldSelectedSide != "_N";
                    
                if (data.Active)
                {
                    // HideOtherOptions receives the new data only when the side was switched on.
                    FuncPAF.HideOtherOptions(selectedBay, "_N", data);
                }
                    
                SelectedSide = data.Active ? "_N" : "";
                _oldSelectedSide = SelectedSide;
                    
                ItemActionButtonSelectN.Selected = data.Active;
                    
                // GenerateCR runs only after the data and selection are updated.
                FuncPAF.GenerateCR(true);
            }
            
            // This runs even when no bay or option exists, so the buttons are refreshed. After a
            // deselect, it may choose another side with active data as the new selection.
            UpdateButtonsState();
        }
        
        /// <summary>
        /// Applies the same toggle as OnChooseSideN to the south side.
        /// </summary>
        private void OnChooseSideS()
        {
            Bay selectedBay = FuncPAF.GetSelectedBay();
            
            Fanlight_PAF fanlightOption =
                FuncPAF.GetOptionByType(typeof(Fanlight_PAF)) as Fanlight_PAF;
            
            if (selectedBay != null && fanlightOption != null)
            {
                Fanlight_PAF.PergolaFanlightData data = fanlightOption.GetFanlightData(selectedBay, "_S");
                if (data == null)
                {
                    // create it !
                    data = new Fanlight_PAF.PergolaFanlightData();
                    fanlightOption.SetFanlightData(selectedBay, "_S", data);
                }
                
                data.Active = _oldSelectedSide != "_S";
                    
                if (data.Active)
                {
                    FuncPAF.HideOtherOptions(selectedBay, "_S", data);
                }
                    
                SelectedSide = data.Active ? "_S" : "";
                _oldSelectedSide = SelectedSide;
                
                ItemActionButtonSelectS.Selected = data.Active;
                    
                FuncPAF.GenerateCR(true);
            }
            
            UpdateButtonsState();
        }
        
        /// <summary>
        /// Applies the same toggle as OnChooseSideN to the east side.
        /// </summary>
        private void OnChooseSideE()
        {
            Bay selectedBay = FuncPAF.GetSelectedBay();
            
            Fanlight_PAF fanlightOption =
                FuncPAF.GetOptionByType(typeof(Fanlight_PAF)) as Fanlight_PAF;
            
            if (selectedBay != null && fanlightOption != null)
            {
                Fanlight_PAF.PergolaFanlightData data = fanlightOption.GetFanlightData(selectedBay, "_E");
                if (data == null)
                {
                    // create it !
                    data = new Fanlight_PAF.PergolaFanlightData();
                    fanlightOption.SetFanlightData(selectedBay, "_E", data);
                }
                
                data.Active = _oldSelectedSide != "_E";
                    
                if (data.Active)
                {
                    FuncPAF.HideOtherOptions(selectedBay, "_E", data);
                }
                    
                SelectedSide = data.Active ? "_E" : "";
                _oldSelectedSide = SelectedSide;
                
                ItemActionButtonSelectE.Selected = data.Active;
                    
                FuncPAF.GenerateCR(true);
            }
            
            UpdateButtonsState();
        }
        
        /// <summary>
        /// Applies the same toggle as OnChooseSideN to the west side.
        /// </summary>
        private void OnChooseSideW()
        {
            Bay selectedBay = FuncPAF.GetSelectedBay();
            
            Fanlight_PAF fanlightOption =
                FuncPAF.GetOptionByType(typeof(Fanlight_PAF)) as Fanlight_PAF;
            
            if (selectedBay != null && fanlightOption != null)
            {
                Fanlight_PAF.PergolaFanlightData data = fanlightOption.GetFanlightData(selectedBay, "_W");
                if (data == null)
                {
                    // create it !
                    data = new Fanlight_PAF.PergolaFanlightData();
                    fanlightOption.SetFanlightData(selectedBay, "_W", data);
                }
                
                data.Active = _oldSelectedSide != "_W";
                    
                if (data.Active)
                {
                    FuncPAF.HideOtherOptions(selectedBay, "_W", data);
                }
                    
                SelectedSide = data.Active ? "_W" : "";
                _oldSelectedSide = SelectedSide;
                
                ItemActionButtonSelectW.Selected = data.Active;
                    
                FuncPAF.GenerateCR(true);
            }
            
            UpdateButtonsState();
        }
        
        #endregion
        
        #region Selected side

        /// <summary>
        /// Moves the selection mark: it unmarks the previously marked button, if there is one, then
        /// marks and remembers the new one.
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
        /// Removes the mark without choosing another button. The field is reset so later calls skip
        /// the unmark step.
        /// </summary>
        private void ClearSelectedSide()
        {
            if (_selectedSideButton != null)
            {
                _selectedSideButton.DeSelectMark();
            }
            
            _selectedSideButton = null;
        }
        
        #endregion
    }
}
