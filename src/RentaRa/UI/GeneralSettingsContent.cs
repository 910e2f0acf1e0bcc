/*
 * Maps an auto-save interval choice to a number of minutes through AutoSaveMinutes, pushes that
 * value to GameManager and stores the chosen index in PlayerPrefs. GetSavedValues fills the
 * selection each time the tab is enabled, and ApplySettings repeats the same lookup without
 * touching the UI.
 */
using System.Collections.Generic;
using RentaRa.Managers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace RentaRa.UI
{
    public class GeneralSettingsContent : ToggleTabContent
    {
        [Header("AutoSave")]
        [SerializeField]
        private MultiValueSelection autoSaveIntervalSelection;

        private readonly LocalizedStringTable _stringTable = new LocalizedStringTable(new TableReference("MainMenu"));
        // Minutes of each entry of the list below (1 mn, 2 mn, 5 mn, 10 mn, Never)
        private static readonly float[] AutoSaveMinutes = { 1f, 2f, 5f, 10f, float.PositiveInfinity };
        private void OnEnable()
        {
            autoSaveIntervalSelection.OnValueChanged += OnAutoSaveIntervalValueChanged;
            
            GetSavedValues();
        }

        private void OnDisable()
        {
            autoSaveIntervalSelection.OnValueChanged -= OnAutoSaveIntervalValueChanged;
        }

        private void OnAutoSaveIntervalValueChanged(int index)
        {
            // The index goes straight into AutoSaveMinutes, so the five labels below must stay in
            // the same order as that array; the last, localized label gives PositiveInfinity.
            GameManager.Instance.minutesToCallAutoSave = AutoSaveMinutes[index];
            
            PlayerPrefs.SetInt(StaticStrings.autoSaveIntervalSaveId, index);
            PlayerPrefs.Save();
        }

        private void GetSavedValues()
        {
            int index = 1;
            
            // With nothing saved, the third entry is picked: index 2 gives 5 minutes.
            if (!PlayerPrefs.HasKey(StaticStrings.autoSaveIntervalSaveId))
            {
                index = 2;
            }
            else
            {
                index = PlayerPrefs.GetInt(StaticStrings.autoSaveIntervalSaveId, 1);
            }
            
            autoSaveIntervalSelection.SetUp(new List<string>()
            {
                "1 mn",
                "2 mn",
                "5 mn",
                "10 mn",
                $"{_stringTable.TryGetLocalizedValue(StaticStrings.HeaderNever)}"
            }, index);
        }

        public override void ApplySettings()
        {
            int index = 1;
            
            if (!PlayerPrefs.HasKey(StaticStrings.autoSaveIntervalSaveId))
            {
                index = 2;
            }
            else
            {
                index = PlayerPrefs.GetInt(StaticStrings.autoSaveIntervalSaveId, 1);
            }
            
            // Uses the same default as GetSavedValues, so with no saved key GameManager gets 5
            // minutes.
            GameManager.Instance.minutesToCallAutoSave = AutoSaveMinutes[index];
        }
    }
}
