/*
 * Offers five toggles, one per language, each switching the game's locale when it turns on.
 * ChangeLocale sets the Unity Localization locale, saves the short identifier, loads the matching
 * TextManager string file and asks the object library to reload its items, so both text systems
 * and the library entries follow the new language.
 */
using RentaRa.Managers;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class LanguageSettingsContent : ToggleTabContent
    {
        [Header("Language")]
        [SerializeField]
        private Toggle englishToggle;
        [SerializeField]
        private Toggle frenchToggle;
        [SerializeField]
        private Toggle germanToggle;
        [SerializeField]
        private Toggle italianToggle;
        [SerializeField]
        private Toggle spanishToggle;

        private void Start()
        {
            // The saved toggle is restored before any listener is attached, so it does not run
            // ChangeLocale again at startup.
            GetSavedValue();
            
            englishToggle.onValueChanged.AddListener((value) => 
            {
                // Only the turn-on event reacts; a toggle going off does nothing.
                if (value) ChangeLocale("en");
            });
            
            frenchToggle.onValueChanged.AddListener((value) => 
            {
                if (value) ChangeLocale("fr");
            });
            
            germanToggle.onValueChanged.AddListener((value) => 
            {
                if (value) ChangeLocale("de");
            });
            
            italianToggle.onValueChanged.AddListener((value) => 
            {
                if (value) ChangeLocale("it");
            });
            
            spanishToggle.onValueChanged.AddListener((value) => 
            {
                // Spanish is stored as "sp"; ChangeLocale maps it to "es" for the locale lookup.
                if (value) ChangeLocale("sp");
            });
        }

        private void GetSavedValue()
        {
            // With nothing saved, English is chosen; an identifier that matches no case leaves
            // every toggle as it was.
            var localizationId = PlayerPrefs.GetString(StaticStrings.languageSaveId, "en");
            
            switch (localizationId)
            {
                case "en":
                    englishToggle.isOn = true;
                    break;
                case "fr":
                    frenchToggle.isOn = true;
                    break;
                case "de":
                    germanToggle.isOn = true;
                    break;
                case "it":
                    italianToggle.isOn = true;
                    break;
                case "sp":
                    spanishToggle.isOn = true;
                    break;
            }
        }

        internal static void ChangeLocale(string localeIdentifier)
        {
            // Example: "sp" becomes "es", so GetLocale finds the Spanish locale while PlayerPrefs
            // keep "sp".
            string realLocalizedIdentifier = localeIdentifier == "sp"
                ? "es"
                : localeIdentifier;
            
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(realLocalizedIdentifier);
            // The identifier is written under a literal "language" key as well as under
            // languageSaveId, which is the key GetSavedValue reads.
            PlayerPrefs.SetString("language", localeIdentifier);
            PlayerPrefs.SetString(StaticStrings.languageSaveId, localeIdentifier);
            PlayerPrefs.Save();

            // Switches on the mapped identifier, so Spanish arrives as "es" yet loads
            // "strings_sp"; an unknown identifier loads no file.
            switch (realLocalizedIdentifier)
            {
                case "en":
                    TextManager.LoadLanguage("strings_en");
                    break;
                case "fr":
                    TextManager.LoadLanguage("strings_fr");
                    break;
                case "es":
                    TextManager.LoadLanguage("strings_sp");
                    break;
                case "it":
                    TextManager.LoadLanguage("strings_it");
                    break;
                case "de":
                    TextManager.LoadLanguage("strings_de");
                    break;
            }
            
            GameManager.Instance.ObjLibManager.ReloadLibraryItems();
        }
        
        
    }
}
