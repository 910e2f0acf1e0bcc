/*
 * Drives the pergola peripheral-lighting panel: buttons and a power slider edit the peripheral
 * settings of whichever bay FuncPAF reports as selected. Each edit handler fetches the selected
 * bay and its Peripheral_PAF data, creating empty data on first use. It then changes one field,
 * calls UpdateButtonsState to redraw the panel and calls GenerateCR to rebuild. UpdateButtonsState
 * turns the stored data into button visibility, selection marks and slider state, and it runs on
 * Open, after each edit and when picking a sub-object moves the selection to another bay. The
 * slider is wired only while the component is enabled and writes a light range held on FuncPAF.
 */
using Zalnorel.CR;
using Zalnorel.Global;
using UnityEngine;
using UnityEngine.Events;

namespace RentaRa.UI.Montage.Pergola
{
    public class PergolaLightingPeripheral : PergolaUIFunctionsBase
    {
        #region Variables
        [Header("Top right buttons")]

        [SerializeField] private PergolaItemButton addButton;
        [SerializeField] private PergolaItemButton removeButton;

        [Space]
        [SerializeField] private PergolaItemButton regulusButton;
        [SerializeField] private PergolaItemButton adilButton;

        [Space]
        [SerializeField] private PergolaItemButton peripheralButton;
        [SerializeField] private PergolaItemButton groupedButton;

        [Space]
        [SerializeField] private PergolaItemButton dayModeButton;
        [SerializeField] private PergolaItemButton nightModeButton;

        [Header("Slider")]
        [SerializeField] private SliderController powerSlider;

        // Buttons
        private PergolaItemButton _selectedLightTypeButton; // Regulus/Adil
        /// <summary>
        /// Remembers which button of each pair carries the selection mark, so the mark can be
        /// removed before another button gets it; null means no button in that pair is marked.
        /// </summary>
        private PergolaItemButton _selectedGroupButton; // Peripheral/Grouped
        #endregion Variables

        #region Methods API

