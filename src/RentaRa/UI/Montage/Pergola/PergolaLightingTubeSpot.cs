/*
 * Controls the tube spot lighting option of the selected pergola bay. Open forces night mode,
 * refreshes the buttons from the bay's tube data and fills the header. Each button handler looks
 * up the selected bay and its tube spot data, changes that data, regenerates the pergola and, for
 * most buttons, calls UpdateButtonsState to redraw the controls. The two position sliders write a
 * tube position and rebuild only that bay's tube spot, while the power slider sets the light range
 * for the current day or night mode. SelectSubObject switches the working bay when the user picks
 * part of another one.
 */
using Zalnorel.Global;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage.Pergola
{
    public class PergolaLightingTubeSpot : PergolaUIFunctionsBase
    {
        [Header("Top right buttons")]
        [SerializeField] private PergolaItemButton addButton;
        [SerializeField] private PergolaItemButton removeButton;

        [Space]
        [SerializeField] private PergolaItemButton rotationButton;
        [SerializeField] private PergolaItemButton oneTubeButton;
        [SerializeField] private PergolaItemButton twoTubeButton;
        
        [Space]
        [SerializeField] private PergolaItemButton dayModeButton;
        [SerializeField] private PergolaItemButton nightModeButton;

        [Header("Sliders")]
        [SerializeField] private SliderController lightPowerSlider;
        [SerializeField] private SliderController tubeOneSlider;
        [SerializeField] private SliderController tubeTwoSlider;
        
        /// <summary>
        /// Tube count button that is currently marked. UpdateButtonsState keeps at most one of the
        /// one-tube and two-tube buttons marked.
        /// </summary>
        private PergolaItemButton selectedTubeTypeButton;

        /// <summary>
        /// Button listeners are added once here, not on each enable. The power slider spans 30 to
        /// 80, and each tube slider spans 0 to 1, matching the 0.5, 1/3 and 2/3 values the tube
        /// count buttons write.
        /// </summary>
        private void Start()
        {
            SetUpButtonActions();
            lightPowerSlider.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.LightPower), new Vector2(30f, 80f), StaticStrings.Units.percentageUnit, 0f, "0", -1f);
            tubeOneSlider.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.SliderPositionTube1), new Vector2(0f, 1f), StaticStrings.Units.percentageUnit);
            tubeTwoSlider.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.SliderPositionTube2), new Vector2(0f, 1f), StaticStrings.Units.percentageUnit);
        }

        /// <summary>
        /// Slider events are subscribed only while the panel is enabled and are removed in
        /// OnDisable, so a disabled panel ignores slider changes.
        /// </summary>
        private void OnEnable()
        {
            lightPowerSlider.OnValueChanged += OnLightPowerSliderChanged;
            tubeOneSlider.OnValueChanged += OnFirstTubeSliderChanged;
            tubeTwoSlider.OnValueChanged += OnSecondTubeSliderChanged;
        }

        private void OnDisable()
        {
            lightPowerSlider.OnValueChanged -= OnLightPowerSliderChanged;
            tubeOneSlider.OnValueChanged -= OnFirstTubeSliderChanged;
            tubeTwoSlider.OnValueChanged -= OnSecondTubeSliderChanged;
        }

        private void SetUpButtonActions()
        {
            // Each tube handler below does nothing unless a bay is selected, the pergola has a
            // tube spot option and that bay has tube data.
            rotationButton.Button.onClick.AddListener(() =>
            {
                var bay = FuncPAF.GetSelectedBay();
                var tubeSpotObj = FuncPAF.GetOptionByType(typeof(TubeSpot_PAF)) as TubeSpot_PAF;
                if (bay is not null && tubeSpotObj != null)
                {
                    var tubeData = tubeSpotObj.GetTubeSpotData(bay);
                    if (tubeData is not null)
                    {
                        // Flips between the two orientations and regenerates the pergola.
                        tubeData.Orientation = !tubeData.Orientation;
                        FuncPAF.GenerateCR();
                    }
                }
            });

            oneTubeButton.Button.onClick.AddListener(() =>
            {
                var bay = FuncPAF.GetSelectedBay();
                var tubeSpotObj = FuncPAF.GetOptionByType(typeof(TubeSpot_PAF)) as TubeSpot_PAF;
                if (bay is not null && tubeSpotObj != null)
                {
                    var tubeData = tubeSpotObj.GetTubeSpotData(bay);
                    if (tubeData is not null)
                    {
                        // One tube sits at 0.5; two tubes at 1/3 and 2/3 split the range into
                        // equal thirds.
                        tubeData.TwoRows = false;
                        tubeData.PosTube1 = 0.5f;
                        FuncPAF.GenerateCR();
                        
                        UpdateButtonsState();
                    }
                }
            });

            twoTubeButton.Button.onClick.AddListener(() =>
            {
                var bay = FuncPAF.GetSelectedBay();
                var tubeSpotObj = FuncPAF.GetOptionByType(typeof(TubeSpot_PAF)) as TubeSpot_PAF;
                if (bay is not null && tubeSpotObj != null)
                {
                    var tubeData = tubeSpotObj.GetTubeSpotData(bay);
                    if (tubeData is not null)
                    {
                        tubeData.TwoRows = true;
                        tubeData.PosTube1 = 1.0f / 3.0f;
                        tubeData.PosTube2 = 2.0f / 3.0f;
                        FuncPAF.GenerateCR();

                        UpdateButtonsState();
                    }
                }
            });

            // Both mode buttons fire the opposite of the current night mode flag, then swap which
            // of the two buttons is visible.
            dayModeButton.Button.onClick.AddListener((() =>
            {
                UsefullEvents.FireNightMode(!PC.objMontage.GetSM().NightMode);
                dayModeButton.gameObject.SetActive(false);
                nightModeButton.gameObject.SetActive(true);
            }));
            
            nightModeButton.Button.onClick.AddListener((() =>
            {
                UsefullEvents.FireNightMode(!PC.objMontage.GetSM().NightMode);
                dayModeButton.gameObject.SetActive(true);
                nightModeButton.gameObject.SetActive(false);
            }));

            addButton.Button.onClick.AddListener((() =>
            {
                var bay = FuncPAF.GetSelectedBay();
                var tubeSpotObj = FuncPAF.GetOptionByType(typeof(TubeSpot_PAF)) as TubeSpot_PAF;
                if (bay is not null && tubeSpotObj != null)
                {
                    var tubeData = tubeSpotObj.GetTubeSpotData(bay);
                    if (tubeData is not null)
                    {
                        // If the stored orientation does not fit the bay, the other one is used.
                        // UpdateButtonsState then switches the tube off again if that one does not
                        // fit either.
                        if (!tubeSpotObj.TestTubeSpot(bay, tubeData.Orientation))
                        {
                            tubeData.Orientation = !tubeData.Orientation;
                        }
                        tubeData.Active = true;
                        
                        // Positions are reset to the defaults for the current row count. PosTube2
                        // is set to 2/3 even for a single row.
                        tubeData.PosTube1 = tubeData.TwoRows ? 1.0f / 3.0f : 0.5f;
                        tubeData.PosTube2 = 2.0f / 3.0f;
                                
                        FuncPAF.GenerateCR(false);

                        UpdateButtonsState();
                    }
                }
            }));
            
            removeButton.Button.onClick.AddListener((() =>
            {
                var bay = FuncPAF.GetSelectedBay();
                var tubeSpotObj = FuncPAF.GetOptionByType(typeof(TubeSpot_PAF)) as TubeSpot_PAF;
                if (bay is not null && tubeSpotObj != null)
                {
                    var tubeData = tubeSpotObj.GetTubeSpotData(bay);
                    if (tubeData is not null)
                    {
                        // Removing only clears the active flag, so orientation, row count and
                        // positions are kept for the next add.
                        tubeData.Active = false;
                        FuncPAF.GenerateCR();

                        UpdateButtonsState();
                    }
                }
            }));
        }
        
        public override void Open()
        {
            base.Open();
            // Opening this panel always requests night mode.
            UsefullEvents.FireNightMode(true);
            UpdateButtonsState();
            
            SetupButttonsData();
            
            pergolaDesigner.SetHeaderText(stringTable.TryGetLocalizedValue(StaticStrings.HeaderPergolaTubeSpot), GetLeftText(), GetRightText());

            // Keeps the object name up to the first '(' in upper case, so "Pergola(Clone)" gives
            // "PERGOLA". The name must contain '('.
            string GetLeftText()
            {
                var fullName= GameObjectToConfigure.name;
                fullName = fullName.Substring(0, fullName.IndexOf('('));
                return fullName.ToUpper();
            }
            // Formats the bay size with two decimals and a leading zero: width 4 and depth 3.5
            // give "04.00 x 03.50 m  -  14.00 m²  ".
            string GetRightText()
            {
                var bay = FuncPAF.GetSelectedBay();
                return $"{bay.Width:00.00} x {bay.Depth:00.00} m  -  {(bay.Width * bay.Depth):00.00} m²  ";
            }
        }
        
        private void UpdateButtonsState()
        {
            // Unmarks the previous type button before marking the new one, so at most one stays
            // marked.
            void SelectButtonType(PergolaItemButton newButton)
            {
                if (selectedTubeTypeButton != null)
                {
                    selectedTubeTypeButton.DeSelectMark();
                }

                selectedTubeTypeButton = newButton;
                selectedTubeTypeButton.MarkSelected();
            }
            
            void ClearSelectedButton()
            {
                if (selectedTubeTypeButton != null)
                {
                    selectedTubeTypeButton.DeSelectMark();
                }

                selectedTubeTypeButton = null;
            }
            
            // Returns early when no pergola function is set, leaving every control as it was.
            if(FuncPAF == null) return; 
            
            var bay = FuncPAF.GetSelectedBay();
            if (bay is not null)
            {
                var tubeSpotObj = FuncPAF.GetOptionByType(typeof(TubeSpot_PAF)) as TubeSpot_PAF;
                var tubeData = tubeSpotObj.GetTubeSpotData(bay);
                if (tubeData is not null)
                {
                    // A tube whose current orientation no longer fits the bay is switched off
                    // before the controls are drawn.
                    if (!tubeSpotObj.TestTubeSpot(bay, tubeData.Orientation))
                    {
                        tubeData.Active = false;
                    }

                    // Add and remove stay clickable only if the tube fits the bay in at least one
                    // orientation.
                    bool noOrientationPosible =
                        !tubeSpotObj.TestTubeSpot(bay, false)
                        && !tubeSpotObj.TestTubeSpot(bay, true);
                    addButton.Interactable = !noOrientationPosible;
                    removeButton.Interactable = !noOrientationPosible;
                    
                    bool isActive = tubeData.Active;
                    // Exactly one of add and remove is visible: add while the tube is off, remove
                    // while it is on.
                    addButton.gameObject.SetActive(!isActive);
                    removeButton.gameObject.SetActive(isActive);
                    if (!isActive)
                    {
                        ClearSelectedButton();
                    }

                    // Rotation is allowed only for an active tube that would also fit the bay in
                    // the other orientation.
                    rotationButton.Interactable = tubeData.Active && tubeSpotObj.TestTubeSpot(bay, !tubeData.Orientation);
                    oneTubeButton.Interactable = isActive;
                    // With the tube off, neither type button is marked; otherwise the row count
                    // picks which one is marked. The single & evaluates both sides but gives the
                    // same result as &&.
                    if (!tubeData.TwoRows & isActive)
                    {
                        SelectButtonType(oneTubeButton);
                    }
                    
                    twoTubeButton.Interactable = isActive;
                    if (tubeData.TwoRows & isActive)
                    {
                        SelectButtonType(twoTubeButton);
                    }
                    
                    tubeOneSlider.SetIsActive(tubeData.Active);
                    tubeOneSlider.SetValueFromRange(tubeData.PosTube1);
                    
                    // The second tube slider is usable only for an active two-row tube, yet both
                    // sliders always receive the stored positions.
                    tubeTwoSlider.SetIsActive(tubeData.Active && tubeData.TwoRows);
                    tubeTwoSlider.SetValueFromRange(tubeData.PosTube2);
                    
                    var isNightMode = PC.objMontage.GetSM().NightMode;
                    // The day button shows while night mode is on and the night button otherwise,
                    // matching the mode each button switches to.
                    dayModeButton.gameObject.SetActive(isNightMode);
                    nightModeButton.gameObject.SetActive(!isNightMode);
                }
            }
        }

        /// <summary>
        /// Finds the bay closest to the picked sub-object, starting from the selected bay. The
        /// controls are refreshed only when that bay differs from the selected one.
        /// </summary>
        public override void SelectSubObject()
        {
            var selectedBay = FuncPAF.GetSelectedBay();
            var viewedBay = FuncPAF.GetClosestBay(selectedBay, PC.objObjInteraction.SelectedSubObject);
            if (viewedBay is not null && FuncPAF.SelectedBayIndex != viewedBay.Index)
            {
                FuncPAF.SelectedBayIndex = viewedBay.Index;
                UpdateButtonsState();
            }
        }

        private void SetupButttonsData()
        {
            rotationButton.LoadImage("buttonTubeSpotRotation", stringTable.TryGetLocalizedValue(StaticStrings.Button90));
            oneTubeButton.LoadImage("buttonTubeSpot1Tube", stringTable.TryGetLocalizedValue(StaticStrings.ButtonOneTube));
            twoTubeButton.LoadImage("buttonTubeSpot2Tubes", stringTable.TryGetLocalizedValue(StaticStrings.ButtonTwoTubes));
            dayModeButton.LoadImage("buttonDayMode", stringTable.TryGetLocalizedValue(StaticStrings.ButtonDayMode));
            nightModeButton.LoadImage("buttonNightMode", stringTable.TryGetLocalizedValue(StaticStrings.ButtonNightMode));
            addButton.LoadImage("ADD", stringTable.TryGetLocalizedValue(StaticStrings.ButtonAdd));
            removeButton.LoadImage("REMOVE", stringTable.TryGetLocalizedValue(StaticStrings.ButtonRemove));
        }

        /// <summary>
        /// The new light range is applied at once, in the mode matching the current night mode
        /// flag.
        /// </summary>
        private void OnLightPowerSliderChanged(float value)
        {
            FuncPAF.LightRange = value;
            FuncPAF.UpdateLights(PC.objMontage.GetSM().NightMode ? DayNightModeEnum.Night : DayNightModeEnum.Day);
        }

        /// <summary>
        /// A position change rebuilds only the selected bay's tube spot through a coroutine,
        /// instead of regenerating the whole pergola as the buttons do.
        /// </summary>
        private void OnFirstTubeSliderChanged(float value)
        {
            var bay = FuncPAF.GetSelectedBay();
            var tubeSpotObj = FuncPAF.GetOptionByType(typeof(TubeSpot_PAF)) as TubeSpot_PAF;
            var tubeData = tubeSpotObj.GetTubeSpotData(bay);
            
            tubeData.PosTube1 = value;
            StartCoroutine(tubeSpotObj.Build(bay, Vector4.zero));
        }
        private void OnSecondTubeSliderChanged(float value)
        {
            var bay = FuncPAF.GetSelectedBay();
            var tubeSpotObj = FuncPAF.GetOptionByType(typeof(TubeSpot_PAF)) as TubeSpot_PAF;
            var tubeData = tubeSpotObj.GetTubeSpotData(bay);
            
            tubeData.PosTube2 = value;
            StartCoroutine(tubeSpotObj.Build(bay, Vector4.zero));
        }
    }
}
