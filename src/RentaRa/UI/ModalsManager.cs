/*
 * Gives the scene one shared entry point, reached through the static Instance, that holds a
 * reference to each modal and forwards show requests to it. ShowExplorerModal sets the explorer's
 * close action and folder before choosing its mode. The ISModalOpened overloads report whether
 * particular modals are active. One call shows or hides the loading indicator, with a default
 * message.
 */
using System;
using Zalnorel;
using TMPro;
using UnityEngine;


namespace RentaRa.UI
{
    public class ModalsManager : MonoBehaviour
    {
        /// <summary>
        /// The first instance to wake assigns itself here. Any later instance destroys its whole
        /// object.
        /// </summary>
        public static ModalsManager Instance;

        [SerializeField] private ConfirmCancelModal confirmCancelModal;
        [SerializeField] private SettingsModal settingsModal;
        [SerializeField] private InfoBoxModal infoModal;
        [SerializeField] private UpdateBoxModal updateBoxModal;
        [SerializeField] private YesNoModal yesNoModal;
        [SerializeField] private PickLibraryPhotoModal pickLibraryPhotoModal;
        [SerializeField] private ExplorerWindow explorerModal;
        [SerializeField] private InputFieldModal inputFieldModal;

        [Space]
        [SerializeField] private LoadingIndicator loadingIndicator;

        public PickLibraryPhotoModal PickLibraryPhotoModal => pickLibraryPhotoModal;

        public SettingsModal SettingsModal => settingsModal;
        
        public ExplorerWindow ExplorerWindow => explorerModal;

        public UpdateBoxModal UpdateBoxModal => updateBoxModal;

        /// <summary>
        /// Assigning in Awake sets Instance before the Start methods of objects loaded with it run.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }
        
        /// <summary>
        /// Returns the active state of the settings, info, photo-picker or explorer modal. Any
        /// other type returns false.
        /// </summary>
        public bool ISModalOpened(ModalType modalType)
        {
            switch (modalType)
            {
                case ModalType.SettingsModal:
                    return settingsModal.IsOpened;
                case ModalType.InfoModal:
                    return infoModal.IsOpened;
                case ModalType.PickLibraryPhotoModal:
                    return pickLibraryPhotoModal.IsOpened;
                case ModalType.Explorer:
                    return explorerModal.IsOpened;
            }

            return false;
        }
        
        /// <summary>
        /// Checks only the settings, photo-picker and explorer modals.
        /// </summary>
        public bool ISModalOpened()
        {
            return settingsModal.IsOpened || pickLibraryPhotoModal.IsOpened || explorerModal.IsOpened;
        }

        public void ShowConfirmCancelModal(string header, string info, System.Action firstAction, System.Action secondAction = null)
        {
            confirmCancelModal.ShowConfirmCancel(header, info, firstAction, secondAction);
        }
        
        public void ShowYesNoModal(string header, string info, System.Action firstAction, System.Action secondAction)
        {
            yesNoModal.ShowYesNoModal(header, info, firstAction, secondAction);
        }
        
        /// <summary>
        /// The three-button variant uses the confirm-cancel modal, not the yes-no one. thirdAction
        /// defaults to null.
        /// </summary>
        public void ShowYesNoCancelModal(string header, string info, System.Action firstAction, System.Action secondAction, System.Action thirdAction = null)
        {
            confirmCancelModal.ShowYesNoCancel(header, info, firstAction, secondAction, thirdAction);
        }

        public void ShowInputModal(string header, System.Action<string> confirmAction, System.Action closeAction)
        {
            inputFieldModal.ShowInputModal(header, confirmAction, closeAction);
        }

        /// <summary>
        /// The folder is set before each Show call because the explorer rebuilds its list from that
        /// folder when it becomes active. Load and save share the save folder, while custom pools
        /// use their own.
        /// </summary>
        public void ShowExplorerModal(ExplorerSaveItemType saveItemType, System.Action closeAction = null)
        {
            explorerModal.SetCloseAction(closeAction);
            switch (saveItemType)
            {
                case ExplorerSaveItemType.Load:
                    explorerModal.SetUpFolderPath(StaticStrings.saveFolderPath);
                    explorerModal.ShowLoadModal();
                    break;
                case ExplorerSaveItemType.Save:
                    explorerModal.SetUpFolderPath(StaticStrings.saveFolderPath);
                    explorerModal.ShowSaveModal();
                    break;
                case ExplorerSaveItemType.CustomPoolSave:
                    explorerModal.SetUpFolderPath(StaticStrings.customPoolSaveFilePath);
                    explorerModal.ShowCustomPoolsModal();
                    break;
            }
        }

        /// <summary>
        /// Shows the settings, photo-picker or explorer modal directly. The explorer opens with
        /// whatever folder and mode it last had.
        /// </summary>
        public void ShowModalType(ModalType modalType)
        {
            switch (modalType)
            {
                case ModalType.SettingsModal:
                    settingsModal.Show();
                    break;
                case ModalType.PickLibraryPhotoModal:
                    pickLibraryPhotoModal.Show();
                    break;
                case ModalType.Explorer:
                    explorerModal.Show();
                    break;
                case ModalType.InfoModal:
                    break;
            }
        }

        /// <summary>
        /// Forwards to the info modal, with centered text unless another alignment is given.
        /// </summary>
        public void ShowInfoModal(string header, string message, System.Action confirmAction = null, TextAlignmentOptions textAlignment = TextAlignmentOptions.Center)
        {
            infoModal.ShowInfo(header, message, confirmAction, textAlignment);
        }
        
        /// <summary>
        /// The message is used only when showing; hiding ignores it.
        /// </summary>
        public void SetLoadingIndicatorState(bool isActive, string message = "Saving...")
        {
            if (isActive)
            {
                loadingIndicator.ShowLoading(message);
            }
            else
            {
                loadingIndicator.HideLoading();
            }
        }
        
        
        
        public bool IsTheirModalVisible() 
        {
            return false;
        }
    }
}
