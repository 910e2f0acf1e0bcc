/*
 * Drives the pergola blade panel, which has sliders for blade opening and retraction, buttons for
 * blade profile and blade orientation, and a colour grid with three colour-type buttons. Each
 * control either writes into the blade option objects that FuncPAF returns by type (Blade_PAF,
 * Blade_PAF2, Blade_PAF3) or into the material configuration of the "Blade" function, and then
 * calls FuncPAF.GenerateCR. Open reads those same objects back to pick the slider layout, the
 * slider values, the marked buttons and the grid contents. Start adds button listeners once, while
 * OnEnable and OnDisable add and remove the slider handlers as a pair. Two fields track which
 * colour-type button and which blade-type button is currently marked.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace RentaRa.UI.Montage.Pergola
{
    public class PergolaStructureBladeUI : PergolaUIFunctionsBase
    {
        [Header("Sliders")]
        [SerializeField] private GameObject emptySliderHolder;
        /// <summary>
        /// Active only when the FuncPAF transform name starts with EMOTION, and it writes
        /// Blade_PAF.BladesRetract.
        /// </summary>
        [SerializeField] private SliderController sliderControllerRetract;
        [Space]
        [SerializeField] private SliderController sliderControllerOpening1;
        [SerializeField] private SliderController sliderControllerOpening2;
        [SerializeField] private SliderController sliderControllerOpening3;

        [Header ("Colors Scroll rect")]
        [SerializeField] private PergolaGridColorChart pergolaGridColorChart;
        
        [Header("Color types buttons")]
        [SerializeField] private PergolaItemButton mattColorButton;
        [SerializeField] private PergolaItemButton brightColorButton;
        [SerializeField] private PergolaItemButton architecturalColorButton;

        [Header("Blade Types")]
        [SerializeField] private PergolaItemButton pBladeButton;
        [SerializeField] private PergolaItemButton sBladeButton;
        [SerializeField] private PergolaItemButton degreeRotationButton;

        /// <summary>
        /// Each field holds the one button currently marked in its group, and it stays null until
        /// the first selection.
        /// </summary>
        private PergolaItemButton selectedColorTypeButton;
        private PergolaItemButton selectedBladeTypeButton;
        /// <summary>
        /// Each Show* layout method sets this, and DoOpeningSliderAction reads it to decide whether
        /// to reset the retract slider.
        /// </summary>
        private bool _retractSliderEnabled;

        /// <summary>
        /// The opening range is descending, with a minimum of 0 and a maximum of -120.
        /// </summary>
        private const float OpeningMin = 0f;
        private const float OpeningMax = -120f;
        /// <summary>
        /// The retract range is symmetric about zero. Zero is the value the opening handler resets
        /// it to, and a value of zero skips the opening jump in DoRetractSliderAction.
        /// </summary>
        private const float RetractMin = -100f;
        private const float RetractMax = 100f;

        /// <summary>
        /// Unity calls Start once, after the first OnEnable. The listeners added here are never
        /// removed, so each button gets exactly one handler.
        /// </summary>
        private void Start()
        {
            // Every slider starts at 0, because Mathf.Round(0f) is 0.
            sliderControllerRetract.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.ButtonRetract),
                new Vector2(RetractMin, RetractMax),
                StaticStrings.Units.percentageUnit, Mathf.Round(0f), "0", -1);

            sliderControllerOpening1.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.HeaderOpening),
                new Vector2(OpeningMin, OpeningMax),
                StaticStrings.Units.percentageUnit, Mathf.Round(0f), "0", -1);

            sliderControllerOpening2.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.HeaderOpening),
                new Vector2(OpeningMin, OpeningMax),StaticStrings.Units.percentageUnit, Mathf.Round(0f), "0", -1);
            sliderControllerOpening3.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.HeaderOpening),
                new Vector2(OpeningMin, OpeningMax),StaticStrings.Units.percentageUnit, Mathf.Round(0f), "0", -1);

            // The opening sliders keep a value range of 0 to -120 but get a separate text range of
            // 0 to 100, which is the same upper bound as retract.
            sliderControllerOpening1.UpdateSliderTextRange(new Vector2(0, RetractMax));
            sliderControllerOpening2.UpdateSliderTextRange(new Vector2(0, RetractMax));
            sliderControllerOpening3.UpdateSliderTextRange(new Vector2(0, RetractMax));

            // DEGREE ROTATION
            degreeRotationButton.Button.onClick.AddListener(() =>
            {
                var bladePAF = FuncPAF.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF;
                bladePAF.BladesOrientation = !bladePAF.BladesOrientation;

                var bladePAF2 = FuncPAF.GetOptionByType(typeof(Blade_PAF2)) as Blade_PAF2;
                if (bladePAF2 != null)
                {
                    Debug.Log("bladePAF2 != null");
                    bladePAF2.BladesOrientation = !bladePAF2.BladesOrientation;
                }

                var bladePAF3 = FuncPAF.GetOptionByType(typeof(Blade_PAF3)) as Blade_PAF3;
                if (bladePAF3 != null)
                {
                    Debug.Log("bladePAF3 != null");
                    bladePAF3.BladesOrientation = !bladePAF3.BladesOrientation;
                }

                // Events fire only after every orientation has been toggled, one event for each
                // option present, each carrying that option's new value.
                PergolaAutoFeetEvents.FireBladesDirChange(bladePAF.BladesOrientation);
                if (bladePAF2 != null) { PergolaAutoFeetEvents.FireBladesDirChange(bladePAF2.BladesOrientation); }

                if (bladePAF3 != null) { PergolaAutoFeetEvents.FireBladesDirChange(bladePAF3.BladesOrientation); }

                // Regeneration comes last so it sees all of the toggled orientations.
                FuncPAF.GenerateCR(true);
            });
            
            // BLADE P TYPE
            pBladeButton.Button.onClick.AddListener(() =>
            {
                (FuncPAF.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF).TypeBlade = false;
                // The P profile is TypeBlade false. After regenerating, this handler also fires a
                // rebuild event before marking the button.
                FuncPAF.GenerateCR(true);
                PergolaAutoFeetEvents.FireRebuild(false);
                SetBladeButton(pBladeButton);
            });

            // BLADE S TYPE
            sBladeButton.Button.onClick.AddListener(() =>
            {
                (FuncPAF.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF).TypeBlade = true;
                // The S profile is TypeBlade true, which matches the mapping that
                // SetUpSelectedBlade uses when the panel opens.
                FuncPAF.GenerateCR(true);
                SetBladeButton(sBladeButton);
            });

            // The colour-type listeners are added here too, so they are also added only once.
            SetupColorTypeButtonActions();
        }

        private void OnEnable()
        {
            // Each handler subscribed here is removed in OnDisable, so disabling and re-enabling
            // the panel does not stack handlers on a slider.
            sliderControllerRetract.OnValueChanged += DoRetractSliderAction;

            sliderControllerOpening1.OnValueChanged += DoOpeningSliderAction;
            sliderControllerOpening2.OnValueChanged += DoOpening2SliderAction;
            sliderControllerOpening3.OnValueChanged += DoOpening3SliderAction;
        }

        private void OnDisable()
        {
            sliderControllerRetract.OnValueChanged -= DoRetractSliderAction;

            sliderControllerOpening1.OnValueChanged -= DoOpeningSliderAction;
            sliderControllerOpening2.OnValueChanged -= DoOpening2SliderAction;
            sliderControllerOpening3.OnValueChanged -= DoOpening3SliderAction;
        }
        
        public override void Open()
        {
            // The base Open runs first, and the order after it matters: images, then slider layout
            // and values, then the colour grid and its mark, then the blade mark, then the header.
            base.Open();
            
            SetupButttonsData();

            SetUpBladeSlidersAndButtons();

            SetUpSelectedColor();
            SetUpSelectedBlade();

            // The left header text comes from the configured object's name, and the right text
            // comes from the selected bay's size.
            pergolaDesigner.SetHeaderText(stringTable.TryGetLocalizedValue(StaticStrings.HeaderPergolaBlade), GetLeftText(), GetRightText());
            
            // The name must contain '(' because only the text before the first '(' is kept. For
            // example, "Blade (1)" becomes "BLADE ".
            string GetLeftText()
            {
                var text = GameObjectToConfigure.name;
                text = text.Substring(0, text.IndexOf('('));
                return text.ToUpper();
            }

            // The "00.00" format pads to two integer digits. A width of 3.5 and a depth of 4 give
            // "03.50 x 04.00 m  -  14.00 m²  ".
            string GetRightText()
            {
                var bay = FuncPAF.GetSelectedBay();

                return bay.Width.ToString("00.00") + " x " + bay.Depth.ToString("00.00") + " m  -  " + (bay.Width * bay.Depth).ToString("00.00")+" m²  ";
            }
        }
        
        private void SetupButttonsData()
        {
            mattColorButton.LoadImage("buttonFrameFrostMatt", stringTable.TryGetLocalizedValue(StaticStrings.ButtonFrostMatt));
            brightColorButton.LoadImage("buttonFrameBright", stringTable.TryGetLocalizedValue(StaticStrings.ButtonBright));
            architecturalColorButton.LoadImage("buttonFrameMatt", stringTable.TryGetLocalizedValue(StaticStrings.ButtonArchi));

            pBladeButton.LoadImage("buttonBladeP", stringTable.TryGetLocalizedValue(StaticStrings.ButtonPSlat));
            sBladeButton.LoadImage("buttonBladeS", stringTable.TryGetLocalizedValue(StaticStrings.ButtonSSlat));
            degreeRotationButton.LoadImage("buttonBladeRotation", stringTable.TryGetLocalizedValue(StaticStrings.Button90));
        }

        /// <summary>
        /// Marks S when TypeBlade is true and P when it is false, so the marks reflect the stored
        /// state without changing it.
        /// </summary>
        private void SetUpSelectedBlade()
        {
            var bladeType = (FuncPAF.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF).TypeBlade;
            if (bladeType)
            {
                SetBladeButton(sBladeButton);
            }
            else
            {
                SetBladeButton(pBladeButton);
            }

            // This local function hides the class method of the same name inside this method, but
            // its logic is identical.
            void SetBladeButton(PergolaItemButton newButton)
            {
                if (selectedBladeTypeButton != null)
                {
                    selectedBladeTypeButton.DeSelectMark();
                }
                selectedBladeTypeButton = newButton;
                selectedBladeTypeButton.MarkSelected();
            }
        }

        /// <summary>
        /// Rebuilds the grid from the stored material and marks the matching colour-type button.
        /// Each early return leaves both the grid and the marks as they were.
        /// </summary>
        private void SetUpSelectedColor()
        {
            var FuncPd = FuncPAF.GetFuncPD("Blade");

            if (FuncPd == null)
            {
                return;
            }

            var configuration = FuncPd.GetMaterialsConfiguration(false);

            if (configuration == null)
            {
                return;
            }

            var modelMaterial = FuncPd.FunctionName.ToLower();
            // The configuration is keyed by the lowercased function name. If that key is missing,
            // the first ColorChart key is used as the material group instead.
            var materialGroupValues = configuration.ContainsKey(modelMaterial) ? configuration[modelMaterial] : FuncPd.ColorChart.First().Key;

            if (!FuncPd.ColorChart.ContainsKey(materialGroupValues))
            {
                return;
            }

            // Module names the colour type of the material group, and the grid is filled with the
            // whole chart of that type.
            var colorType = FuncPd.ColorChart[materialGroupValues].Module;

            var colorChart = FuncPd.GetColorChart(colorType);

            pergolaGridColorChart.SetUp(colorChart, this, materialGroupValues);

            // Only "frostmatt" and "architectural" are tested, so any other module, including an
            // empty one, marks the bright button.
            if (colorType.Equals("frostmatt"))
            {
                SetColorTypeButton(mattColorButton);
                return;
            }

            if (colorType.Equals("architectural"))
            {
                SetColorTypeButton(architecturalColorButton);
                return;
            }

            SetColorTypeButton(brightColorButton);
        }


        /// <summary>
        /// The three handlers differ only in the chart name they request and the button they mark.
        /// </summary>
        private void SetupColorTypeButtonActions()
        {
            mattColorButton.Button.onClick.AddListener(() =>
            {
                var funcPd = FuncPAF.GetFuncPD("Blade");

                if (funcPd != null)
                {
                    var configuration = funcPd.GetMaterialsConfiguration(false);
                    if (configuration != null)
                    {
                        var modelMaterial = funcPd.FunctionName.ToLower();
                        var part = configuration.ContainsKey(modelMaterial) ? configuration[modelMaterial] : funcPd.ColorChart.First().Key;

                        Debug.Log($"MattColor: {funcPd.FunctionName.ToLower()} : {part}");

                        if (funcPd.ColorChart.ContainsKey(part))
                        {
                            // The type of the material currently applied is read before the grid
                            // is replaced.
                            var currentColorType = funcPd.ColorChart[part].Module; // bright, frostmatt or architectural !!attention bright is default
                            // The current selection is captured before SetUp swaps the chart, so
                            // that a non-architectural selection can carry over.
                            var materialGroupValues = pergolaGridColorChart.GetSelectedID();

                            var colorChart = funcPd.GetColorChart("frostmatt");
                            // Coming from bright with ID 5 selected, SetUp gets 5. Coming from
                            // architectural, it gets 0 whatever was selected.
                            pergolaGridColorChart.SetUp(colorChart, this, currentColorType.Equals("architectural") ? 0 : materialGroupValues);

                            // The selection is written back after SetUp, so the stored value is
                            // whatever ID the grid settled on within the new chart.
                            configuration[funcPd.FunctionName.ToLower()] = pergolaGridColorChart.GetSelectedID();
                            funcPd.ApplyMaterialsConfiguration(configuration);

                            FuncPAF.GenerateCR(false);
                        }
                    }

                    // The mark moves whenever the Blade function exists, even if the configuration
                    // or its part lookup failed and no material changed.
                    SetColorTypeButton(mattColorButton);
                }
            });

            // Same flow as the matt handler, but it loads the "bright" chart.
            brightColorButton.Button.onClick.AddListener(() =>
            {
                var funcPd = FuncPAF.GetFuncPD("Blade");

                if (funcPd != null)
                {
                    var configuration = funcPd.GetMaterialsConfiguration(false);
                    if (configuration != null)
                    {
                        var modelMaterial = funcPd.FunctionName.ToLower();
                        var part = configuration.ContainsKey(modelMaterial) ? configuration[modelMaterial] : funcPd.ColorChart.First().Key;

                        Debug.Log($"Bright: {funcPd.FunctionName.ToLower()} : {part}");

                        if (funcPd.ColorChart.ContainsKey(part))
                        {
                            var currentColorType = funcPd.ColorChart[part].Module; // bright, frostmatt or architectural !!attention bright is default
                            var materialGroupValues = pergolaGridColorChart.GetSelectedID();

                            var colorChart = funcPd.GetColorChart("bright");
                            pergolaGridColorChart.SetUp(colorChart, this, currentColorType.Equals("architectural") ? 0 : materialGroupValues);

                            configuration[funcPd.FunctionName.ToLower()] = pergolaGridColorChart.GetSelectedID();
                            funcPd.ApplyMaterialsConfiguration(configuration);

                            FuncPAF.GenerateCR(false);
                        }
                    }
                    
                    SetColorTypeButton(brightColorButton);
                }
            });

            // Same flow again with the "architectural" chart. Because switching from architectural
            // to architectural also passes 0, pressing this button twice resets the selection to
            // the first entry.
            architecturalColorButton.Button.onClick.AddListener(() =>
            {
                var funcPd = FuncPAF.GetFuncPD("Blade");

                if (funcPd != null)
                {
                    var configuration = funcPd.GetMaterialsConfiguration(false);
                    if (configuration != null)
                    {
                        var modelMaterial = funcPd.FunctionName.ToLower();
                        var part = configuration.ContainsKey(modelMaterial) ? configuration[modelMaterial] : funcPd.ColorChart.First().Key;

                        if (funcPd.ColorChart.ContainsKey(part))
                        {
                            var currentColorType = funcPd.ColorChart[part].Module; // bright, frostmatt or architectural !!attention bright is default
                            var materialGroupValues = pergolaGridColorChart.GetSelectedID();

                            var colorChart = funcPd.GetColorChart("architectural");

                            pergolaGridColorChart.SetUp(colorChart, this, currentColorType.Equals("architectural") ? 0 : materialGroupValues);

                            configuration[funcPd.FunctionName.ToLower()] = pergolaGridColorChart.GetSelectedID();

                            funcPd.ApplyMaterialsConfiguration(configuration);

                            FuncPAF.GenerateCR(false);
                        }
                    }
                    
                    SetColorTypeButton(architecturalColorButton);
                }
            });
        }

        /// <summary>
        /// Picks the layout from the FuncPAF transform name. A name starting with EMOTION gets
        /// retract plus one opening slider. Any other name containing BIOONE gets three opening
        /// sliders. All remaining names get one opening slider.
        /// </summary>
        private void SetUpBladeSlidersAndButtons()
        {
            var nameUp = FuncPAF.transform.name.ToUpper();
            if (!nameUp.Contains("BIOONE") && !nameUp.StartsWith("EMOTION"))
            {
                ShowOnlyOneOpeningSliders();
            }
            else if (nameUp.StartsWith("EMOTION")) // PERGOLA EMOTION
            {
                ShowRetractWithOneOpeningSlider();
            }
            else
            {
                ShowOpeningSliders();
            }

            // The P button is hidden only for names that start with BIOONE or EMOTION, so a name
            // like "MY BIOONE" gets three sliders and keeps P visible.
            if (nameUp.StartsWith("BIOONE") || nameUp.StartsWith("EMOTION"))
            {
                pBladeButton.gameObject.SetActive(false);
            }
            else
            {
                pBladeButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Writes the grid's current selection into the Blade material configuration and
        /// regenerates, with the same write-back steps as the colour-type handlers.
        /// </summary>
        public override void OnColorButtonPressed()
        {
            var funcPd = FuncPAF.GetFuncPD("Blade");
            var configuration = funcPd.GetMaterialsConfiguration(false);
            configuration[funcPd.FunctionName.ToLower()] = pergolaGridColorChart.GetSelectedID();

            funcPd.ApplyMaterialsConfiguration(configuration);

            FuncPAF.GenerateCR(false);
        }

        private void ShowOnlyOneOpeningSliders()
        {
            // A single opening slider with the filler shown. Only Blade_PAF is read, so Blade_PAF2
            // and Blade_PAF3 are not needed here.
            _retractSliderEnabled = false;

            sliderControllerRetract.gameObject.SetActive(false);
            emptySliderHolder.gameObject.SetActive(true);
            sliderControllerOpening1.gameObject.SetActive(true);
            sliderControllerOpening2.gameObject.SetActive(false);
            sliderControllerOpening3.gameObject.SetActive(false);

            var rotationPAF = FuncPAF.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF;

            sliderControllerOpening1.SetValueFromRange(rotationPAF.BladesOpening);
        }

        private void ShowRetractWithOneOpeningSlider()
        {
            // The retract layout loads both the opening and the retract values from Blade_PAF.
            _retractSliderEnabled = true;

            sliderControllerRetract.gameObject.SetActive(true);
            emptySliderHolder.gameObject.SetActive(false);
            sliderControllerOpening1.gameObject.SetActive(true);
            sliderControllerOpening2.gameObject.SetActive(false);
            sliderControllerOpening3.gameObject.SetActive(false);

            var rotationPAF = FuncPAF.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF;

            sliderControllerOpening1.SetValueFromRange(rotationPAF.BladesOpening);
            sliderControllerRetract.SetValueFromRange(rotationPAF.BladesRetract);
        }

        private void ShowOpeningSliders()
        {
            // All three opening sliders are loaded, so Blade_PAF2 and Blade_PAF3 must exist,
            // because they are dereferenced without a check.
            _retractSliderEnabled = false;

            sliderControllerRetract.gameObject.SetActive(false);
            emptySliderHolder.gameObject.SetActive(false);
            sliderControllerOpening1.gameObject.SetActive(true);
            sliderControllerOpening2.gameObject.SetActive(true);
            sliderControllerOpening3.gameObject.SetActive(true);

            var rotationPAF = FuncPAF.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF;
            sliderControllerOpening1.SetValueFromRange(rotationPAF.BladesOpening);

            var rotationPAF2 = FuncPAF.GetOptionByType(typeof(Blade_PAF2)) as Blade_PAF2;
            sliderControllerOpening2.SetValueFromRange(rotationPAF2.BladesOpening);

            var rotationPAF3 = FuncPAF.GetOptionByType(typeof(Blade_PAF3)) as Blade_PAF3;
            sliderControllerOpening3.SetValueFromRange(rotationPAF3.BladesOpening);
        }

        /// <summary>
        /// Stores the retract value and regenerates only when it differs from the stored one.
        /// </summary>
        private void DoRetractSliderAction(float value)
        {
            var rotationPAF = FuncPAF.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF;

            if (!value.Equals(rotationPAF.BladesRetract))
            {
                rotationPAF.BladesRetract = value;

                if (value != 0)
                {
                    // Any non-zero retract moves opening 1 to 0.7 of its range span. With a range
                    // of (0, -120), that gives (-120 - 0) * 0.7 = -84.
                    sliderControllerOpening1.SetSliderFromRange((sliderControllerOpening1.GetSliderRange().y - sliderControllerOpening1.GetSliderRange().x )*0.7f);
                }
                
                FuncPAF.GenerateCR(false);
            }
        }

        /// <summary>
        /// The equality guard skips both the write and the regeneration when the slider reports the
        /// value that is already stored.
        /// </summary>
        private void DoOpeningSliderAction(float value)
        {
            var rotationPAF = FuncPAF.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF;

            if (!value.Equals(rotationPAF.BladesOpening))
            {
                rotationPAF.BladesOpening = value;
                FuncPAF.GenerateCR(false);

                if (_retractSliderEnabled)
                {
                    // In the retract layout, a changed opening value sets the retract slider back
                    // to 0.
                    sliderControllerRetract.SetValueFromRange(0);
                }
            }
        }

        private void DoOpening2SliderAction(float value)
        {
            // Same as the first opening handler but for Blade_PAF2, with no retract coupling.
            var rotationPAF = FuncPAF.GetOptionByType(typeof(Blade_PAF2)) as Blade_PAF2;

            if (!value.Equals(rotationPAF.BladesOpening))
            {
                rotationPAF.BladesOpening = value;
                FuncPAF.GenerateCR(false);
            }
        }

        private void DoOpening3SliderAction(float value)
        {
            // Same as the first opening handler but for Blade_PAF3, with no retract coupling.
            var rotationPAF = FuncPAF.GetOptionByType(typeof(Blade_PAF3)) as Blade_PAF3;

            if (!value.Equals(rotationPAF.BladesOpening))
            {
                rotationPAF.BladesOpening = value;
                FuncPAF.GenerateCR(false);
            }
        }

        /// <summary>
        /// Keeps one marked button in the blade group by unmarking the previous one before marking
        /// the new one. Passing the same button again unmarks it and then marks it again.
        /// </summary>
        private void SetBladeButton(PergolaItemButton newButton)
        {
            if (selectedBladeTypeButton != null)
            {
                selectedBladeTypeButton.DeSelectMark();
            }

            selectedBladeTypeButton = newButton;
            selectedBladeTypeButton.MarkSelected();
        }

        /// <summary>
        /// Applies the same single-mark rule to the colour-type group, using its own field.
        /// </summary>
        private void SetColorTypeButton(PergolaItemButton newButton)
        {
            if (selectedColorTypeButton != null)
            {
                selectedColorTypeButton.DeSelectMark();
            }

            selectedColorTypeButton = newButton;
            selectedColorTypeButton.MarkSelected();
        }
    }
}
