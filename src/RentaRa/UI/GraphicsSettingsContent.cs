/*
 * Handles shadow quality, vSync and anti-aliasing choices. Each is kept as an index into a fixed
 * label list and turned into QualitySettings values by the Change methods. On enable the indices
 * come from PlayerPrefs or, on a first run, from the value of GetQualityLevelForiPad and the
 * current QualitySettings; edits only enable the apply button. Applying writes all three settings
 * to QualitySettings and to PlayerPrefs, and from then on the saved keys are read instead of the
 * first-run defaults.
 */
using System.Collections.Generic;
using RentaRa.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class GraphicsSettingsContent : ToggleTabContent
    {
        [Header("Graphics")]
        [SerializeField]
        private MultiValueSelection shadowQualitySelection;
        [SerializeField]
        private MultiValueSelection vSyncSelection;
        [SerializeField]
        private MultiValueSelection antiAliasingSelection;

        [Header("Buttons")]
        [SerializeField]
        private Button applyButton;
        [SerializeField]
        private CanvasGroup applyButtonCanvasGroup;

        /// <summary>
        /// Mirrors of the selections' indices, updated by the change handlers and by
        /// GetSavedValues.
        /// </summary>
        private int shadowIndex;
        private int vsyncIndex;
        private int antiAliasingIndex;

        private void Start()
        {
            applyButton.onClick.AddListener(() => OnApplyButtonPressed());
        }

        private void OnEnable()
        {
            shadowQualitySelection.OnValueChanged += OnShadowValueChanged;
            vSyncSelection.OnValueChanged += OnVSuncValueChanged;
            antiAliasingSelection.OnValueChanged += OnAntiAliasingValueChanged;
            
            GetSavedValues();

            SetApplyButtonState(false);
        }

        private void OnDisable()
        {
            shadowQualitySelection.OnValueChanged -= OnShadowValueChanged;
            vSyncSelection.OnValueChanged -= OnVSuncValueChanged;
            antiAliasingSelection.OnValueChanged -= OnAntiAliasingValueChanged;
        }

        private void OnApplyButtonPressed()
        {
            SetApplyButtonState(false);

            ChangeShadowQuality(shadowQualitySelection.SelectedIndex);
            ChangeVSyncSetting(vSyncSelection.SelectedIndex);
            ChangeAntiAliasing(antiAliasingSelection.SelectedIndex);
            
            // These are saved as selection indices, not as QualitySettings values; GetSavedValues
            // feeds them straight back into SetUp.
            PlayerPrefs.SetInt(StaticStrings.shadowQualitySaveId, shadowQualitySelection.SelectedIndex);
            PlayerPrefs.SetInt(StaticStrings.vSyncSaveId, vSyncSelection.SelectedIndex);
            PlayerPrefs.SetInt(StaticStrings.antiAliasingSaveId, antiAliasingSelection.SelectedIndex);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// While there is nothing to apply, the button is dimmed to 0.45 alpha with input and
        /// raycasts turned off.
        /// </summary>
        private void SetApplyButtonState(bool isActive)
        {
            applyButtonCanvasGroup.interactable = isActive;
            applyButtonCanvasGroup.blocksRaycasts = isActive;
            applyButtonCanvasGroup.alpha = isActive ? 1f : 0.45f;
        }

        public override void ApplySettings()
        {
            Debug.Log("Applying graphic settings");
            // Reloading first and then running the apply path puts the stored or first-run
            // defaults into effect and saves them.
            GetSavedValues();

            OnApplyButtonPressed();
        }

        private void GetSavedValues()
        {
            if (PlayerPrefs.HasKey(StaticStrings.shadowQualitySaveId))
            {
                shadowIndex = PlayerPrefs.GetInt(StaticStrings.shadowQualitySaveId);
            }
            else
            {
               int qualityLevel = GetQualityLevelForiPad();
               // The first-run shadow default depends on the level: 5 or below gives Off and 6 to
               // 8 gives Low, both applied at once; 9 and above keep the current shadows.
               if (qualityLevel <= 5)
               {
                   shadowIndex = 0;
                   ChangeShadowQuality(0);
               }
               else if (qualityLevel < 9)
               {
                   shadowIndex = 1;
                   ChangeShadowQuality(1);
               }
               else
               {
                   // ShadowResolution counts from Low = 0, while index 0 here is Off, so adding 1
                   // lines them up: Medium (1) becomes index 2, "Medium".
                   shadowIndex = (int)QualitySettings.shadowResolution+1;
               }
            }

            if (PlayerPrefs.HasKey(StaticStrings.vSyncSaveId))
            {
                vsyncIndex = PlayerPrefs.GetInt(StaticStrings.vSyncSaveId);
            }
            else
            {
                // Below 7, vSync defaults to Off; otherwise the current vSyncCount is used as the
                // index.
                if (GetQualityLevelForiPad() < 7)
                {
                    vsyncIndex = 0;
                }
                else
                {
                    vsyncIndex = QualitySettings.vSyncCount;
                }
            }

            if (PlayerPrefs.HasKey(StaticStrings.antiAliasingSaveId))
            {
                antiAliasingIndex = PlayerPrefs.GetInt(StaticStrings.antiAliasingSaveId);
            }
            else
            {
                // Below 8, anti-aliasing defaults to Off; otherwise the current sample count is
                // turned back into an index.
                if (GetQualityLevelForiPad() < 8)
                {
                    antiAliasingIndex = 0;
                }
                else
                {
                    antiAliasingIndex = GetAntiAliasingValue();
                }
            }

            
            // The label order must match the case numbers in ChangeShadowQuality, since only
            // indices are stored.
            shadowQualitySelection.SetUp(new List<string>()
            {
                "Off",
                "Low",
                "Medium",
                "High",
                "Ultra"
            }, shadowIndex);

            vSyncSelection.SetUp(new List<string>()
            {
                "Off",
                "On"
            }, vsyncIndex);
            
            antiAliasingSelection.SetUp(new List<string>()
            {
                "Off",
                "2x",
                "4x",
                "8x"
            }, antiAliasingIndex);
        }

        /// <summary>
        /// Only the mirrored index changes; QualitySettings stays as it is until apply.
        /// </summary>
        private void OnShadowValueChanged(int index)
        {
            shadowIndex = index;
            SetApplyButtonState(true);
        }

        private void OnVSuncValueChanged(int index)
        {
            vsyncIndex = index;
            SetApplyButtonState(true);
        }

        private void OnAntiAliasingValueChanged(int index)
        {
            antiAliasingIndex = index;
            SetApplyButtonState(true);
        }
        
        private void ChangeShadowQuality(int index)
        {
            // Off turns shadows off entirely and Low allows hard shadows only; the higher levels
            // allow all shadows and raise the shadow map resolution. An index outside 0 to 4
            // changes nothing.
            switch (index)
            {
                case 0:
                    QualitySettings.shadows = ShadowQuality.Disable;
                    break;
                case 1:
                    QualitySettings.shadows = ShadowQuality.HardOnly;
                    QualitySettings.shadowResolution = ShadowResolution.Low;
                    break;
                case 2:
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.Medium;
                    break;
                case 3:
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.High;
                    break;
                case 4:
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                    break;
            }
        }

        private void ChangeVSyncSetting(int index)
        {
            // Index 1 waits for one vertical blank per frame; any index other than 0 or 1 leaves
            // vSyncCount unchanged.
            switch (index)
            {
                case 0:
                    QualitySettings.vSyncCount = 0;
                    break;
                case 1:
                    QualitySettings.vSyncCount = 1;
                    break;
            }
        }

        public void ChangeAntiAliasing(int index)
        {
            // Index n maps to 2 to the power n samples, with 0 meaning off: index 2 gives 4
            // samples. Indices past 3 are ignored.
            switch (index)
            {
                case 0:
                    QualitySettings.antiAliasing = 0;
                    break;
                case 1:
                    QualitySettings.antiAliasing = 2;
                    break;
                case 2:
                    QualitySettings.antiAliasing = 4;
                    break;
                case 3:
                    QualitySettings.antiAliasing = 8;
                    break;
            }
        }

        private int GetAntiAliasingValue()
        {
            int level = QualitySettings.antiAliasing;

            // Reverses ChangeAntiAliasing; any sample count other than 0, 2, 4 or 8 falls back to
            // index 0 (Off).
            switch (level)
            {
                case 0:
                    return 0;
                case 2:
                    return 1;
                case 4:
                    return 2;
                case 8:
                    return 3;
                default:
                    return 0;
            }
        }
    }
}
