/*
 * Drives the pergola strip-LED panel: add and remove buttons switch a single HasStripLed flag on
 * the StripLed_PAF option, and a colour slider edits its hue index. The flag and hue are kept on
 * the option itself, not per bay, so only the header and SelectSubObject read the selected bay.
 * Each add or remove rebuilds through GenerateCR and then calls UpdateButtonsState, which sets
 * button visibility, slider interactivity and the slider value from the option.
 */
using Zalnorel.CR;
using Zalnorel.Global;
using UnityEngine;
using UnityEngine.Events;

namespace RentaRa.UI.Montage.Pergola
{
    public class PergolaLightingStripLed : PergolaUIFunctionsBase
    {
        #region Variables
        [Header("Top right buttons")]

        [SerializeField] private PergolaItemButton addButton;
        [SerializeField] private PergolaItemButton removeButton;

        [Space]
        [SerializeField] private PergolaItemButton dayModeButton;
        [SerializeField] private PergolaItemButton nightModeButton;

        [Header("Slider")]
        [SerializeField] private ColorPickerSlider colorPickerSlider;
        #endregion Variables

        #region Methods API

        /// <summary>
        /// Listeners are added once per component lifetime here, so re-enabling the panel does not
        /// duplicate them.
        /// </summary>
        void Start()
        {
            SetUpButtonActions();
        }

        void OnEnable()
        {
            // Subscribed only while enabled, paired with the removal in OnDisable, so the handler
            // is never added twice.
            colorPickerSlider.OnValueChanged += OnColorSliderValueChanged;
        }

        void OnDisable()
        {
            colorPickerSlider.OnValueChanged -= OnColorSliderValueChanged;
        }

        /// <summary>
        /// Same opening order as the peripheral panel: night mode is forced on, then buttons are
        /// refreshed and given images, then the header is built from the object name and the
        /// selected bay's size.
        /// </summary>
        public override void Open()
        {
            #region Local Functions
            string GetLeftText()
            {
                // The name is cut at the first '(' and uppercased, so "Pergola(Clone)" becomes
                // "PERGOLA".
                string objectName = GameObjectToConfigure.name;
                int parenthesisIndex = objectName.IndexOf('(');
                if (parenthesisIndex >= 0)
                {
                    objectName = objectName.Substring(0, parenthesisIndex);
                }
                return objectName.ToUpper();
            }

            string GetRightText()
            {
                FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
                // Width, depth and area are each padded to two integer digits and rounded to two
                // decimals.
                return bay.Width.ToString("00.00") + " x " + bay.Depth.ToString("00.00") + " m  -  " + (bay.Width * bay.Depth).ToString("00.00") + " m²  ";
            }
            #endregion Local Functions

            base.Open();

            // Always activate night mode
            UsefullEvents.FireNightMode(true);

            UpdateButtonsState();
            SetupButttonsData();

            pergolaDesigner.SetHeaderText(stringTable.TryGetLocalizedValue(StaticStrings.HeaderPergolaStripLed), GetLeftText(), GetRightText());
        }
        #endregion Methods API

        void SetUpButtonActions()
        {
            // Day/Night
            dayModeButton.Button.onClick.AddListener(() =>
            {
                // Flips the current mode and swaps the two buttons directly, without a full
                // refresh.
                UsefullEvents.FireNightMode(!PC.objMontage.GetSM().NightMode);
                dayModeButton.gameObject.SetActive(false);
                nightModeButton.gameObject.SetActive(true);
            });

            nightModeButton.Button.onClick.AddListener(() =>
            {
                UsefullEvents.FireNightMode(!PC.objMontage.GetSM().NightMode);
                dayModeButton.gameObject.SetActive(true);
                nightModeButton.gameObject.SetActive(false);
            });

            // Add/Remove
            addButton.Button.onClick.AddListener(() =>
            {
                // Does nothing if the pergola has no StripLed_PAF option.
                var stripLedOption = FuncPAF.GetOptionByType(typeof(StripLed_PAF)) as StripLed_PAF;

                if (stripLedOption != null)
                {
                    stripLedOption.HasStripLed = true;

                    // Here the rebuild runs before the refresh; removal instead passes true to
                    // GenerateCR and calls UpdateState on the option before refreshing.
                    FuncPAF.GenerateCR(false);
                    UpdateButtonsState();
                }
            });

            removeButton.Button.onClick.AddListener(() =>
            {
                var stripLedOption = FuncPAF.GetOptionByType(typeof(StripLed_PAF)) as StripLed_PAF;

                if (stripLedOption != null)
                {
                    stripLedOption.HasStripLed = false;

                    FuncPAF.GenerateCR(true);
                    stripLedOption.UpdateState();
                    UpdateButtonsState();
                }
            });
        }

        /// <summary>
        /// Refreshes every control from the option; if FuncPAF or the option is missing, no control
        /// is touched.
        /// </summary>
        void UpdateButtonsState()
        {
            if (FuncPAF == null)
            {
                return;
            }

            var stripLedOption = FuncPAF.GetOptionByType(typeof(StripLed_PAF)) as StripLed_PAF;

            if (stripLedOption != null)
            {
                bool hasStripLed = stripLedOption.HasStripLed;

                // Exactly one of add and remove is shown, and the colour slider is usable only
                // while a strip LED exists.
                addButton.gameObject.SetActive(hasStripLed == false);
                removeButton.gameObject.SetActive(hasStripLed == true);

                colorPickerSlider.Interactable = hasStripLed;

                // Top right buttons
                bool isNightMode = PC.objMontage.GetSM().NightMode;

                dayModeButton.gameObject.SetActive(isNightMode);
                nightModeButton.gameObject.SetActive(!isNightMode);

                // Color Slider
                colorPickerSlider.SliderValue = stripLedOption.StripLedHueIndex;
            }
        }

        public override void SelectSubObject()
        {
            // Changes the selected bay when the nearest one differs, but the refresh that follows
            // reads only option-wide state, so the controls show the same values for any bay.
            FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
            FunctionConf_PergolaAutoFeet.Bay closestBay = FuncPAF.GetClosestBay(selectedBay, PC.objObjInteraction.SelectedSubObject);

            if (closestBay != null && FuncPAF.SelectedBayIndex != closestBay.Index)
            {
                FuncPAF.SelectedBayIndex = closestBay.Index;
                UpdateButtonsState();
            }
        }

        void SetupButttonsData()
        {
            // Top right
            dayModeButton.LoadImage("buttonDayMode", stringTable.TryGetLocalizedValue(StaticStrings.ButtonDayMode));
            nightModeButton.LoadImage("buttonNightMode", stringTable.TryGetLocalizedValue(StaticStrings.ButtonNightMode));

            addButton.LoadImage("ADD", stringTable.TryGetLocalizedValue(StaticStrings.ButtonAdd));
            removeButton.LoadImage("REMOVE", stringTable.TryGetLocalizedValue(StaticStrings.ButtonRemove));
        }

        void OnColorSliderValueChanged(float value)
        {
            // Writes the slider value straight into the option's hue index, then recolours the
            // LEDs.
            var stripLedOption = FuncPAF.GetOptionByType(typeof(StripLed_PAF)) as StripLed_PAF;

            stripLedOption.StripLedHueIndex = value;
            stripLedOption.UpdateColors();
        }
    }
}
