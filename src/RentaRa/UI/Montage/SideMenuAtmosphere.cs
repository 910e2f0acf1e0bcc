/*
 * Lets the user edit scene lighting from a side menu: time, azimuth, environment luminosity, light
 * power, and a cycle through day/night modes. Each of the first four buttons sets up the first
 * slider of the shared object manipulation panel for one property and opens the panel. It then
 * stores that property as the current action on the right menu holder. While the menu is open,
 * LateUpdate reads the gesture deltas every frame, applies them to PC.objLightConfiguration for
 * the current action, and keeps the slider and the stored value in step in both directions. The
 * day/night icon follows UsefullEvents.NightMode while enabled and is refreshed from the stored
 * mode on Open.
 */
using System;
using DG.Tweening;
using OneShot.Extensions;
using RentaRa.Managers;
using Zalnorel.Global;
using Zalnorel.Tools;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class SideMenuAtmosphere : SideMenu
    {
        [Space] [SerializeField] private Button timeButton;
        [SerializeField] private Button orientationButton;
        [SerializeField] private Button luminostyButton;
        [SerializeField] private Button lightPowerButton;
        [SerializeField] private Button dayNightButton;

        [Header("Day night")] [SerializeField] private Image dayNightImage;
        [SerializeField] private Sprite dayIcon;
        [SerializeField] private Sprite nightIcon;
        [SerializeField] private Sprite dayNightIcon;

        /// <summary>
        /// Slider captions and the panel title are looked up in the "Montage" localization table.
        /// </summary>
        private readonly LocalizedStringTable _stringTable =
            new LocalizedStringTable(new TableReference("Montage"));

        /// <summary>
        /// Cached once in Start. Its rightMenuMontageActions value decides which property
        /// LateUpdate edits, and None matches no case, so nothing is edited.
        /// </summary>
        private RightMenuHolderMontage rightMenuHolderMontage;

        /// <summary>
        /// Overwritten by the gesture read at the top of each LateUpdate; only deltaScale is used
        /// by the branches below.
        /// </summary>
        private float deltaRotation;
        private float deltaScale;
        private float deltaHeight;

        private void Start()
        {
            // Start runs once, so MontageManager.Instance and its canvas must already exist when
            // this component starts.
            rightMenuHolderMontage = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage;

            timeButton.onClick.AddListener(() => { OnTimeButtonPressed(); });

            orientationButton.onClick.AddListener(() => { OnOrientationButtonPressed(); });

            luminostyButton.onClick.AddListener(() => { OnLuminostyButtonPressed(); });
            dayNightButton.onClick.AddListener(() => { OnDayNightButtonPressed(); });

            lightPowerButton.onClick.AddListener(() => { OnLightPowerButtonPressed(); });
        }

        private void OnEnable()
        {
            // The subscription only lives while the component is enabled; OnDisable removes the
            // same handler.
            UsefullEvents.NightMode += SetNightMode;
        }

        private void OnDisable()
        {
            UsefullEvents.NightMode -= SetNightMode;
        }

        private void LateUpdate()
        {
            // Nothing is read or written while the menu is closed, so gestures made then leave the
            // lights untouched.
            if (_menuOpened)
            {
                // All three outputs are written on every call, even when no gesture happens.
                PC.In.Zoom_n_drag2V_n_rotate2D(out deltaScale, out deltaHeight, out deltaRotation);
                var objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;

                // On change le temps --------------------
                switch (rightMenuHolderMontage.rightMenuMontageActions)
                {
                    // A non-zero scale gesture shifts the time by ten units per unit of delta and
                    // then moves the slider to match. The second check handles direct slider
                    // drags: whenever the remapped slider value differs from LightTime, the slider
                    // value wins.
                    case RightMenuMontageActions.Time:
                        #region Change de lumiere

                        if (!deltaScale.Equals(0))
                        {
                            var deltaHours = deltaScale * 10;
                            PC.objLightConfiguration.ChangeLightTimeRelative(deltaHours);
                            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objLightConfiguration
                                .LightTime);
                        }

                        if (!PC.objLightConfiguration.LightTime.Equals(objectManipulationPanel.SliderController1
                                .GetRemappedValue()))
                        {
                            PC.objLightConfiguration.ChangeLightTimeAbsolute(objectManipulationPanel.SliderController1
                                .GetRemappedValue());
                        }

                        // Maps the slider range -78..78 to a clock time, using a different slope
                        // on each side of zero: -78 gives -78 × 0.0576923076 + 12 = 7.5, 0 gives
                        // 12, 39 gives 39 × 0.115384616 + 12 = 16.5, and 78 gives 21.
                        var time = PC.objLightConfiguration.LightTime;
                        if (time < 0) time = time * 0.0576923076f + 12f;
                        else time = time * 0.115384616f + 12f;
                        // Truncates to four decimals before hours and minutes are split off.
                        time = Mathf.Floor(time * 10000) / 10000;
                        var hours = Mathf.FloorToInt(time);
                        var minutes = Mathf.FloorToInt((time - hours) * 60);
                        // 7.5 splits into 7 hours and 0.5 × 60 = 30 minutes, shown as "7 h 30";
                        // the minutes are always padded to two digits.
                        objectManipulationPanel.SliderController1.SetTextValue($"{hours} h {minutes:00}");
                        break;

                    #endregion

                    // On change l'azimut --------------------
                    case RightMenuMontageActions.Orientation:

                        #region Change Azimut

                        // The same two-way sync as for time. A gesture turns the azimuth by ten
                        // units per unit of delta within the 0..359 slider range set in
                        // OnOrientationButtonPressed.
                        if (!deltaScale.Equals(0))
                        {
                            PC.objLightConfiguration.ChangeAzimutRelative(deltaScale * 10);
                            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objLightConfiguration.LightAzimut);
                        }

                        if (!PC.objLightConfiguration.LightAzimut
                                .Equals(objectManipulationPanel.SliderController1.GetRemappedValue()))
                        {
                            PC.objLightConfiguration.ChangeAzimutAbsolute(objectManipulationPanel.SliderController1
                                .GetRemappedValue());
                        }

                        break;

                    #endregion

                    // On change la Luminosité envirronementale
                    case RightMenuMontageActions.Luminosty:

                        #region Change luminotité

                        // The gesture is divided by ten here because the luminosity slider only
                        // spans 0..0.9.
                        if (!deltaScale.Equals(0))
                        {
                            PC.objLightConfiguration.ChangeLightLuminosityRelative(deltaScale / 10f);
                            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objLightConfiguration.LightLuminosity);
                        }

                        if (!PC.objLightConfiguration.LightLuminosity.Equals(objectManipulationPanel.SliderController1
                                .GetRemappedValue()))
                        {
                            PC.objLightConfiguration.ChangeLightLuminosityAbsolute(objectManipulationPanel
                                .SliderController1.GetRemappedValue());
                        }

                            // The "0 %" format multiplies by 100, so a luminosity of 0.45 shows as
                            // "45 %".
                            objectManipulationPanel.SliderController1.SetTextValue(
                                PC.objLightConfiguration.LightLuminosity.ToString("0 %"));

                        break;

                    #endregion

                    // on change le power de la lumiere
                    case RightMenuMontageActions.LightPower:

                    #region Change LightPower

                    // There is no relative setter for power, so the new absolute value is built
                    // from the current LightPower plus a tenth of the gesture.
                    if (!deltaScale.Equals(0))
                    {
                        PC.objLightConfiguration.ChangeLightPower(PC.objLightConfiguration.LightPower + deltaScale / 10f);
                        objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objLightConfiguration
                            .LightPower);
                    }

                    if (!PC.objLightConfiguration.LightPower.Equals(objectManipulationPanel.SliderController1
                            .GetRemappedValue()))
                    {
                        PC.objLightConfiguration.ChangeLightPower(objectManipulationPanel.SliderController1
                            .GetRemappedValue());
                    }

                    // The int cast truncates rather than rounds: a power of 12.7 shows as "12%".
                    objectManipulationPanel.SliderController1.SetTextValue(((int)PC.objLightConfiguration.LightPower) +
                                                                           "%");
                    break;

                    #endregion
                }
            }
        }

        #region Open Close

        public override void Open()
        {
            base.Open();
            // Refreshes the icon from the stored mode, since NightMode events fired while this
            // component was disabled were not received.
            SetNightMode(PC.objMontage.GetSM().DayNightMode);
        }

        #endregion

        public Button GetTimeButton() => timeButton;

        public Button GetLuminosityButton() => luminostyButton;

        public Button GetOrientationButton() => orientationButton;

        /// <summary>
        /// Values other than these three leave the current sprite unchanged.
        /// </summary>
        private void SetNightMode(DayNightModeEnum dayNightModeEnum)
        {
            switch (dayNightModeEnum)
            {
                case DayNightModeEnum.Day:
                    dayNightImage.sprite = dayIcon;
                    break;
                case DayNightModeEnum.ModelsNightOnly:
                    dayNightImage.sprite = dayNightIcon;
                    break;
                case DayNightModeEnum.Night:
                    dayNightImage.sprite = nightIcon;
                    break;
            }
        }

        /// <summary>
        /// Clears the current action first, so LateUpdate stops editing any light property while
        /// the mode changes.
        /// </summary>
        private void OnDayNightButtonPressed()
        {
            rightMenuHolderMontage.rightMenuMontageActions = RightMenuMontageActions.None;

            var modes = (DayNightModeEnum[])Enum.GetValues(typeof(DayNightModeEnum));
            // Steps to the next value in enum order, wrapping after the third. If the current mode
            // is at index 2, (2 + 1) % 3 picks index 0; a mode not found gives IndexOf -1, which
            // also lands on index 0.
            var index = (Array.IndexOf(modes, PC.objMontage.GetSM().DayNightMode) + 1) % 3;
            // The event fires before the new mode is stored, so a subscriber reading DayNightMode
            // during the call still sees the previous mode.
            UsefullEvents.FireNightMode(modes[index]);
            PC.objMontage.GetSM().DayNightMode = modes[index];
            SetNightMode(PC.objMontage.GetSM().DayNightMode);
            if (MontageManager.Instance.DisplayAvatar)
            {
                MontageManager.Instance.DisplayAvatar = false;
            }

            MontageManager.Instance.gridControl.ChangeGridVisibility(false);
        }

        private void OnTimeButtonPressed()
        {
            var objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;

            // The -78..78 range matches the piecewise mapping in LateUpdate that turns LightTime
            // into hours and minutes.
            objectManipulationPanel.SliderController1.SetUp(
                _stringTable.TryGetLocalizedValue(StaticStrings.Time),
                new Vector2(-78, 78),
                StaticStrings.Units.degreeUnit, 0, "F2"
                , -1
            );

            // The slider is placed on the current value before the panel opens. Otherwise the
            // first LateUpdate comparison would find a stale slider value and write it over
            // LightTime.
            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objLightConfiguration.LightTime);

            objectManipulationPanel.SetTitleName(_stringTable.TryGetLocalizedValue(StaticStrings.Time));
            objectManipulationPanel.SlidersMode = MenuSlidersMode.One;
            objectManipulationPanel.Open();

            EnableSlideres();

            // Time, orientation and luminosity editing all turn night mode off. Light power,
            // below, turns it on instead.
            if (MontageController.sm
                .NightMode) // On repasse par le mode de lumiere actuel au cas où on était en mode manuel
            {
                UsefullEvents.FireNightMode(false);
                MontageController.sm.NightMode = false;
            }

            if (MontageManager.Instance.DisplayAvatar)
            {
                MontageManager.Instance.DisplayAvatar = false;
            }

            MontageManager.Instance.gridControl.ChangeGridVisibility(false);

            // From here on, LateUpdate routes gestures and slider changes to the light time.
            rightMenuHolderMontage.rightMenuMontageActions = RightMenuMontageActions.Time;
        }


        private void OnOrientationButtonPressed()
        {
            var objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;

            // Whole degrees from 0 to 359, formatted with no decimals.
            objectManipulationPanel.SliderController1.SetUp(
                _stringTable.TryGetLocalizedValue(StaticStrings.Orientation),
                new Vector2(0f, 359f),
                StaticStrings.Units.degreeUnit, 0f, "F0"
                , -1
            );

            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objLightConfiguration.LightAzimut);

            objectManipulationPanel.SetTitleName(_stringTable.TryGetLocalizedValue(StaticStrings.Orientation));
            objectManipulationPanel.SlidersMode = MenuSlidersMode.One;
            objectManipulationPanel.Open();
            EnableSlideres();

            // On repasse par le mode de lumiere actuel au cas où on était en mode manuel
            if (MontageController.sm.NightMode)
            {
                UsefullEvents.FireNightMode(false);
                MontageController.sm.NightMode = false;
            }

            // Only switches the orientation display on; nothing in this class hides it again.
            if (!PC.objLightConfiguration.IsOrientationShown())
                PC.objLightConfiguration.ShowOrientation(true);


            if (MontageManager.Instance.DisplayAvatar)
            {
                MontageManager.Instance.DisplayAvatar = false;
            }

            MontageManager.Instance.gridControl.ChangeGridVisibility(false);

            rightMenuHolderMontage.rightMenuMontageActions = RightMenuMontageActions.Orientation;
        }

        private void OnLightPowerButtonPressed()
        {
            var objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;

            // Power is edited in percentage units from 0 to 254.9, and the text shown in
            // LateUpdate truncates it to a whole number.
            objectManipulationPanel.SliderController1.SetUp(
                _stringTable.TryGetLocalizedValue(StaticStrings.LightPower),
                new Vector2(0f, 254.9f),
                StaticStrings.Units.percentageUnit, 0f, "F2"
                , -1
            );

            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objLightConfiguration.LightPower);

            objectManipulationPanel.SetTitleName(
                _stringTable.TryGetLocalizedValue(StaticStrings.LightPower));
            objectManipulationPanel.SlidersMode = MenuSlidersMode.One;
            objectManipulationPanel.Open();

            EnableSlideres();

            // On passe en mode Nuit
            if (!MontageController.sm.NightMode)
            {
                UsefullEvents.FireNightMode(true);
                MontageController.sm.NightMode = true;
            }

            if (MontageManager.Instance.DisplayAvatar)
            {
                MontageManager.Instance.DisplayAvatar = false;
            }

            MontageManager.Instance.gridControl.ChangeGridVisibility(false);

            // Called before the action is set, so the light ranges list is ready before LateUpdate
            // starts changing power.
            PC.objLightConfiguration.PopulateLightRangesList();

            rightMenuHolderMontage.rightMenuMontageActions = RightMenuMontageActions.LightPower;
        }

        private void OnLuminostyButtonPressed()
        {
            // On repasse par le mode de lumiere actuel au cas où on était en mode manuel
            if (MontageController.sm.NightMode)
            {
                UsefullEvents.FireNightMode(DayNightModeEnum.Day);
                MontageController.sm.NightMode = false;
            }

            var objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;

            objectManipulationPanel.SliderController1.SetUp(
                _stringTable.TryGetLocalizedValue(StaticStrings.Luminosity),
                new Vector2(0, 0.9f),
                StaticStrings.Units.percentageUnit, 0, "F2"
                , -1
            );

            // As for time, the slider is synced to the stored luminosity before opening, so
            // LateUpdate does not overwrite it.
            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objLightConfiguration.LightLuminosity);

            objectManipulationPanel.SetTitleName(_stringTable.TryGetLocalizedValue(StaticStrings.Luminosity));
            objectManipulationPanel.SlidersMode = MenuSlidersMode.One;
            objectManipulationPanel.Open();
            EnableSlideres();

            if (MontageManager.Instance.DisplayAvatar)
            {
                MontageManager.Instance.DisplayAvatar = false;
            }

            MontageManager.Instance.gridControl.ChangeGridVisibility(false);

            rightMenuHolderMontage.rightMenuMontageActions = RightMenuMontageActions.Luminosty;
        }

        /// <summary>
        /// Each editor calls this after opening the shared panel, turning all three slider
        /// controllers back on even though only the first is used here.
        /// </summary>
        private void EnableSlideres()
        {
            var objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;
            // reactive les toggles
            objectManipulationPanel.SliderController1.SetIsActive(true);
            objectManipulationPanel.SliderController2.SetIsActive(true);
            objectManipulationPanel.SliderController3.SetIsActive(true);
        }
    }
}
