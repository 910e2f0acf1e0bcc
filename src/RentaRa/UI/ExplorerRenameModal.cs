/*
 * A modal that renames a saved project file. The caller passes the list item and an extension, and
 * the user types a new base name. On confirm the file is moved within its own folder, and the item
 * is passed to the explorer window for removal and refresh.
 */
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using OneShot.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Zalnorel.Global;
using System.IO;

namespace RentaRa.UI
{
    public class ExplorerRenameModal : ModalBase
    {
        [SerializeField, Space] private ExplorerWindow explorerWindow;

        [SerializeField] private TMP_Text headerText;

        [SerializeField] private GameObject inputBorderHolder;

        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private TMP_Text placeHolderText;

        [SerializeField] private Button renameButton;

        private readonly LocalizedStringTable _stringMainMenuTable = new LocalizedStringTable("MainMenu");

        private string _fileExtension = ".cub";
        private ExplorerSaveItem _explorerSaveItem;

        protected override void Start()
        {
            base.Start();

            // A missing item or path only closes the modal. An empty name shows the input border
            // and keeps the modal open for another try.
            renameButton.onClick.AddListener(() =>
            {
                if(_explorerSaveItem == null || string.IsNullOrEmpty(_explorerSaveItem.FilePath) )
                {
                    Close();
                    return;
                }
                if (string.IsNullOrEmpty(inputField.text) )
                {
                    inputBorderHolder.SetActive(true);
                    return;
                }
                try
                {
                    RenameFile(_explorerSaveItem.FilePath, inputField.text + _fileExtension);
                }
                catch (IOException e)
                {
                    // A name already in use shows the input border and keeps the modal open.
                    Debug.LogError(e.Message);
                    inputBorderHolder.SetActive(true);
                    return;
                }
                Close();
            });
        }

        /// <summary>
        /// The input starts empty with the current name as its placeholder. The typed text becomes
        /// the whole new name, and the extension is added on confirm.
        /// </summary>
        public void ShowRenameConfirmation(ExplorerSaveItem explorerSaveItem, string fileExtension = ".cub")
        {
            _fileExtension = fileExtension;
            _explorerSaveItem = explorerSaveItem;
            inputField.text = "";
            placeHolderText.text = _explorerSaveItem.FileName;
            Show();

        }

        public override void Show()
        {
            base.Show();

            // Hides any empty-name border left from an earlier attempt.
            inputBorderHolder.SetActive(false);
        }
        public void RenameFile(string sourcePath, string newFileName)
        {


            if (File.Exists(sourcePath))
            {
                // The file stays in its source folder: saves/a.cub renamed to b with .cub becomes
                // saves/b.cub. File.Move throws if that file already exists.
                var newFilePath = Path.Combine(Path.GetDirectoryName(sourcePath), newFileName);

                File.Move(sourcePath, newFilePath);
                Debug.Log("File renamed successfully. "+newFilePath);
                explorerWindow.DeleteItemAndRefresh(_explorerSaveItem);
            }
            else
            {
                Debug.LogError("Source file does not exist.");
            }


        }
    }
}
