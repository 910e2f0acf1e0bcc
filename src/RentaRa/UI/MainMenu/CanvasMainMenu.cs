/*
 * Hosts the main menu canvas pieces. It keeps the right-hand menu and the tips bar hidden until
 * ShowMainMenu reveals them and hides the loading bar. It shows the company logo whenever
 * UsefullData reports one, and asks first-time users whether to start the tutorial.
 */
using RentaRa.Managers;
using RentaRa.UI.Additional;
using RentaRa.UI.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace RentaRa.UI.MainMenu
{
    public class CanvasMainMenu : MonoBehaviour
    {
        [SerializeField]
        private BottomTipsMessageBar bottomTipsMessageBar;
        [SerializeField]
        private RightMenuHolderMainMenu rightMenuHolderMainMenu;
        [SerializeField]
        private LoadingIndicator loadingIndicator;
        [SerializeField]
        private LoadingBar loadingBar;

        [Space]
        [SerializeField]
        private Image companyLogoImage;
        
        public LoadingBar LoadingBar
        {
            get => loadingBar;
        }

        public RightMenuHolderMainMenu RightMenuHolderMainMenu
        {
            get => rightMenuHolderMainMenu;
        }

        private void Awake()
        {
            // The event is static, so a logo published later still reaches this canvas. A logo
            // loaded before Awake is applied right away from UsefullData._logo.
            UsefullData.logoUpdated += LogoUpdate;

            if (UsefullData._logo != null)
                LogoUpdate(UsefullData._logo);
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the static event from calling into a destroyed canvas.
            UsefullData.logoUpdated -= LogoUpdate;
        }

        private void Start()
        {
            rightMenuHolderMainMenu.gameObject.SetActive(false);
            bottomTipsMessageBar.gameObject.SetActive(false);

        }

        public void ShowMainMenu()
        {
            rightMenuHolderMainMenu.Show();
            bottomTipsMessageBar.Show();
            loadingBar.gameObject.SetActive(false);
            CheckUserFirstTimeToShowTurorial();
        }


        private void LogoUpdate(Texture2D texture)
        {
            Debug.Log("LOGO UPDATE FIRED");
            if (texture != null)
            {
                // The sprite covers the whole texture, with its pivot at the bottom-left
                // (Vector2.zero). A null texture leaves the image as it was.
                companyLogoImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                companyLogoImage.gameObject.SetActive(true);
            }
        }
        
        
        private readonly LocalizedStringTable _stringMainMenuTable = new LocalizedStringTable("MainMenu");
        
        private void CheckUserFirstTimeToShowTurorial()
        {
            // The flag defaults to 0, so only the first run sees the prompt. It is set to 1 and
            // saved right after the modal opens, whichever button is pressed later, so the next
            // start does not ask again.
            if (PlayerPrefs.GetInt(StaticStrings.isFirstTimeOpenSaveId, 0) == 0)
            {
                ModalsManager.Instance.ShowYesNoModal(
                    _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageWelcome),
                    _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageAskStartTutorial),
                    () => { GameManager.Instance.OnTutorialButtonPressed(); },
                    () => { GameManager.Instance.ShowHowCanStartTutorialLater(); }
                );

                PlayerPrefs.SetInt(StaticStrings.isFirstTimeOpenSaveId, 1);
                PlayerPrefs.Save();
            }
        }
    }
}
