/*
 * A settings window with five tab toggles; OnTabSelected shows one ToggleTabContent panel at a
 * time. ApplySettings asks every panel in turn to apply its values, and disabling the modal
 * flushes PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RentaRa.UI
{
    public class SettingsModal : ModalBase
    {
        #region Private Fields
        
        [Header("Settings Tabs")]
        [SerializeField]
        private Toggle displayToggle;
        [SerializeField]
        private ToggleTabContent displayContent;
        
        [Space]
        [SerializeField]
        private Toggle graphicsToggle;
        [SerializeField]
        private ToggleTabContent graphicsContent;
        
        [Space]
        [SerializeField]
        private Toggle languageToggle;
        [SerializeField]
        private ToggleTabContent languageContent;
        
        [Space]
        [SerializeField]
        private Toggle audioToggle;
        [SerializeField]
        private ToggleTabContent audioContent;
        
        [Space]
        [SerializeField]
        private Toggle generalToggle;
        [SerializeField]
        private ToggleTabContent generalContent;
        
        [Header("Version text")]
        [SerializeField]
        private TMP_Text versionNumberText;
        
        /// <summary>
        /// The panel currently shown; OnTabSelected compares it by reference to skip reselecting
        /// the same tab.
        /// </summary>
        private ToggleTabContent selectedTabContent;
        #endregion

        #region Unity Methods

        protected override void Start()
        {
            base.Start();

            SetupTabActions();

            versionNumberText.text = $"V {Application.version}";
        }

        #endregion

        #region Private Methods

        private void SetupTabActions()
        {
            // The listeners ignore the toggle value, so turning a tab off also calls
            // OnTabSelected; for the tab already shown that call returns early and changes
            // nothing.
            displayToggle.onValueChanged.AddListener((value) =>
            {
                OnTabSelected(displayContent);
            });
            
            graphicsToggle.onValueChanged.AddListener((value) =>
            {
                OnTabSelected(graphicsContent);
            });
            
            generalToggle.onValueChanged.AddListener((value) =>
            {
                OnTabSelected(generalContent);
            });
            
            languageToggle.onValueChanged.AddListener((value) =>
            {
                OnTabSelected(languageContent);
            });
            
            audioToggle.onValueChanged.AddListener((value) =>
            {
                OnTabSelected(audioContent);
            });
            // The display panel counts as shown from the start, so selecting it first does nothing
            // and choosing any other tab hides it.
            selectedTabContent = displayContent;
        }
        #endregion
        /// <summary>
        /// The display, graphics and general panels read their values from PlayerPrefs here, so
        /// those settings take effect even if their tabs were never opened.
        /// </summary>
        public void ApplySettings()
        {
            Debug.Log("Applying settings");
            // We gather all settings tab and tell them to apply settings
            displayContent.ApplySettings();
            graphicsContent.ApplySettings();
            generalContent.ApplySettings();
            languageContent.ApplySettings();
            audioContent.ApplySettings();
        }
        
        private void OnDisable()
        {
            // Writes pending PlayerPrefs changes, such as the audio slider values stored without a
            // Save call.
            PlayerPrefs.Save();
        }
        
        #region Private Methods
        private void OnTabSelected(ToggleTabContent newTab)
        {
            if (selectedTabContent == newTab)
            {
                return;
            }
            
            
            // The current tab content will be shown by the toggle only when this reference has changed
            if (selectedTabContent != null)
            {
                selectedTabContent.Hide();
            }
            
            // Update the current selected tab
            selectedTabContent = newTab;
            selectedTabContent.Show();
        }
        #endregion
    }
}
