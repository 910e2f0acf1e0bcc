/*
 * Coordinates saving and loading for every ISaveLoadInterface component below this object, with
 * DataContainer as the shared store. Saving runs each component's Save to fill DataContainer and
 * then serializes it to a file. Loading deserializes a file into DataContainer and then runs each
 * Load, so both keep that order. An autosave file in persistentDataPath is written when Mode2D
 * closes or the app quits, read when Mode2D opens, and deleted by NewMode2D along with each
 * component's Clear.
 */
using System;
using System.IO;
using System.Linq;
using RentaRa.UI;
using UnityEngine;
using UnityEngine.UI;
using static NativeGallery;

public class SaveLoadDataController : MonoBehaviour
{

    [SerializeField]
    private Button newDpButton;
    [SerializeField]
    private YesNoModal yesNoModal;

    /// <summary>
    /// Collected once in Awake, including components on inactive children.
    /// </summary>
    ISaveLoadInterface[] listSaveLoadData;


    string autoSavePath;

    /// <summary>
    /// Blocks later auto loads once an autosave file has been read. If no file existed, it stays
    /// false and a later open tries again.
    /// </summary>
    bool _dataLoaded;

    public static event Action OnLoadData;

    public static event Action OnClearData;

    private void Awake()
    {
        // These static subscriptions are removed in OnDestroy, so a destroyed controller receives
        // no callbacks.
        Mode2D.OnQuitMode2D += AutoSave;
        Mode2D.OnOpenMode2D += LoadAutoSave;
        Application.wantsToQuit += OnApplicationWantsToQuit;     //custom method to mask as save operational method

        listSaveLoadData = GetComponentsInChildren<ISaveLoadInterface>(true);

        Debug.Log("objects to save/load: " + listSaveLoadData.Length);

        autoSavePath = Application.persistentDataPath + "/AutoSaveDP.cubdp";

        // If 2D mode is already on, the autosave is loaded now instead of waiting for the open
        // event.
        if (Mode2D.Instance.Mode2DState)
        {
            LoadAutoSave();
        }
    }

    
    void Start()
    {
        newDpButton.onClick.AddListener(() => {
            // NewMode2D is passed to the modal as the confirm action.
            yesNoModal.ShowYesNoModal("Attention", "Toutes les données vont être effacées", NewMode2D);
        });  
    }

    public void SaveData()
    {
        Debug.Log("Save Data save DP");

        for (int i = 0; i < listSaveLoadData.Length; i++)
        {
            listSaveLoadData[i].Save();
        }

        SaveFile();
    }

    /// <summary>
    /// With no path given, it asks the user. A cancelled dialog skips reading and the Load calls,
    /// yet OnLoadData is still raised.
    /// </summary>
    public void LoadData(string userPath="")
    {
        if (string.IsNullOrEmpty(userPath))
            userPath = AskPathDialogToLoad();
        if (!string.IsNullOrEmpty(userPath))
        {
            using (var fs = new FileStream(userPath, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new BinaryReader(fs))
                {
                    DataContainer.FormatDataFromBinary(reader);
                }
            }
            

            Debug.Log("Load Data save DP");
            for (int i = 0; i < listSaveLoadData.Length; i++)
            {
                listSaveLoadData[i].Load();
            }
            
        }

        OnLoadData?.Invoke();
    }


    /// <summary>
    /// Reads a leading boolean flag written by SaveData(BinaryWriter), and only a true flag lets
    /// DataContainer read the rest. The components' Load methods are not called here.
    /// </summary>
    public void LoadData(BinaryReader buf)
    {
        if (buf != null)

        {
            bool check = buf.ReadBoolean();
            if (check)
            {
                DataContainer.FormatDataFromBinary(buf);
            }
            else
            {
                Debug.LogError("Data in mode2d not saved");
            }
        }
        else
        {
            Debug.LogError("Reader buf is null mode2d");

        }

    }

    /// <summary>
    /// Writes the true flag, then DataContainer as it stands, without calling the components' Save.
    /// </summary>
    public void SaveData(BinaryWriter buf)
    {
        if (buf != null)

        {
            buf.Write(true);
            DataContainer.FormatDataToBinary(buf);
        }
        else
        {
            Debug.LogError("Writer buf is null mode2d");

        }

    }

    /// <summary>
    /// Deleting the autosave first means a later open of Mode2D finds nothing to restore.
    /// </summary>
    public void NewMode2D()
    {



        if (File.Exists(autoSavePath))
        {
            File.Delete(autoSavePath);
        }
        Debug.Log("Clear Data save DP");
        for (int i = 0; i < listSaveLoadData.Length; i++)
        {
            listSaveLoadData[i].Clear();
        }
        OnClearData?.Invoke();
    }

    /// <summary>
    /// Serializes into memory first and opens the target file only after formatting completes, so
    /// an exception while formatting leaves an existing file untouched. A cancelled dialog writes
    /// nothing.
    /// </summary>
    private void SaveFile()
    {

        string path = AskPathDialogToSave();
        if (!string.IsNullOrEmpty(path))
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    DataContainer.FormatDataToBinary(writer);
                    using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        stream.WriteTo(fileStream);
                    }
                }
            }
        }
    }

    private string AskPathDialogToSave()
    {
        return NativePanels.SaveFileDialog(TextManager.GetText("Files.TmpName"), "cubdp");
    }

    private string AskPathDialogToLoad()
    {
        return NativePanels.OpenFileDialog(new[] { "cubdp" });
    }

    
    /// <summary>
    /// Same steps as SaveData, but it writes straight to autoSavePath without a dialog.
    /// </summary>
    void AutoSave()
    {
      
        Debug.Log("Call auto save DP");

        for (int i = 0; i < listSaveLoadData.Length; i++)
        {
            listSaveLoadData[i].Save();
        }
 
        if (!string.IsNullOrEmpty(autoSavePath))
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    DataContainer.FormatDataToBinary(writer);
                    using (FileStream fileStream = new FileStream(autoSavePath, FileMode.Create, FileAccess.Write))
                    {
                        stream.WriteTo(fileStream);
                    }
                }
            }
        }

        Debug.Log("DP saved");
    }


    /// <summary>
    /// Does nothing when no autosave file exists.
    /// </summary>
    void LoadAutoSave()
    {
        if (_dataLoaded) {
            Debug.Log("Data is loaded before");
            return;

        }
        Debug.Log(string.Format("Call auto load save: {0} {1}", listSaveLoadData.Count(), autoSavePath));

        if (File.Exists(autoSavePath))
        {
            using (var fs = new FileStream(autoSavePath, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new BinaryReader(fs))
                {
                    DataContainer.FormatDataFromBinary(reader);
                }
            }


            Debug.Log("Load auto save DP");
            for (int i = 0; i < listSaveLoadData.Length; i++)
            {
                listSaveLoadData[i].Load();
            }

            OnLoadData?.Invoke();

            _dataLoaded = true;
        }
    }

    private void OnDestroy()
    {
        Mode2D.OnQuitMode2D -= AutoSave;
        Mode2D.OnOpenMode2D -= LoadAutoSave;
        Application.wantsToQuit -= OnApplicationWantsToQuit;
    }

    /// <summary>
    /// Returning true lets the quit go ahead after the autosave.
    /// </summary>
    private bool OnApplicationWantsToQuit()
    {
        AutoSave();
        return true;
    }


}
