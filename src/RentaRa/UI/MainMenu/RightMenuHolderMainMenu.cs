using System.IO;
using DG.Tweening;
using Michsky.MUIP;
using NativeGalleryNamespace;
using RentaRa.Managers;
using RentaRa.Scriptables;
using RentaRa.UI.Montage;
using Zalnorel.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;

namespace RentaRa.UI.MainMenu
{
	public class RightMenuHolderMainMenu : MonoBehaviour
	{
		private readonly LocalizedStringTable _stringTable = new LocalizedStringTable(StaticStrings.Tables.MainMenuTable);

		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private RectTransform rectTransform;
		[SerializeField] private UISettings uISettings;
		[SerializeField] private SideMenuScroll sideMenuScroll;

		[Header("Main Buttons")]
		[SerializeField] private Button continueButton;
		[SerializeField] public Button newButton;
		[SerializeField] private Button fileButton;
		[SerializeField] public Button tutorialButton;
		[SerializeField] private Button optionsButton;
		[SerializeField] private Button messageButton;
		[SerializeField] private Button licenceButton;
		[SerializeField] private Button contactUsButton;
		[SerializeField] private Button exitButton;

		[Header("New SideMenu")]
		[SerializeField] private SideMenu newSideMenu;
		[SerializeField] private Button loadPictureButton;
		[SerializeField] private Button libraryButton;
		[SerializeField] private Button takePhotoButton;

		[Header("File SideMenu")]
		[SerializeField] private SideMenu fileSideMenu;

		[Header("Message SideMenu")]
		[SerializeField] private SideMenu messageSideMenu;
		[SerializeField] private Button informationButton;
		[SerializeField] private Button updateNotesButton;

		[Header("License SideMenu")]
		[SerializeField] private SideMenu licenseSideMenu;
		[SerializeField] private TMP_Text remainingDaysText;
		[SerializeField] private Button licenseDetailsButton;
		[SerializeField] private Button changeLicenseButton;
		[SerializeField] private Button deactivateButton;

		private SideMenu _openedSideMenu;

		private void Start()
		{
			newButton.onClick.AddListener(() =>
			{
				this.OpenSideMenu(this.newSideMenu);
			});
			fileButton.onClick.AddListener(() =>
			{
				this.OpenSideMenu(this.fileSideMenu);
			});
			tutorialButton.onClick.AddListener(() =>
			{
				this.CloseOpenedSideMenu();
				ModalsManager.Instance.ShowYesNoModal(_stringTable.TryGetLocalizedValue(StaticStrings.MessageWelcome), _stringTable.TryGetLocalizedValue(StaticStrings.MessageAskStartTutorial), () => { GameManager.Instance.OnTutorialButtonPressed(); }, null);
			});
			optionsButton.onClick.AddListener(() =>
			{
				this.CloseOpenedSideMenu();
				ModalsManager.Instance.ShowModalType(ModalType.SettingsModal);
			});
			messageButton.onClick.AddListener(() =>
			{
				this.OpenSideMenu(this.messageSideMenu);
			});
			licenceButton.onClick.AddListener(() =>
			{
				this.OpenSideMenu(this.licenseSideMenu);
			});
			contactUsButton.onClick.AddListener(() =>
			{
				this.CloseOpenedSideMenu();
				Application.OpenURL("https://www.montage-app.example/#contact");
			});
			this.exitButton.onClick.AddListener(() =>
			{
				this.CloseOpenedSideMenu();
				GameManager.Instance.InExitRequest = true;
				ModalsManager.Instance.ShowConfirmCancelModal(_stringTable.TryGetLocalizedValue(StaticStrings.ButtonExit), _stringTable.TryGetLocalizedValue(StaticStrings.MessageAreYouSureExit), delegate
				{
					Debug.Log("Calling Deacivate");
					StartCoroutine(UsefulFunctions.Deactivate(true, false));
				}, delegate
				{
					GameManager.Instance.InExitRequest = false;
				});
			});
			this.NewSideMenu();
			this.LiscenseSideMenu();
			this.MessageSideMenu();
			continueButton.onClick.AddListener(() =>
			{
				GameManager.Instance.LoadAutoSaveFile();
			});
		}

		public void Show()
		{
			this.canvasGroup.alpha = 0f;
			this.rectTransform.anchoredPosition = new Vector2(this.rectTransform.sizeDelta.x, this.rectTransform.anchoredPosition.y);
			base.gameObject.SetActive(true);
			this.canvasGroup.DOFade(1f, this.uISettings.AnimeTime).OnComplete(delegate
			{
				this.canvasGroup.interactable = true;
			});
			this.rectTransform.DOAnchorPosX(0, this.uISettings.AnimeTime);
		}

		public void Hide()
		{
			this.canvasGroup.DOKill();
			this.canvasGroup.interactable = false;
			this.rectTransform.anchoredPosition = new Vector2(0f, this.rectTransform.anchoredPosition.y);
			this.rectTransform.DOAnchorPosX(this.rectTransform.sizeDelta.x, this.uISettings.AnimeTime);
			this.canvasGroup.DOFade(0f, this.uISettings.AnimeTime);
		}

		private void NewSideMenu()
		{
			this.libraryButton.onClick.AddListener(delegate { ModalsManager.Instance.ShowModalType(ModalType.PickLibraryPhotoModal); });
			this.loadPictureButton.onClick.AddListener(this.OpenFile);

			this.takePhotoButton.gameObject.SetActive(false);
			this.newSideMenu.RefreshSizes();
		}

