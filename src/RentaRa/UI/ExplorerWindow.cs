/*
 * Lists save files or custom pool files from a folder as spawned item rows, sorted by name or last
 * write time, and offers a name field for saving plus delete and rename actions. The folder and
 * mode must be set through SetUpFolderPath and a Show method before the window becomes active,
 * because OnEnable rebuilds the list from them. UpdateClientList clears the rows, finds matching
 * files in the folder and its subfolders and spawns one row per file. LoopOverGameObjectsAsync
 * then sorts the paths on a worker task and binds each row to one path. The sorted names it keeps
 * are used to reject a save name that already exists, and Close runs an optional close action
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RentaRa.Managers;
using Zalnorel;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Object = System.Object;
using Random = UnityEngine.Random;

namespace RentaRa.UI
{
    public class ExplorerWindow : ModalBase
    {
        /// <summary>
        /// Spawned rows now in the list. UpdateClientList rebuilds it and DeleteItem removes single
        /// rows.
        /// </summary>
        private List<ExplorerSaveItem> items = new List<ExplorerSaveItem>();

        private enum SortType
        {
            SortByName,
            SortByDate
        }

        [Header("Header")] 
        [SerializeField] private TMP_Text headerText;
        [SerializeField] private GameObject noContentMessage;
        [Header("Prefab")]
        [SerializeField] private ExplorerSaveItem explorerSaveItemPrefab;
        [SerializeField] private Transform explorerSpawnParent;
        [Header("AutoSave")]
        [SerializeField] private GameObject autoSaveFilePreview;
        [SerializeField] private ExplorerSaveItem autoSaveItem;
        [Header("Save Input")]
        [SerializeField] private GameObject saveInputHolder;
        [SerializeField] private Button saveButton;
        [SerializeField] private TMP_InputField saveNameInput;
        [SerializeField] private TMP_Text saveHeaderText;
        [SerializeField] private GameObject inputBorderObject;
        [Header("Buttons")]
        [SerializeField] private Button sortByNamebutton;
        [SerializeField] private Button sortByDatebutton;
        [SerializeField] private Button changeSortbutton;

        [Header("Modals")] 
        [SerializeField] private ExplorerRenameModal explorerRenameModal;
        

        private SortType _sortType = SortType.SortByDate;

        /// <summary>
        /// True sorts A to Z or oldest first; false sorts Z to A or newest first. With the default
        /// date sort, the list starts newest first.
        /// </summary>
        private bool _isSortAcesinding;

        /// <summary>
        /// Close invokes this once and then clears it. It is set through SetCloseAction.
        /// </summary>
        private Action _closeAction;


        private List<string> _sortedFilePaths = new List<string>();
        /// <summary>
        /// File names without extension from the last completed sort. The save button's duplicate
        /// check compares against these with exact, case-sensitive matching, so "Farm" and "farm"
        /// count as different names.
        /// </summary>
        private List<string> _sortedFileNames = new List<string>();
        private List<string> _filePaths = new List<string>();

        private readonly LocalizedStringTable _stringMainMenuTable =
            new LocalizedStringTable("MainMenu");

        private string savesFolderPath;
        
        private ExplorerSaveItemType _saveItemType = ExplorerSaveItemType.Save;

        /// <summary>
        /// True while a list rebuild runs. UpdateClientList returns at once when it is set, so a
        /// request made during a rebuild is dropped, not queued.
        /// </summary>
        private bool _isLoading = false;

        /// <summary>
        /// The save button's Save case reads these to choose what follows the save. OnDisable
        /// resets both.
        /// </summary>
        private bool _returnMainMenuWhenFinishing = false;
        private bool _exitAppWhenFinishing = false;
        
        protected override void Start()
        {
            base.Start();
            
            // Name sort starts ascending and date sort starts descending. The third button only
            // flips the direction of the current sort.
            sortByNamebutton.onClick.AddListener(() =>
            {
                _sortType = SortType.SortByName;
                _isSortAcesinding = true;
                UpdateClientList();
            });
            sortByDatebutton.onClick.AddListener(() =>
            {
                _sortType = SortType.SortByDate;
                _isSortAcesinding = false;
                UpdateClientList();
            });
            changeSortbutton.onClick.AddListener(() =>
            {
                _isSortAcesinding = !_isSortAcesinding;
                UpdateClientList();
            });
            saveButton.onClick.AddListener(() =>
            {
                // An empty name shows a prompt and the border highlight instead of saving, and the
                // window stays open.
                if (!String.IsNullOrEmpty(saveNameInput.text))
                {
                    saveHeaderText.text = _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageEnterSaveFileName);

                    // A name that matches a listed file shows a warning and returns without saving
                    // or closing.
                    if (_sortedFileNames.Contains(saveNameInput.text))
                    {
                        ModalsManager.Instance.ShowInfoModal(
                            _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.HeaderWarning),
                            _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageSaveFileNameExist));
                        return;
                    }

                    switch (_saveItemType)
                    {
                        case ExplorerSaveItemType.Save:
                            // Each flag is cleared as its coroutine starts, so OnDisable, reached
                            // when Close finishes, no longer sees it. On the exit path this keeps
                            // GameManager's InExitRequest set.
                            if (_returnMainMenuWhenFinishing)
                            {
                                StartCoroutine(Zalnorel.Global.PC.objMontage.SaveAndReturnToMainMenu(saveNameInput.text));
                                _returnMainMenuWhenFinishing = false;
                            }
                            else if (_exitAppWhenFinishing)
                            {
                                _exitAppWhenFinishing = false;
                                StartCoroutine(Zalnorel.Global.PC.objMontage.SaveAndExitApp(saveNameInput.text));
                            }
                            else
                            {
                                StartCoroutine(Zalnorel.Global.PC.objMontage.SaveInGame(saveNameInput.text, false)); 
                            }
                            break;
                        
                        case ExplorerSaveItemType.CustomPoolSave:
                            // Clearing the close action first means the Close below does not
                            // invoke it for a custom pool save.
                            _closeAction = null;
                            RentaRa.Managers.MontageManager.Instance.CanvasMontage.PoolDesignerUI.StartSavingCustomPool(saveNameInput.text);
                            break;
                    }
                    
                    Close();
                }
                else
                {
                    saveHeaderText.text = _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageEnterFileNamePlease);
                    inputBorderObject.SetActive(true);
                }
            });
        }

        /// <summary>
        /// Runs each time the object becomes active, so the folder path and save mode must already
        /// be set. Activating an object that is already active does not call this again, so showing
        /// an open window keeps its old rows.
        /// </summary>
        private void OnEnable()
        {
            UpdateClientList();
        }

        /// <summary>
        /// If the exit-save flag is still set here, the window closed without the exit save
        /// starting, so GameManager's exit request is withdrawn.
        /// </summary>
        private void OnDisable()
        {
            _returnMainMenuWhenFinishing = false;
            if (_exitAppWhenFinishing == true)
            {
                GameManager.Instance.InExitRequest = false;
            }
            _exitAppWhenFinishing = false;
        }

        public bool ExitAppAfterFinishing() => _exitAppWhenFinishing;
        public bool ReturnMainMenuWhenFinishing() => _returnMainMenuWhenFinishing;
        public Button GetSaveButton() => saveButton;

        /// <summary>
        /// Creates the folder when it is missing, so the later Directory.GetFiles call has a folder
        /// to search.
        /// </summary>
        public void SetUpFolderPath(string folderPath)
        {
            savesFolderPath = folderPath;
            if (!Directory.Exists(savesFolderPath))
            {
                Directory.CreateDirectory(savesFolderPath);
            }
        }

        public void ShowLoadModal()
        {
            saveInputHolder.SetActive(false);
            // The mode is set before Show because OnEnable picks the file search pattern from it.
            _saveItemType = ExplorerSaveItemType.Load;
            
            // The auto-save row appears only in load mode, and only when GameManager reports a
            // saved file. It is bound directly here with an empty display name, not through the
            // list rebuild.
            if (GameManager.Instance.IsThierASavedFileAvailble())
            {
                autoSaveFilePreview.SetActive(true);
                autoSaveItem.SetUpCdm(StaticStrings.autoSaveFilePath, "", ExplorerSaveItemType.Load);
                autoSaveItem.SetupFromLoadedCDM(this);
            }
            else
            {
                autoSaveFilePreview.SetActive(false);
            }

            headerText.text = _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.HeaderLoadModal);
            
            Show();
        }

        public void ShowSaveModal()
        {
            autoSaveFilePreview.SetActive(false);
            saveInputHolder.SetActive(true);
            inputBorderObject.SetActive(false);
            
            _saveItemType = ExplorerSaveItemType.Save;
            
            saveHeaderText.text = _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageEnterSaveFileName);

            headerText.text = _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.HeaderSaveModal);
            
            Show();
        }

        public void ShowSaveAndReturnToMainMenu()
        {
            // The flag is set before the modal opens, so it is in place when the save button is
            // pressed. This path always uses the standard save folder.
            _returnMainMenuWhenFinishing = true;
            SetUpFolderPath(StaticStrings.saveFolderPath);
            ShowSaveModal();
        }
        
        public void ShowSaveAndExitApp()
        {
            _exitAppWhenFinishing = true;
            SetUpFolderPath(StaticStrings.saveFolderPath);
            ShowSaveModal();
        }

        public void ShowCustomPoolsModal()
        {
            // Unlike the two methods above, this one uses whatever folder path is already set.
            // ShowExplorerModal sets the custom pool folder before calling it.
            _saveItemType = ExplorerSaveItemType.CustomPoolSave;
            
            saveHeaderText.text = _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageEnterSaveFileName);
            
            autoSaveFilePreview.SetActive(false);
            saveInputHolder.SetActive(true);
            inputBorderObject.SetActive(false);

            headerText.text = _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.HeaderSaveModal);
            
            Show();
        }

        /// <summary>
        /// The base Close only starts the fade and scale-out. The close action runs at once, before
        /// the window is deactivated.
        /// </summary>
        public override void Close()
        {
            base.Close();
            _closeAction?.Invoke();
            _closeAction = null;
        }
        
        

        public override void Show()
        {
            base.Show();
           
        }

        public void SetCloseAction(Action closeAction)
        {
            _closeAction = closeAction;
        }

        public void OnOptionDeleteButtonPressed(ExplorerSaveItem explorerSaveItem)
        {
            ModalsManager.Instance.ShowConfirmCancelModal(_stringMainMenuTable.TryGetLocalizedValue(StaticStrings.HeaderWarning),
                $"{_stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageDeleteSaveWarning)} '{Path.GetFileNameWithoutExtension(explorerSaveItem.FilePath)}'.", () => DeleteItem(explorerSaveItem), null);
        }

        public void OnOptionRenameButtonPressed(ExplorerSaveItem explorerSaveItem)
        {
            // Custom pool files use .bin and game saves use .cub. The rename modal receives the
            // extension to keep.
            var fileExtension = _saveItemType == ExplorerSaveItemType.CustomPoolSave
                ? ".bin"
                : ".cub";
            
            explorerRenameModal.ShowRenameConfirmation(explorerSaveItem, fileExtension);
        }

        public void HideExplorerItems()
        {
            explorerSpawnParent.gameObject.SetActive(false);
        }

        private void UpdateClientList()
        {
            if (_isLoading) return;

            _isLoading = true;

            ClearList();

            // The search pattern depends on the mode. SearchOption.AllDirectories also returns
            // files in subfolders.
            var fileSearchPattern = _saveItemType == ExplorerSaveItemType.CustomPoolSave
                ? StaticStrings.customPoolSaveFileSearchPattern : StaticStrings.saveFileSearchPattern;
            
            _filePaths =  Directory
                .GetFiles(savesFolderPath, fileSearchPattern, SearchOption.AllDirectories)
                .ToList();

            // One row is spawned per path before sorting, so the row count matches the path list
            // that the worker task indexes.
            for (var index = 0; index < _filePaths.Count(); index++)
            {
                var item = Instantiate(explorerSaveItemPrefab, explorerSpawnParent);
                items.Add(item);
            }

            noContentMessage.SetActive(_filePaths.Count == 0);

            LoopOverGameObjectsAsync();
        }

        /// <summary>
        /// As an async void method, its caller cannot await it. items is copied first, so the
        /// worker loops over a list that main-thread changes to items cannot alter while it runs.
        /// </summary>
        private async void LoopOverGameObjectsAsync()
        {
            var itemsSnapshot = items.ToList();
            var sortedFilePaths = new List<string>();
            var sortedFileNames = new List<string>();

            // Sorting runs on a thread-pool task, and the date sort reads File.GetLastWriteTime
            // for each path. Example: descending date sort turns files written at 10:00, 12:00 and
            // 11:00 into the order 12:00, 11:00, 10:00.
            await Task.Run(() =>
            {

                switch (_sortType)
                {
                    case SortType.SortByName:
                        if (_isSortAcesinding)
                        {
                            sortedFilePaths = _filePaths.OrderBy(filePath =>
                                Path.GetFileNameWithoutExtension(filePath)).ToList();
                        }
                        else
                        {
                            sortedFilePaths = _filePaths.OrderByDescending(filePath =>
                                Path.GetFileNameWithoutExtension(filePath)).ToList();
                        }
                        break;
                    case SortType.SortByDate:
                        if (_isSortAcesinding)
                        {
                            sortedFilePaths = _filePaths.OrderBy(filePath =>
                                File.GetLastWriteTime(filePath)).ToList();
                        }
                        else
                        {
                            sortedFilePaths = _filePaths.OrderByDescending(filePath =>
                                File.GetLastWriteTime(filePath)).ToList();
                        }
                        break;
                }

                // Row i gets the i-th sorted path and its name. SetUpCdm is called on the worker
                // thread here.
                for (var index = 0; index < itemsSnapshot.Count; index++)
                {
                    sortedFileNames.Add(Path.GetFileNameWithoutExtension(sortedFilePaths[index]));
                    itemsSnapshot[index].SetUpCdm(sortedFilePaths[index], sortedFileNames[index], _saveItemType);
                }
            });

            // After the await, the method continues on Unity's main thread, where the sorted lists
            // are stored and each row finishes its setup.
            _sortedFilePaths = sortedFilePaths;
            _sortedFileNames = sortedFileNames;

            // This loop uses the live items list, not the snapshot.
            for (var index = 0; index < items.Count(); index++)
            {
                items[index].SetupFromLoadedCDM(this);
            }

            _isLoading = false;
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, while the list itself is emptied
        /// immediately.
        /// </summary>
        private void ClearList()
        {
            foreach (var item in items)
            {
                Destroy(item.gameObject);
            }
            items.Clear();
        }

        /// <summary>
        /// Deletes the file on disk, then removes its row and its name, so that name passes the
        /// duplicate check again.
        /// </summary>
        private void DeleteItem(ExplorerSaveItem explorerSaveItem)
        {
            File.Delete(explorerSaveItem.FilePath);
            Destroy(explorerSaveItem.gameObject);
            items.Remove(explorerSaveItem);
            _sortedFileNames.Remove(Path.GetFileNameWithoutExtension(explorerSaveItem.FilePath));
            noContentMessage.SetActive(items.Count == 0);
        }
        
        /// <summary>
        /// If a rebuild is already running, the _isLoading guard skips the refresh.
        /// </summary>
        public void DeleteItemAndRefresh(ExplorerSaveItem explorerSaveItem)
        {
            DeleteItem(explorerSaveItem);
            UpdateClientList();
        }
    }
}
