/*
 * Drives the montage screen's right-hand menu panel and the one side menu it may have open. Start
 * wires each main button to OpenSideMenu, which toggles a side menu, and wires the home button to
 * close any side menu and then run the leave-to-main-menu prompt. Open and Close slide, fade and
 * scale the panel with DOTween, and LateUpdate closes it when a click lands outside both this
 * panel and the object manipulation panel. rightMenuMontageActions holds the current editing mode,
 * which SideMenu3D sets and reads every frame. WasSaved decides whether leaving the montage or
 * quitting asks to save first or only asks for confirmation.
 */
using DG.Tweening;
using RentaRa.Managers;
using RentaRa.Scriptables;
using Zalnorel;
using Zalnorel.Global;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class RightMenuHolderMontage : MonoBehaviour, IMenuUI
    {

        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private UISettings uISettings;

        /// <summary>
        /// When false, the home button and CheckExitCloseCall show the three-choice save prompt
        /// instead of the plain exit confirmation.
        /// </summary>
        [HideInInspector] public bool WasSaved = true;
        [Header("Main Buttons")]
        [SerializeField] public Button threeDButton;
        [SerializeField] public Button atmosphereButton;
        [SerializeField] private Button retouchingButton;
        [SerializeField] private Button photoButton;
        [SerializeField] public Button fileButton;
        [SerializeField] private Button homeButton;

        [Header("3D Side menu")]
        [SerializeField] public SideMenu threeDSideMenu;

        [Header("Atmosphere Side menu")]
        [SerializeField] public SideMenu AtmosphereSideMenu;

        [Header("Retouching Side menu")]

        [SerializeField] private SideMenu retouchingSideMenu;

        [Header("Photo menu")]
        [SerializeField] private SideMenu photoSideMenu;

        [Header("File menu")]
        [SerializeField] public SideMenu fileSideMenu;

        /// <summary>
        /// Current editing mode shared with the side menus; a click outside the panel or
        /// ClearOpenedMenusAction puts it back to None.
        /// </summary>
        public RightMenuMontageActions rightMenuMontageActions;
        /// <summary>
        /// Open sets this to true; nothing in this class sets it back to false.
        /// </summary>
        [HideInInspector] public bool CanDisplay = false;

        /// <summary>
        /// The side menu that is open now, or null when none is; at most one is tracked at a time.
        /// </summary>
        SideMenu _openedSideMenu;

        /// <summary>
        /// Keeps Open from replaying its animation while already shown, and limits the
        /// click-outside check in LateUpdate to an open panel.
        /// </summary>
        bool _isOpened;

        public RectTransform RectTransform => rectTransform;

        readonly LocalizedStringTable _stringMainMenuTable = new(StaticStrings.Tables.MainMenuTable);
        readonly LocalizedStringTable _stringMontageTable = new(StaticStrings.Tables.MontageTable);

        void Start()
        {
            // Main Menu
            threeDButton.onClick.AddListener(() => { OpenSideMenu(threeDSideMenu); });
            atmosphereButton.onClick.AddListener(() => { OpenSideMenu(AtmosphereSideMenu); });
            retouchingButton.onClick.AddListener(() => { OpenSideMenu(retouchingSideMenu); });
            photoButton.onClick.AddListener(() => { OpenSideMenu(photoSideMenu); });
            fileButton.onClick.AddListener(() => { OpenSideMenu(fileSideMenu); });
            // The side menu is closed before the exit prompt appears, so no side menu stays open
            // behind the modal.
            homeButton.onClick.AddListener(delegate
            {
                CloseOpenedSideMenu();
                OnHomeButtonPressed();
            });
        }

        private void LateUpdate()
        {
            // The check runs only on the frame the primary click goes down while the panel is
            // open.
            if (_isOpened == true && PC.In.Click1Down())
            {
                // Both rectangles are tested against the raw mouse position with no camera passed,
                // which Unity treats as a screen-space overlay canvas.
                if (!RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition) && !RectTransformUtility.RectangleContainsScreenPoint(MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.RectTransform, Input.mousePosition))
                {
                    // Since None is never Scale, this passes in every case except Scale mode with
                    // an object selected. For example, a click outside in Scale mode with the
                    // avatar selected keeps the menu open, while the same click in Tilt mode
                    // closes it.
                    if(rightMenuMontageActions == RightMenuMontageActions.None
                        || rightMenuMontageActions != RightMenuMontageActions.Scale
                        || PC.objObjInteraction.SelectedObject == null)
                    {
                        
                        Close();
                        MontageManager.Instance.CanvasMontage.EnableRightMenuButton();

                        // Leaving any editing mode hides the grid that the SideMenu3D button
                        // handlers showed and resets the mode, so SideMenu3D's LateUpdate stops
                        // applying slider values.
                        if (rightMenuMontageActions != RightMenuMontageActions.None)
                        {
                            MontageManager.Instance.gridControl.ChangeGridVisibility(false);
                            rightMenuMontageActions = RightMenuMontageActions.None;
                        }
                    }
                }
            }
        }

        void OnHomeButtonPressed()
        {
            if (!WasSaved)
            {
                // Both callbacks save first. The first then opens the explorer's save-and-return
                // window, and the second goes straight back to the main menu.
                ModalsManager.Instance.ShowYesNoCancelModal(
                    _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.ButtonExit), _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageDoYouWantToSave),
                    () =>
                    {
                        GameManager.Instance.CallSaveDirectly();
                        ModalsManager.Instance.ExplorerWindow.ShowSaveAndReturnToMainMenu();
                    },
                    () =>
                    {
                        GameManager.Instance.CallSaveDirectly();
                        ExitToMainMenu();
                    }
                );
            }
            else
            {
                // With nothing unsaved, only a confirm callback is given, and it leaves directly.
                ModalsManager.Instance.ShowConfirmCancelModal(
                    _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.ButtonExit), _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageAreYouSureExit),
                    () =>
                    {
                        ExitToMainMenu();
                    }
                );
            }
        }

        /// <summary>
        /// Handles a request to close the application. InExitRequest is set to true before the
        /// modal appears, and the cancel callbacks set it back to false, so it stays true only
        /// while the prompt is open or the quit is going ahead.
        /// </summary>
        public void CheckExitCloseCall()
        {
            if (!WasSaved)
            {
                GameManager.Instance.InExitRequest = true;
                ModalsManager.Instance.ShowYesNoCancelModal(
                    _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.ButtonExit), _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageDoYouWantToSave),
                    () =>
                    {
                        GameManager.Instance.CallSaveDirectly();
                        ModalsManager.Instance.ExplorerWindow.ShowSaveAndExitApp();
                    },
                    () =>
                    {
                        GameManager.Instance.CallSaveDirectly();
                        GameManager.Instance.InExitRequest = true;
                        // Runs the Deactivate coroutine with closeApp set, so the application
                        // shuts down instead of opening the editor.
                        StartCoroutine(UsefulFunctions.Deactivate(closeApp: true, editorIsOpening: false));
                    },
                    () =>
                    {
                        GameManager.Instance.InExitRequest = false;
                    }
                );
            }
            else
            {
                GameManager.Instance.InExitRequest = true;
                ModalsManager.Instance.ShowConfirmCancelModal(
                    _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.ButtonExit), _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageAreYouSureExit),
                    () =>
                    {
                        StartCoroutine(UsefulFunctions.Deactivate(closeApp: true, editorIsOpening: false));
                    },
                    () =>
                    {
                        GameManager.Instance.InExitRequest = false;
                    }
                );
            }
        }

        /// <summary>
        /// Clears the placed objects and turns post-processing off before GameManager switches back
        /// to the main menu.
        /// </summary>
        private void ExitToMainMenu()
        {
            PC.objGUIMenuMain.FlushAllObjects();
            StartMontageManager.ActivatePostProcessEffects(on: false);
            GameManager.Instance.ReturnToMainMenuFromMontage();
        }

        /// <summary>
        /// Clears the open side menu's own action and the shared mode, but leaves the side menu
        /// itself open.
        /// </summary>
        public void ClearOpenedMenusAction()
        {
            if (_openedSideMenu != null)
            {
                _openedSideMenu.ResetAction();
            }


            rightMenuMontageActions = RightMenuMontageActions.None;
        }

        public bool IsOpened() => _isOpened;

        public bool IsSubMenuOpened() => _openedSideMenu != null;

        public void SetVisibiliy(bool isVisible)
        {
            if (isVisible == true)
                Open();
            else
                Close();
        }

        /// <summary>
        /// On a closed panel, the panel first jumps right by its own width and then slides back to
        /// x = 0. For example, a width of 300 starts it at x = 300. It also fades in and grows from
        /// zero scale, all over AnimeTime, and only accepts input once the fade has finished.
        /// </summary>
        public void Open()
        {

            if (_isOpened == false)
            {
                rectTransform.anchoredPosition = new Vector2(rectTransform.sizeDelta.x, rectTransform.anchoredPosition.y);
                canvasGroup.DOFade(1f, uISettings.AnimeTime).OnComplete(() => { canvasGroup.interactable = true; });
                rectTransform.DOAnchorPosX(0, uISettings.AnimeTime);

                transform.localScale = Vector3.zero;
                transform.DOScale(Vector3.one, uISettings.AnimeTime).SetEase(Ease.Linear);

                _isOpened = true;
                CanDisplay = true;
                
            }

            // This export button check runs on every call, even when the panel was already open;
            // it needs a SideMenuFile component on fileSideMenu.
            fileSideMenu.GetComponent<SideMenuFile>().CheckToActivateExportDpButton();
        }

        /// <summary>
        /// Close has no _isOpened guard. DOKill stops only tweens on canvasGroup, which also stops
        /// a pending fade-in from making the panel interactable again. Input is blocked at once,
        /// then the panel jumps to x = 0 and slides out by its width while shrinking and fading.
        /// </summary>
        public void Close()
        {
            canvasGroup.DOKill();
            canvasGroup.interactable = false;
            rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
            transform.DOScale(Vector3.zero, uISettings.AnimeTime).SetEase(Ease.Linear);

            rectTransform.DOAnchorPosX(rectTransform.sizeDelta.x, uISettings.AnimeTime);

            canvasGroup.DOFade(0f, uISettings.AnimeTime);

            _isOpened = false;
        }

        public void Show3DMenu()
        {
            OpenSideMenu(threeDSideMenu);
        }


        /// <summary>
        /// Works as a toggle. Pressing the button of the menu that is already open just closes it,
        /// and pressing another button closes the current menu before the new one opens, so only
        /// one is open at a time.
        /// </summary>
        void OpenSideMenu(SideMenu sideMenu)
        {
            if (_openedSideMenu == sideMenu)
            {
                CloseOpenedSideMenu();
            }
            else
            {
                CloseOpenedSideMenu();

                sideMenu.Open();
                _openedSideMenu = sideMenu;
            }
        }

        /// <summary>
        /// Safe to call when nothing is open; the null check makes it do nothing.
        /// </summary>
        public void CloseOpenedSideMenu()
        {
            if (_openedSideMenu != null)
            {
                _openedSideMenu.Close();
                _openedSideMenu = null;
            }
        }
    }
}