		private void LiscenseSideMenu()
		{
			int licenseDays = Zalnorel.Global.PC.LicenceDateRestDays;

			string licenceMessage = (licenseDays >= 0 ? licenseDays.ToString() : "---") + " " + _stringTable.TryGetLocalizedValue(StaticStrings.MessageRemainingDays);

			if (licenseDays == 0)
			{
				licenceMessage = _stringTable.TryGetLocalizedValue(StaticStrings.MessageExpiresToday);
			}
			else if (licenseDays < 0)
			{
				licenceMessage = _stringTable.TryGetLocalizedValue(StaticStrings.MessageExpired);
			}

			if (GameManager.Instance.UnlimitedLicence)
				licenceMessage = _stringTable.TryGetLocalizedValue(StaticStrings.MessageUnlimitedLicense);

			remainingDaysText.text = licenceMessage;

			licenseDetailsButton.onClick.AddListener(() =>
			{
				ModalsManager.Instance.ShowInfoModal(
						_stringTable.TryGetLocalizedValue(StaticStrings.LicenseKey),
						"Oneshot 3D \n " +
						"License " + PlayerPrefs.GetString(UsefullData.k_logIn) + " \n " +
						"v3.0.5" + "    " + "Build: " + "07.08.2025",
						null,
						TMPro.TextAlignmentOptions.Center);
			});

			changeLicenseButton.onClick.AddListener(() =>
			{
				Debug.Log("Change license pressed");
				StartCoroutine(UsefulFunctions.Deactivate(false, false));
				PlayerPrefs.SetString(UsefullData.k_lastLogIn, PlayerPrefs.GetString(UsefullData.k_logIn));
				PlayerPrefs.SetString(UsefullData.k_lastPassword, PlayerPrefs.GetString(UsefullData.k_password));
				PlayerPrefs.DeleteKey(UsefullData.k_logIn);
				PlayerPrefs.DeleteKey(UsefullData.k_password);
				GameManager.Instance.LoadActivationScene();
			});

			deactivateButton.onClick.AddListener(() =>
			{
				ModalsManager.Instance.ShowConfirmCancelModal(_stringTable.TryGetLocalizedValue(StaticStrings.ButtonDeactivate), _stringTable.TryGetLocalizedValue(StaticStrings.MessageDeactivateConfirmation), () =>
				{
					StartCoroutine(UsefulFunctions.Deactivate(false, false));
				}, null);
			});
		}

		private void MessageSideMenu()
		{
			informationButton.onClick.AddListener(() =>
			{
				var info = MainMenuManager.Instance.GetInformation();
				ModalsManager.Instance.ShowInfoModal(
						_stringTable.TryGetLocalizedValue(StaticStrings.InformationKey),
						(string.IsNullOrEmpty(info)) ? _stringTable.TryGetLocalizedValue(StaticStrings.MessageNoInformation) : info,
						null,
						TMPro.TextAlignmentOptions.Center);
			});

			updateNotesButton.onClick.AddListener(() =>
			{
				var info = MainMenuManager.Instance.GetUpdateNotes();
				Debug.Log(info);
				ModalsManager.Instance.ShowInfoModal(
						_stringTable.TryGetLocalizedValue(StaticStrings.UpdateNotesKey),
						(string.IsNullOrEmpty(info)) ? _stringTable.TryGetLocalizedValue(StaticStrings.MessageNoUpdateNotes) : info, null, TMPro.TextAlignmentOptions.Left);
			});
		}

		private void OpenSideMenu(SideMenu sideMenu)
		{
			if (this._openedSideMenu == sideMenu)
			{
				this.CloseOpenedSideMenu();
				return;
			}

			this.CloseOpenedSideMenu();
			sideMenu.Open();
			this._openedSideMenu = sideMenu;

			this.sideMenuScroll.MenuOpened();
		}

		private void CloseOpenedSideMenu()
		{
			if (this._openedSideMenu != null)
			{
				this._openedSideMenu.Close();
				this._openedSideMenu = null;
			}
			this.sideMenuScroll.MenuClosed();
		}

		private void OpenFile()
		{
			string[] filterExtension = { "jpg", "jpeg", "png", "*" };
			string path = "";
#if UNITY_STANDALONE_OSX
			path = NativePanels.OpenFileDialog(filterExtension);
#else
			path = NativePanels.OpenFileDialog(filterExtension);
#endif
			DbgTools.Log("RightMenuHolderMainMenu.LoadImage", path);

			if (string.IsNullOrEmpty(path))
			{
				Debug.Log("Didn't choose image.");
				return;
			}

			GameManager.Instance.LoadMontageSceneFromPath(path);
		}

		private void PickImageGallery()
		{
			if (NativeGallery.IsMediaPickerBusy())
				return;

			NativeGallery.Permission permission = NativeGallery.GetImageFromGallery((path) =>
			{
				Debug.Log("Picked Image path: " + path);

				if (path != null)
				{
					if (string.IsNullOrEmpty(path))
					{
						Debug.Log("Didn't choose image.");
						return;
					}

					GameManager.Instance.LoadMontageSceneFromPath(path);

					DbgTools.Log("RightMenuHolderMainMenu.OpenFile", path);
				}
			}, "", "image/*");

			Debug.Log("Permission result: " + permission);
		}

		private void CaptureFromCamera()
		{
		}
	}
}
