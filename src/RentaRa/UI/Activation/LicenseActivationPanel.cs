/*
 * Collects a license number and password and checks that neither is empty. It then forwards both
 * through OnConnectButtonPressed and shows a loading state. A timer coroutine clears that state
 * after 8.5 s and posts a general error if the panel is still active. The panel switches between
 * an input view and an error view, and enabling it or pressing Back returns it to the input view.
 * Every message is resolved by key from the activation localization table.
 */
using System.Collections;
using DG.Tweening;
using Michsky.MUIP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace RentaRa.UI.Activation
{
	public class LicenseActivationPanel : MonoBehaviour
	{
		private readonly LocalizedStringTable _stringTable = new LocalizedStringTable(StaticStrings.Tables.ActivationTable);

		[SerializeField] private GameObject inputContent;
		[SerializeField] private GameObject errorContent;

		[SerializeField] private CanvasGroup canvasGroup;

		[Header("Input Content")]
		[SerializeField] private TMP_InputField licenseNumberInputFiled;
		[SerializeField] private TMP_InputField passwordInputFiled;
		[SerializeField] private Button pastePasswordButton;

		[Space]
		[SerializeField] private TMP_Text errorText;
		[SerializeField] private Button connectButton;
		[SerializeField] private LoadingButton loadingButton;

		[Header("Error Content")]
		[SerializeField] private TMP_Text activationErrorText;
		[SerializeField] private Button backButton;
		[SerializeField] private Button contactUsButton;

		/// <summary>
		/// Receives the license number and password text; it is invoked only after validation
		/// passes.
		/// </summary>
		public System.Action<string, string> OnConnectButtonPressed;

		private void Start()
		{
			this.connectButton.onClick.AddListener(() =>
			{
				this.OnConnectPressed();
			});
			this.contactUsButton.onClick.AddListener(() =>
			{
				Application.OpenURL("https://www.montage-app.example/#contact");
			});
			this.backButton.onClick.AddListener(() =>
			{
				this.ResetView();
			});
		}

		private void OnEnable()
		{
			// Each activation returns to the input view with the message cleared, so an error view
			// shown earlier does not survive a Hide followed by a Show.
			this.ResetView();
		}

		public void Show(string savedLogin = "", string savedPassword = "")
		{
			// Both fields are always overwritten, so the default empty strings clear any earlier
			// input.
			this.licenseNumberInputFiled.text = savedLogin;
			this.passwordInputFiled.text = savedPassword;
			this.canvasGroup.interactable = true;
			this.gameObject.SetActive(true);
		}

		public void Hide()
		{
			this.canvasGroup.interactable = false;
			this.canvasGroup.DOFade(0, 0.25f).OnComplete(() =>
			{
				this.gameObject.SetActive(false);
			});
		}

		public void ShowErrorHolder(string messageKey)
		{
			// The key is resolved in the activation table. The swap hides the inputs until Back or
			// a re-enable calls ResetView.
			this.activationErrorText.text = _stringTable.TryGetLocalizedValue(messageKey);
			this.errorContent.SetActive(true);
			this.inputContent.SetActive(false);
		}

		public void DisableLoadingIcon(string errorMessage)
		{
			errorText.text = errorMessage;
			loadingButton.SetLoading(false, true);
		}

		private void ResetView()
		{
			this.errorText.text = "";
			this.loadingButton.SetLoading(false, true);
			this.errorContent.SetActive(false);
			this.inputContent.SetActive(true);
		}

		private void OnConnectPressed()
		{
			if (this.ValidateInput())
			{
				this.loadingButton.SetLoading(true, true);
				this.errorText.text = _stringTable.TryGetLocalizedValue(StaticStrings.MessagePleaseWait);

				OnConnectButtonPressed?.Invoke(this.licenseNumberInputFiled.text, this.passwordInputFiled.text);
				// A timer starts for each accepted press and nothing here stops it, so the loading
				// state is cleared 8.5 s later whatever reply arrives.
				StartCoroutine(this.WaitToShowTimeOut());
			}
		}

		private IEnumerator WaitToShowTimeOut(float waitTime = 8.5f)
		{
			yield return new WaitForSeconds(waitTime);
			this.loadingButton.SetLoading(false, true);
			// The general error text is written only while the panel is active in the hierarchy.
			if (gameObject.activeInHierarchy) errorText.text = _stringTable.TryGetLocalizedValue(StaticStrings.LoginGeneralError);
		}

		private bool ValidateInput()
		{
			// The license number is checked first, so when both fields are empty only the license
			// prompt appears.
			if (string.IsNullOrEmpty(this.licenseNumberInputFiled.text))
			{
				this.errorText.text = _stringTable.TryGetLocalizedValue(StaticStrings.MessagePleaseEnterLicenseNumber);
				return false;
			}
			else if (string.IsNullOrEmpty(this.passwordInputFiled.text))
			{
				this.errorText.text = _stringTable.TryGetLocalizedValue(StaticStrings.MessagePleaseEnterPassword);
				return false;
			}

			// Clears an earlier validation message before the caller replaces it with the
			// please-wait text.
			this.errorText.text = "";
			return true;
		}
	}
}
