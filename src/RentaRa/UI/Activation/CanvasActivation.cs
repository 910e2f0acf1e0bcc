/*
 * Drives the activation screen: fades out the splash screen, then shows the language picker only
 * when no language is saved in PlayerPrefs, and shows the license panel prefilled with the stored
 * login and password. A connect press on that panel starts an activation coroutine. A non-null
 * error key from that coroutine reopens the panel on its error view, and a null key loads the main
 * menu.
 */
using DG.Tweening;
using RentaRa.Managers;
using UnityEngine;

namespace RentaRa.UI.Activation
{
	public class CanvasActivation : MonoBehaviour
	{
		[SerializeField] private LicenseActivationPanel licenseActivationPanel;
		[SerializeField] private ChooseLanguagePanel chooseLanguagePanel;
		[SerializeField] private GameObject splashScreenHolder;

		public ChooseLanguagePanel ChooseLanguagePanel { get => chooseLanguagePanel; }
		public LicenseActivationPanel LicenseActivationPanel { get => licenseActivationPanel; }

		private void Start()
		{
			// The callback treats a null key as success; any other value is passed on as a
			// localization key for the panel's error view.
			licenseActivationPanel.OnConnectButtonPressed += (login, password) => StartCoroutine(UsefulFunctions.Activate(login, password, errorKey =>
			{
				if (errorKey != null) ShowAuthenticationErrorMessage(errorKey);
				else GameManager.Instance.LoadMainMenuSceneFromActivation();
			}));
			System.Action showLicence = () => ShowAuthenticationUI(PlayerPrefs.GetString(UsefullData.k_logIn, ""), PlayerPrefs.GetString(UsefullData.k_password, ""));
			SetSplashScreenState(false);
			// A saved language means the picker has already been completed, so the license panel
			// opens at once; otherwise showLicence waits for the picker's Continue press.
			if (PlayerPrefs.HasKey(StaticStrings.languageSaveId)) showLicence();
			else
			{
				chooseLanguagePanel.OnContinuePressed += showLicence;
				ShowChooseLanguagePanel();
			}
		}

		public void ShowChooseLanguagePanel()
		{
			chooseLanguagePanel.Show();
		}

		public void SetSplashScreenState(bool value)
		{
			if (value)
			{
				this.splashScreenHolder.SetActive(true);
			}
			else
			{
				// Fading out needs a CanvasGroup on the holder, and the holder is deactivated only
				// when the 0.25 s fade completes.
				this.splashScreenHolder.GetComponent<CanvasGroup>().DOFade(0, 0.25f).OnComplete(() => { this.splashScreenHolder.SetActive(false); });
			}
		}

		public void ShowAuthenticationUI(string savedLogin, string savedPassword)
		{
			licenseActivationPanel.Show(savedLogin, savedPassword);
		}

		public void ShowAuthenticationErrorMessage(string messageKey)
		{
			this.licenseActivationPanel.gameObject.SetActive(true);
			this.licenseActivationPanel.ShowErrorHolder(messageKey);
		}

		public void HideAuthenticationUI()
		{
			licenseActivationPanel.Hide();
		}
	}
}
