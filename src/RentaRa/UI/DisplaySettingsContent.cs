/*
 * Builds the resolution and screen-mode choices from SettingsData and from the saved or current
 * screen state. They are applied through Screen.SetResolution only when the apply button is
 * pressed or ApplySettings runs; changing an option only lights up the apply button. The UI scale
 * slider works differently: it saves and applies each change at once through GameManager. The
 * _isIntialized flag links SetUpGraphicsSettings and ApplySettings, which call each other, so that
 * setup runs before the first apply without looping.
 */
using System.Collections.Generic;
using RentaRa.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class DisplaySettingsContent : ToggleTabContent
    {
        [Header("Display")]
        [SerializeField]
        private SliderButton uiScaleSlider;
        [SerializeField]
        private MultiValueSelection resolutionSelection;
        [SerializeField]
        private MultiValueSelection screenModeSelection;

        [Space]
        [SerializeField]
        private MultiValueSelection mobileRenderScaleSelection;

        [Header("Platform settings")]
        [SerializeField]
        private GameObject desktopHolder;
        [SerializeField]
        private GameObject mobileHolder;

        [Header("Buttons")]
        [SerializeField]
        private Button applyButton;
        [SerializeField]
        private CanvasGroup applyButtonCanvasGroup;
        /// <summary>
        /// Set by SetUpGraphicsSettings; it lets ApplySettings build the selections first when it
        /// is called before the tab has ever been enabled.
        /// </summary>
        private bool _isIntialized;

        private void Start()
        {
            uiScaleSlider.Slider.onValueChanged.AddListener((value) =>
            {
                PlayerPrefs.SetFloat(StaticStrings.screenScaleRatioSaveId, value);
                GameManager.Instance.ChangeResolutionScale(value);
            });
            
            applyButton.onClick.AddListener(() => OnApplyButtonPressed());
            
            // Desktop controls are shown and mobile ones hidden, whatever the platform.
            desktopHolder.gameObject.SetActive(true);
            mobileHolder.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // Subscribed on each enable and removed in OnDisable, so the handlers do not stack
            // across repeated enables.
            resolutionSelection.OnValueChanged += OnResultionValueChanged;
            screenModeSelection.OnValueChanged += OnDisplayModeChanged;
            mobileRenderScaleSelection.OnValueChanged += OnMobileRenderScaleValueChanged;
            
            GetSavedValues();
            SetUpGraphicsSettings();

            // Freshly loaded values match what is applied, so the apply button starts dimmed.
            SetApplyButtonState(false);
        }

        private void OnDisable()
        {
            resolutionSelection.OnValueChanged -= OnResultionValueChanged;
            screenModeSelection.OnValueChanged -= OnDisplayModeChanged;
            mobileRenderScaleSelection.OnValueChanged -= OnMobileRenderScaleValueChanged;
        }

        public override void ApplySettings()
        {
            // Before setup has run, SetUpGraphicsSettings builds the selections, sets the flag and
            // calls back into this method for one full pass; the lines below then run again once
            // control returns here.
            if (!_isIntialized)
            {
                SetUpGraphicsSettings();
            }

            // The default UI scale is stored and pushed to GameManager only when no scale has been
            // saved yet; after that the saved slider value is already in effect.
            if (!PlayerPrefs.HasKey(StaticStrings.screenScaleRatioSaveId))
            {
                uiScaleSlider.SetValue(PlayerPrefs.GetFloat(StaticStrings.screenScaleRatioSaveId, 0.565813f));
                PlayerPrefs.SetFloat(StaticStrings.screenScaleRatioSaveId, uiScaleSlider.Slider.value);

                GameManager.Instance.ChangeResolutionScale(uiScaleSlider.Slider.value);
            }

            OnApplyButtonPressed();
        }

        private void OnApplyButtonPressed()
        {
            var size = settingsData.ResolutionData[resolutionSelection.SelectedIndex];
            
            // Selection indices are offset by 2 into FullScreenMode: index 0 gives MaximizedWindow
            // (2) and index 1 gives Windowed (3), matching the two labels set up below.
            Screen.SetResolution(size.x, size.y, (FullScreenMode)screenModeSelection.SelectedIndex+2);
            SetApplyButtonState(false);
            
            // The mode is saved with the same +2 offset, so SetUpGraphicsSettings subtracts 2 when
            // it reads the value back.
            PlayerPrefs.SetInt(StaticStrings.screenModeSaveId, screenModeSelection.SelectedIndex+2);
            PlayerPrefs.SetInt(StaticStrings.screenResolutionSaveId, resolutionSelection.SelectedIndex);
            PlayerPrefs.Save();
        }

        private void GetSavedValues()
        {
            uiScaleSlider.SetValue(PlayerPrefs.GetFloat(StaticStrings.screenScaleRatioSaveId, 0.565813f));
        }

        private void SetUpGraphicsSettings()
        {
            List<string> resolutionOptions= new List<string>();
            
            foreach(var resolution in settingsData.ResolutionData)
            {
                resolutionOptions.Add($"{resolution.x}x{resolution.y}");
            }
            
            int index = 0;
            var currentResolution = new Vector2Int(Screen.width, Screen.height);
            // On a first run the list entry closest to the current screen size is picked;
            // afterwards the saved index is used as it is.
            if (!PlayerPrefs.HasKey(StaticStrings.screenResolutionSaveId))
            {
                index = settingsData.GetNearsIndexToResolution(currentResolution);
            }
            else
            {
                index = PlayerPrefs.GetInt(StaticStrings.screenResolutionSaveId, 0);
            }
            
            resolutionSelection.SetUp(resolutionOptions, index);
            
            
            int screenModeIndex = 1;
            if (!PlayerPrefs.HasKey(StaticStrings.screenModeSaveId))
            {
                screenModeIndex = (int)Screen.fullScreenMode;
            }
            else
            {
                // Reverses the +2 offset: a saved 3 (Windowed) becomes index 1, and the fallback
                // of 3 also gives index 1.
                screenModeIndex = PlayerPrefs.GetInt(StaticStrings.screenModeSaveId, 3) - 2;
            }
            
            screenModeSelection.SetUp(new List<string>()
            {
                "Max windowed",
                "Windowed"
            }, screenModeIndex);
            
            // The flag is set before ApplySettings is called, so that call skips setup instead of
            // recursing.
            _isIntialized = true;
            ApplySettings();
        }

        private void OnResultionValueChanged(int index)
        {
            // Choices are not applied here; the apply button becomes usable so the user can commit
            // them.
            SetApplyButtonState(true);
        }

        private void OnDisplayModeChanged(int index)
        {
            SetApplyButtonState(true);
        }

        private void OnMobileRenderScaleValueChanged(int index)
        {
            SetApplyButtonState(true);
        }

        private void SetApplyButtonState(bool isActive)
        {
            applyButtonCanvasGroup.interactable = isActive;
            applyButtonCanvasGroup.blocksRaycasts = isActive;
            applyButtonCanvasGroup.alpha = isActive ? 1f : 0.45f;
        }

        private float Remap(float In, Vector2 InMinMax, Vector2 OutMinMax)
        {
            return OutMinMax.x + (In - InMinMax.x) * (OutMinMax.y - OutMinMax.x) / (InMinMax.y - InMinMax.x);
        }
    }
}
