/*
 * Side menu for file actions: saving and loading through the explorer modal, importing and
 * exporting the montage, exporting DP, and saving or mailing a screenshot. Start wires every
 * button and hides the two send buttons and the export DP button. Open then shows or hides export
 * DP from PC.objObjInstanciation and sizes the menu from the buttons that are currently active.
 */
using System.Linq;
using DG.Tweening;
using OneShot.Extensions;
using Zalnorel.Global;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class SideMenuFile : SideMenu
    {
        [Space] [SerializeField] private Button saveButton;
        [SerializeField] private Button loadButton;

        [Space] [SerializeField] private Button importSimulationButton;
        [SerializeField] private Button exportSimulationButton;
        [SerializeField] private Button sendSimulationButton;
        [SerializeField] private Button exportDpButton;

        [Space] [SerializeField] private Button savePictureButton;
        [SerializeField] private Button sendPictureButton;

        private readonly LocalizedStringTable _stringTable =
            new LocalizedStringTable(new TableReference("MainMenu"));

        private void Start()
        {
            saveButton.onClick.AddListener(() => { OnSaveButtonPressed(); });
            loadButton.onClick.AddListener(() => { OnLoadButtonPressed(); });
            importSimulationButton.onClick.AddListener(() => { OnImportSimulationButtonPressed(); });
            exportSimulationButton.onClick.AddListener(() => { OnExportSimulationButtonPressed(); });
            exportDpButton.onClick.AddListener(() => { OnExportDpButtonPressed(); });
            savePictureButton.onClick.AddListener(() => { OnSavePictureButtonPressed(); });
            sendPictureButton.onClick.AddListener(() => { OnSendPictureButtonPressed(); });
            sendSimulationButton.onClick.AddListener(() => { OnSendSimulationButtonPressed(); });

            // Nothing in this class turns the send buttons back on; only
            // CheckToActivateExportDpButton re-enables export DP.
            sendPictureButton.gameObject.SetActive(false);
            sendSimulationButton.gameObject.SetActive(false);
            exportDpButton.gameObject.SetActive(false);

            RefreshSizes();
        }

        public Button GetSaveButton() => saveButton;

        /// <summary>
        /// Replaces the base Open instead of calling it, so the height can depend on which buttons
        /// are visible right now.
        /// </summary>
        public override void Open()
        {
            // Must run before the count below, or the height would use the previous visibility of
            // the export DP button.
            CheckToActivateExportDpButton();
            
            // GetComponentsInChildren without includeInactive skips inactive buttons. With the
            // three optional buttons hidden, five buttons are counted, giving a height of five
            // times SideButtonSize.
            var buttons = transform.GetComponentsInChildren<Button>();
            _size = buttons.Count() * settings.SideButtonSize;
            _menuOpened = true;
            canvasGroup.DOFade(1, settings.AnimeTime);
            canvasGroup.interactable = true;
            // Tweens preferredHeight from its current value to _size over the same AnimeTime as
            // the fade.
            DOTween.To(() => layoutElement.preferredHeight
                , x => layoutElement.preferredHeight = x
                , _size, settings.AnimeTime);
        }

        public void CheckToActivateExportDpButton()
        {
            exportDpButton.gameObject.SetActive(PC.objObjInstanciation.enableExportDPButton);
        }

        #region Callback Button

        private void OnSaveButtonPressed()
        {
            ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Save);
        }

        private void OnLoadButtonPressed()
        {
            ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Load);
        }

        private void OnImportSimulationButtonPressed()
        {
            PC.objMontage.ImportMontage();
        }

        private void OnExportSimulationButtonPressed()
        {
            // The coroutine runs on this menu, so it stops if this GameObject is deactivated or
            // destroyed before it finishes.
            StartCoroutine(PC.objMontage.SaveAndExport());
        }
        
        private void OnExportDpButtonPressed(){
            PC.objMontage.ExportDP();
        }

        private void OnSavePictureButtonPressed()
        {
            // Camera.main must exist and carry a Screenshot component for this call to work.
            StartCoroutine(Camera.main.GetComponent<Screenshot>().TakeScreenshotPC());
        }

        private void OnSendPictureButtonPressed()
        {
            StartCoroutine(Camera.main.GetComponent<Screenshot>().MailShot());
        }

        private void OnSendSimulationButtonPressed()
        {
            StartCoroutine(PC.objMontage.SaveAndSendEmail());
        }
        
        #endregion
    }
}
