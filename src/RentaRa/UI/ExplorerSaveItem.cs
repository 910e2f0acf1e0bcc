/*
 * One row in the project browser. It reads a save file's context data, shows its name, modified
 * date and thumbnail (or a logo when there is none), and routes its load, delete and rename
 * buttons. SetUpCdm must run before SetupFromLoadedCDM, which uses the parsed model and stores the
 * explorer window that the listeners call. The load button's action depends on the item type: load
 * the file, overwrite it with the current design, or overwrite it with a custom pool. The last two
 * ask for confirmation first.
 */
using OneShot.Extensions;
using RentaRa.Managers;
using RentaRa.Utilities;
using Zalnorel.Global;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class ExplorerSaveItem : MonoBehaviour
    {
        [SerializeField] private Button loadButton;
        [SerializeField] private Button deleteButton;
        [SerializeField] private Button renameButton;

        [SerializeField, Space] private TMP_Text nameText;
        [SerializeField] private TMP_Text dateText;
        [SerializeField, Space] GameObject logoIcon;
        [SerializeField] RawImage iconImage;
        [SerializeField] AspectRatioFitter iconAspectRatioFilter;

        private readonly LocalizedStringTable _stringMainMenuTable = new LocalizedStringTable("MainMenu");

        private ExplorerWindow _explorerWindow;

        private string _filePath;
        public string FilePath { get => _filePath; }

        private string _fileName;
        public string FileName { get => _fileName; }
        /// <summary>
        /// Parsed context data for this file. It stays null if no reader was returned, and it is
        /// reset when the row is destroyed.
        /// </summary>
        ContextDataModel cdm;

        private bool _isLoad;

        private ExplorerSaveItemType _saveItemType;
        void Start()
        {
            // These listeners are added in Start but call _explorerWindow, which only
            // SetupFromLoadedCDM sets, so delete and rename depend on that setup.
            loadButton.onClick.AddListener(() =>
            {
                OnLoadButtonPressed();
            });

            deleteButton.onClick.AddListener(() =>
            {
                _explorerWindow.OnOptionDeleteButtonPressed(this);
            });

            renameButton.onClick.AddListener(() =>
            {
                _explorerWindow.OnOptionRenameButtonPressed(this);
            });

        }

        private void OnDestroy()
        {
            if (cdm != null)
            {
                cdm.reset();
            }
        }

        protected virtual void OnLoadButtonPressed()
        {
            switch (_saveItemType)
            {
                case ExplorerSaveItemType.Load:
                    if (string.IsNullOrEmpty(_filePath))
                    {
                        Debug.LogError("File path is null or empty");
                        return;
                    }
                    GameManager.Instance.LoadSavedCubFileFromPath(_filePath, true, false);
                    return;
                case ExplorerSaveItemType.Save:
                    ModalsManager.Instance.ShowConfirmCancelModal(_stringMainMenuTable.TryGetLocalizedValue(StaticStrings.HeaderWarning), _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageSaveFileReplacment) + " '" + _fileName + "'",
                    () =>
                    {
                        // Exiting the app takes precedence over returning to the main menu, and
                        // with neither flag set the save stays in game. Each branch starts its
                        // save coroutine on this component and then closes the explorer.
                        if (_explorerWindow.ExitAppAfterFinishing())
                        {
                            StartCoroutine(PC.objMontage.SaveAndExitApp(_fileName));
                            _explorerWindow.Close();
                        }
                        else if (_explorerWindow.ReturnMainMenuWhenFinishing())
                        {
                            StartCoroutine(PC.objMontage.SaveAndReturnToMainMenu(_fileName));
                            _explorerWindow.Close();
                        }
                        else
                        {
                            StartCoroutine(PC.objMontage.SaveInGame(_fileName));
                            _explorerWindow.Close();
                        }
                    });
                    return;
                case ExplorerSaveItemType.CustomPoolSave:
                    ModalsManager.Instance.ShowConfirmCancelModal(_stringMainMenuTable.TryGetLocalizedValue(StaticStrings.HeaderWarning), _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageSaveFileReplacment) + " '" + _fileName + "'",
                    () =>
                    {
                        _explorerWindow.SetCloseAction(null);//remove any other functionality
                        MontageManager.Instance.CanvasMontage.PoolDesignerUI.StartSavingCustomPool(_fileName);
                        _explorerWindow.Close();

                    });
                    return;
                
                default: return;
            }
        }

        /// <summary>
        /// Stores the type, path and name, then reads the model without its thumbnail and closes
        /// the reader after parsing. A null reader leaves cdm as it was.
        /// </summary>
        public void SetUpCdm(string filePath, string fileName, ExplorerSaveItemType saveItemType)
        {
            _saveItemType = saveItemType;
            _filePath = filePath;
            _fileName = fileName;

            BinaryReader br = Utils.PreloadContextData(_filePath);
            if (br != null)
            {
                try
                {
                    cdm = new ContextDataModel();
                    cdm.LoadContextDataModelWithoutThumb(br);
                }
                finally
                {
                    br.Close();
                }
            }
        }

        public void SetupFromLoadedCDM(ExplorerWindow explorerWindow)
        {

            // Name and date are filled before the model check, so they show even for a file that
            // could not be read.
            nameText.text = _fileName;
            dateText.text = GetFileLastModifiedDate(_filePath);
            if (cdm == null)
            {
                Debug.LogError("CDM is null");
                logoIcon.gameObject.SetActive(true);
                _explorerWindow = explorerWindow;
                return;
            }
            cdm.LoadThumbNailFromData();
            // A thumbnail narrower than 10 pixels is treated as missing, and the logo is shown
            // instead.
            if (cdm.m_thumbnail == null || (cdm.m_thumbnail != null && cdm.m_thumbnail.width < 10))
            {
                logoIcon.gameObject.SetActive(true);
            }
            else
            {
                iconImage.texture = cdm.m_thumbnail;
                // A 320 by 180 thumbnail gives an aspect ratio of about 1.78, so the image keeps
                // its shape.
                iconAspectRatioFilter.aspectRatio = (float)cdm.m_thumbnail.width
                    / (float)cdm.m_thumbnail.height;
            }

            _explorerWindow = explorerWindow;

        }

        /// <summary>
        /// Formats the file's local last-write time as day-month-year on the first line and 24-hour
        /// time on the second.
        /// </summary>
        private string GetFileLastModifiedDate(string filePath)
        {
            var info = new FileInfo(filePath);
            return info.LastWriteTime.ToString("dd-MM-yyyy") + "\n" + info.LastWriteTime.ToString("HH:mm");
        }
    }
}