        void Start()
        {
            // Listeners are added here, once per component lifetime, rather than in OnEnable, so
            // re-enabling the panel does not stack duplicate click handlers.
            SetUpButtonActions();

            // The slider is labelled from the string table and given a 30 to 80 range with a
            // percentage unit.
            powerSlider.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.LightPower), new Vector2(30, 80), StaticStrings.Units.percentageUnit,
                0f, "0", -1);
        }

        void OnEnable()
        {
            // Subscribed only while enabled and removed again in OnDisable, so a disabled panel
            // does not write slider changes into FuncPAF and the handler is not added twice.
            powerSlider.OnValueChanged += OnSliderValueChanged;
        }

        void OnDisable()
        {
            powerSlider.OnValueChanged -= OnSliderValueChanged;
        }

        /// <summary>
        /// Forces night mode on, then refreshes button states and images before writing the header,
        /// so the panel opens showing the currently selected bay.
        /// </summary>
        public override void Open()
        {
            #region Local Functions
            string GetLeftText()
            {
                // The name is cut at the first '(' and uppercased: "Pergola (1)" becomes "PERGOLA
                // " with its trailing space kept, and a name with no '(' is only uppercased.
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
                // Example: a 3.5 by 4 bay gives "03.50 x 04.00 m  -  14.00 m²  ", since "00.00"
                // pads to two integer digits and rounds to two decimals.
                FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
                return bay.Width.ToString("00.00") + " x " + bay.Depth.ToString("00.00") + " m  -  " + (bay.Width * bay.Depth).ToString("00.00") + " m²  ";
            }
            #endregion Local Functions

            base.Open();

            // Always activate night mode
            UsefullEvents.FireNightMode(true);

            UpdateButtonsState();
            SetupButttonsData();

            pergolaDesigner.SetHeaderText(stringTable.TryGetLocalizedValue(StaticStrings.HeaderPergolaPeripheral), GetLeftText(), GetRightText());
        }
        #endregion Methods API

        void SetUpButtonActions()
        {
            // Day/Night
            dayModeButton.Button.onClick.AddListener(() =>
            {
                // Fires the opposite of the current night mode rather than a fixed value, then
                // swaps the two buttons directly instead of calling UpdateButtonsState.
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
                // Every edit handler below follows this pattern. Nothing happens when no bay is
                // selected or the pergola has no Peripheral_PAF option, and a bay without
                // peripheral data gets a new PeripheralData stored before the field is set.
                var currentSelectedBay = FuncPAF.GetSelectedBay();
                var peripheralOption = FuncPAF.GetOptionByType(typeof(Peripheral_PAF)) as Peripheral_PAF;

                if (currentSelectedBay != null && peripheralOption != null)
                {
                    var peripheralData = peripheralOption.GetPeripheralData(currentSelectedBay);

                    if (peripheralData == null)
                    {
                        peripheralData = new Peripheral_PAF.PeripheralData();
                        peripheralOption.SetPeripheralData(currentSelectedBay, peripheralData);
                    }

                    peripheralData.Active = true;

                    UpdateButtonsState();
                    // Adding passes false to GenerateCR, removing passes true, and the four choice
                    // handlers pass false.
                    FuncPAF.GenerateCR(false);
                }
            });

            removeButton.Button.onClick.AddListener(() =>
            {
                var currentSelectedBay = FuncPAF.GetSelectedBay();
                var peripheralOption = FuncPAF.GetOptionByType(typeof(Peripheral_PAF)) as Peripheral_PAF;

                if (currentSelectedBay != null && peripheralOption != null)
                {
                    var peripheralData = peripheralOption.GetPeripheralData(currentSelectedBay);

                    if (peripheralData == null)
                    {
                        peripheralData = new Peripheral_PAF.PeripheralData();
                        peripheralOption.SetPeripheralData(currentSelectedBay, peripheralData);
                    }

                    // Removing keeps the bay's PeripheralData and clears only Active, so Model and
                    // SettingUp stay as they were and reappear if peripheral lighting is added
                    // back.
                    peripheralData.Active = false;

                    UpdateButtonsState();
                    FuncPAF.GenerateCR(true);
                }
            });

            // Regulus/Adil
            regulusButton.Button.onClick.AddListener(() =>
            {
                var currentSelectedBay = FuncPAF.GetSelectedBay();
                var peripheralOption = FuncPAF.GetOptionByType(typeof(Peripheral_PAF)) as Peripheral_PAF;

                if (currentSelectedBay != null && peripheralOption != null)
                {
                    var peripheralData = peripheralOption.GetPeripheralData(currentSelectedBay);

                    if (peripheralData == null)
                    {
                        peripheralData = new Peripheral_PAF.PeripheralData();
                        peripheralOption.SetPeripheralData(currentSelectedBay, peripheralData);
                    }

                    // UpdateButtonsState reads Model back to decide which of the Regulus and Adil
                    // buttons gets the selection mark.
                    peripheralData.Model = false;

                    UpdateButtonsState();
                    FuncPAF.GenerateCR(false);
                }
            });

            adilButton.Button.onClick.AddListener(() =>
            {
                var currentSelectedBay = FuncPAF.GetSelectedBay();
                var peripheralOption = FuncPAF.GetOptionByType(typeof(Peripheral_PAF)) as Peripheral_PAF;

                if (currentSelectedBay != null && peripheralOption != null)
                {
                    var peripheralData = peripheralOption.GetPeripheralData(currentSelectedBay);

                    if (peripheralData == null)
                    {
                        peripheralData = new Peripheral_PAF.PeripheralData();
                        peripheralOption.SetPeripheralData(currentSelectedBay, peripheralData);
                    }

                    peripheralData.Model = true;

                    UpdateButtonsState();
                    FuncPAF.GenerateCR(false);
                }
            });

            // Peripheral/Grouped
            peripheralButton.Button.onClick.AddListener(() =>
            {
                var currentSelectedBay = FuncPAF.GetSelectedBay();
                var peripheralOption = FuncPAF.GetOptionByType(typeof(Peripheral_PAF)) as Peripheral_PAF;

                if (currentSelectedBay != null && peripheralOption != null)
                {
                    var peripheralData = peripheralOption.GetPeripheralData(currentSelectedBay);

                    if (peripheralData == null)
                    {
                        peripheralData = new Peripheral_PAF.PeripheralData();
                        peripheralOption.SetPeripheralData(currentSelectedBay, peripheralData);
                    }

                    // UpdateButtonsState reads SettingUp back to mark either the peripheral or the
                    // grouped button.
                    peripheralData.SettingUp = false;

                    UpdateButtonsState();
                    FuncPAF.GenerateCR(false);
                }
            });

            groupedButton.Button.onClick.AddListener(() =>
            {
                var currentSelectedBay = FuncPAF.GetSelectedBay();
                var peripheralOption = FuncPAF.GetOptionByType(typeof(Peripheral_PAF)) as Peripheral_PAF;

                if (currentSelectedBay != null && peripheralOption != null)
                {
                    var peripheralData = peripheralOption.GetPeripheralData(currentSelectedBay);

                    if (peripheralData == null)
                    {
                        peripheralData = new Peripheral_PAF.PeripheralData();
                        peripheralOption.SetPeripheralData(currentSelectedBay, peripheralData);
                    }

                    peripheralData.SettingUp = true;

                    UpdateButtonsState();
                    FuncPAF.GenerateCR(false);
                }
            });
        }

        /// <summary>
        /// Loads each button's image by key together with its localized caption; it runs on every
        /// Open, so captions follow the current string table.
        /// </summary>
        void SetupButttonsData()
        {
            // Top right
            dayModeButton.LoadImage("buttonDayMode", stringTable.TryGetLocalizedValue(StaticStrings.ButtonDayMode));
            nightModeButton.LoadImage("buttonNightMode", stringTable.TryGetLocalizedValue(StaticStrings.ButtonNightMode));

            addButton.LoadImage("ADD", stringTable.TryGetLocalizedValue(StaticStrings.ButtonAdd));
            removeButton.LoadImage("REMOVE", stringTable.TryGetLocalizedValue(StaticStrings.ButtonRemove));

            // Left buttons
            regulusButton.LoadImage("buttonPeripheralRegulus", stringTable.TryGetLocalizedValue(StaticStrings.ButtonRegulus));
            adilButton.LoadImage("buttonPeripheralAdil", stringTable.TryGetLocalizedValue(StaticStrings.ButtonAdil));

            peripheralButton.LoadImage("buttonPeripheralPeripheral", stringTable.TryGetLocalizedValue(StaticStrings.ButtonPeripheral));
            groupedButton.LoadImage("buttonPeripheralGrouped", stringTable.TryGetLocalizedValue(StaticStrings.ButtonGroups));
        }

        /// <summary>
        /// Looks for the bay nearest the clicked sub-object, starting from the selected one, and
        /// refreshes only when that bay differs from the current selection; a click inside the same
        /// bay changes nothing.
        /// </summary>
        public override void SelectSubObject()
        {
            FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
            FunctionConf_PergolaAutoFeet.Bay closestBay = FuncPAF.GetClosestBay(selectedBay, PC.objObjInteraction.SelectedSubObject);

            if (closestBay != null && FuncPAF.SelectedBayIndex != closestBay.Index)
            {
                FuncPAF.SelectedBayIndex = closestBay.Index;
                UpdateButtonsState();
            }
        }

        /// <summary>
        /// Rebuilds the whole panel from stored data. With no FuncPAF, no selected bay or no
        /// Peripheral_PAF option it returns without touching any control, including the day/night
        /// buttons, so the previous state stays on screen.
        /// </summary>
        void UpdateButtonsState()
        {
            if (FuncPAF == null)
            {
                return;
            }

            FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
            var peripheralOption = FuncPAF.GetOptionByType(typeof(Peripheral_PAF)) as Peripheral_PAF;

            if (selectedBay != null && peripheralOption != null)
            {
                #region Local Functions
                // Moves the single selection mark of a pair: the old button is unmarked first, so
                // at most one button per pair is marked.
                void SelectLightButtonType(PergolaItemButton newButton)
                {
                    if (_selectedLightTypeButton != null)
                    {
                        _selectedLightTypeButton.DeSelectMark();
                    }

                    _selectedLightTypeButton = newButton;
                    _selectedLightTypeButton.MarkSelected();
                }

                void SelectGroupButtonType(PergolaItemButton newButton)
                {
                    if (_selectedGroupButton != null)
                    {
                        _selectedGroupButton.DeSelectMark();
                    }

                    _selectedGroupButton = newButton;
                    _selectedGroupButton.MarkSelected();
                }

                // Used when peripheral lighting is off, so no choice in either pair appears
                // selected.
                void ClearSelectedButton()
                {
                    if (_selectedLightTypeButton != null)
                    {
                        _selectedLightTypeButton.DeSelectMark();
                    }

                    _selectedLightTypeButton = null;

                    if (_selectedGroupButton != null)
                    {
                        _selectedGroupButton.DeSelectMark();
                    }

                    _selectedGroupButton = null;
                }
                #endregion Local Functions

                bool isNightMode = PC.objMontage.GetSM().NightMode;

                dayModeButton.gameObject.SetActive(isNightMode);
                nightModeButton.gameObject.SetActive(!isNightMode);

                var peripheralData = peripheralOption.GetPeripheralData(selectedBay);
                if (peripheralData != null && peripheralData.Active)
                {
                    addButton.gameObject.SetActive(false);
                    removeButton.gameObject.SetActive(true);

                    // Each pair is tested against both values of its bool field, so exactly one
                    // button of each pair ends up marked.
                    regulusButton.Interactable = true;
                    if (peripheralData.Model == false)
                    {
                        SelectLightButtonType(regulusButton);
                    }

                    adilButton.Interactable = true;
                    if (peripheralData.Model == true)
                    {
                        SelectLightButtonType(adilButton);
                    }

                    peripheralButton.Interactable = true;
                    if (peripheralData.SettingUp == false)
                    {
                        SelectGroupButtonType(peripheralButton);
                    }

                    groupedButton.Interactable = true;
                    if (peripheralData.SettingUp == true)
                    {
                        SelectGroupButtonType(groupedButton);
                    }

                    // Active is always true in this branch, so this enables the slider.
                    powerSlider.SetIsActive(peripheralData.Active);
                }
                else
                {
                    // Add is offered only when the bay is wider or deeper than 1.2. A 1.0 by 1.5
                    // bay shows it, but a 1.2 by 1.2 bay does not, because both tests are strictly
                    // greater.
                    addButton.gameObject.SetActive(selectedBay.Width > 1.2f || selectedBay.Depth > 1.2f);
                    removeButton.gameObject.SetActive(false);

                    regulusButton.Interactable = false;
                    adilButton.Interactable = false;

                    peripheralButton.Interactable = false;
                    groupedButton.Interactable = false;

                    powerSlider.SetIsActive(false);
                    ClearSelectedButton();
                }

                // Runs in both branches; the value is read from FuncPAF, not from the bay's
                // PeripheralData.
                powerSlider.SetValueFromRange(FuncPAF.LightRange);
            }
        }

        void OnSliderValueChanged(float value)
        {
            // Stores the new range on FuncPAF and reapplies the lights in the mode the scene is in
            // now, night or day.
            FuncPAF.LightRange = value;
            FuncPAF.UpdateLights(PC.objMontage.GetSM().NightMode ? DayNightModeEnum.Night : DayNightModeEnum.Day);
        }

    }
}
