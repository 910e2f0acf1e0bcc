/*
 * Lets the user pick one of five languages with toggles. Turning a toggle on switches the Unity
 * Localization locale, stores the code in PlayerPrefs, and reloads both the matching text file and
 * the library items. Pressing Continue notifies the OnContinuePressed subscribers and fades the
 * panel out. If no language was ever chosen, it also saves English as the default.
 */
using DG.Tweening;
using RentaRa.Managers;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace RentaRa.UI.Activation
{
	public class ChooseLanguagePanel : MonoBehaviour
	{
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private Button continueButton;

		[Space]
		[SerializeField] private Toggle englishToggle;
		[SerializeField] private Toggle frenchToggle;
		[SerializeField] private Toggle germanToggle;
		[SerializeField] private Toggle italianToggle;
		[SerializeField] private Toggle spanishToggle;

		/// <summary>
		/// Raised before the panel hides and before the default language is written, so subscribers
		/// run while PlayerPrefs still lacks the language key if no toggle was used.
		/// </summary>
		public System.Action OnContinuePressed;

		private void Start()
		{
			continueButton.onClick.AddListener(() =>
			{
				OnContinuePressed?.Invoke();
				this.Hide();
				if (!PlayerPrefs.HasKey(StaticStrings.languageSaveId))
				{
					PlayerPrefs.SetString(StaticStrings.languageSaveId, "en");
					PlayerPrefs.Save();
				}
			});

			// The toggles are set from the saved code before their listeners are added, so this
			// first selection does not call changeLocale. An unknown code matches no case and
			// leaves the toggles as they were authored.
			switch (PlayerPrefs.GetString(StaticStrings.languageSaveId, "en"))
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
				default:
					break;
			}
			englishToggle.onValueChanged.AddListener(value =>
			{
				if (value)
				{
					changeLocale("en");
				}
			});
			frenchToggle.onValueChanged.AddListener(value =>
			{
				if (value)
				{
					changeLocale("fr");
				}
			});
			germanToggle.onValueChanged.AddListener(value =>
			{
				if (value)
				{
					changeLocale("de");
				}
			});
			italianToggle.onValueChanged.AddListener(value =>
			{
				if (value)
				{
					changeLocale("it");
				}
			});
			spanishToggle.onValueChanged.AddListener(value =>
			{
				if (value)
				{
					changeLocale("sp");
				}
			});
		}

		public void Show()
		{
			// Killing the running fade keeps a pending Hide from finishing and deactivating the
			// object after Show has run.
			canvasGroup.DOKill();
			canvasGroup.alpha = 1f;
			canvasGroup.interactable = true;
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			canvasGroup.interactable = false;
			// The panel is made non-interactable first so it takes no clicks during the 0.25 s
			// fade.
			canvasGroup.DOFade(0, 0.25f).OnComplete(() =>
			{
				gameObject.SetActive(false);
			});
		}

		internal static void changeLocale(string localeIdentifier)
		{
			// The stored code "sp" is looked up as the "es" locale; PlayerPrefs and the text file
			// name keep "sp". For example, the Spanish toggle gives GetLocale("es") and then loads
			// strings_sp.
			var newIdentifier = localeIdentifier == "sp" ? "es" : localeIdentifier;
			LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(newIdentifier);
			// The same code is written under both the literal "language" key and languageSaveId.
			PlayerPrefs.SetString("language", localeIdentifier);
			PlayerPrefs.SetString(StaticStrings.languageSaveId, localeIdentifier);
			PlayerPrefs.Save();
			// A code outside the five listed loads no text file but still reloads the library
			// items.
			if (localeIdentifier == "en")
			{
				TextManager.LoadLanguage("strings_en");
			}
			else if (localeIdentifier == "fr")
			{
				TextManager.LoadLanguage("strings_fr");
			}
			else if (localeIdentifier == "sp")
			{
				TextManager.LoadLanguage("strings_sp");
			}
			else if (localeIdentifier == "it")
			{
				TextManager.LoadLanguage("strings_it");
			}
			else if (localeIdentifier == "de")
			{
				TextManager.LoadLanguage("strings_de");
			}
			GameManager.Instance.ObjLibManager.ReloadLibraryItems();
		}
	}
}
