/*
 * Exports the pools placed in the scene to files: for each pool a JSON entry and three PNG
 * captures (top, side, front) of a duplicate of its liner. ExportPool also writes a resized
 * background image and a main-camera screenshot. At Start it loads a CSV of pool dimensions from
 * the download manager into _poolsData, and the export coroutines use those rows to stretch each
 * duplicate's height to the listed depth. ExportPool waits on the OK/Cancel listeners through two
 * shared flags, then picks or creates a folder under Documents and walks the pools. Each capture
 * hides the tracked scene objects, aims exportCamera, sizes a RenderTexture through
 * GetOrthographicValue and reads it back, and EndExportCapture restores the scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;
using UnityEngine.Rendering;
using System.IO;
using RentaRa;
using RentaRa.Managers;
using RentaRa.UI;
using RentaRa.UI.Montage;
using TMPro;
using System;



public class ExportDPManager : MonoBehaviour
{
    /// <summary>
    /// Singleton reference set in Awake; a second instance destroys its own GameObject, so the
    /// first one stays registered.
    /// </summary>
    public static ExportDPManager Instance;

    /// <summary>
    /// Camera that renders the isolated liner duplicate. It is active only between the start of the
    /// pool loop and EndExportCapture.
    /// </summary>
    [SerializeField] private Camera exportCamera;
    /// <summary>
    /// Material put on every liner duplicate before capture, so the images show this material
    /// instead of the pool's own.
    /// </summary>
    [SerializeField] private Material exportMaterial;
    [SerializeField] private RenderTexture renderTexture;
    [Header("UI")]
    [SerializeField] private GameObject canvasHolder;
    [SerializeField] private ExportDPModal exportDPModal;
    [SerializeField] private TMP_InputField inputField;
    [SerializeField] private UnityEngine.UI.Button okButton;
    [SerializeField] private UnityEngine.UI.Button cancelButton;


    private GameObject mainScene;
    /// <summary>
    /// Output folder shared by every capture. It starts as the persistent data path and is replaced
    /// by each export run before anything is written.
    /// </summary>
    private string folderPath;
    /// <summary>
    /// Filled by CheckThereIsPoolInScene with the tracked objects whose type is "pool"; cleared on
    /// each check.
    /// </summary>
    private List<GameObject> pools = new List<GameObject>();
    /// <summary>
    /// Tracked scene objects from the last CheckThereIsPoolInScene call. These are the objects
    /// hidden before each capture and shown again afterwards, so the check must run before any
    /// capture.
    /// </summary>
    private List<GameObject> objectsInScene = new List<GameObject>();

    /// <summary>
    /// Pixel width given to the model's largest dimension. GetDefaultWidth scales each view from
    /// it, and the background image is resized to it.
    /// </summary>
    private readonly float targetDefaultWidth = 2100;

    /// <summary>
    /// Output resolution written by GetOrthographicValue and read right after by the AdjustCamera
    /// methods when they create their RenderTexture.
    /// </summary>
    private Vector2Int textureSize;
    /// <summary>
    /// Name fragment that marks a designer pool. Such pools take their size from
    /// Function_PoolDesigner and are never rescaled from the CSV.
    /// </summary>
    private readonly string refrenceCustomPoolName = "dp005Ref";

    /// <summary>
    /// Each value's name becomes the capture file name, e.g. Top.png.
    /// </summary>
    private enum ImageSide
    {
        Top,
        Front,
        Side,
    }

    private readonly LocalizedStringTable _stringMontageTable = new("Montage");

    /// <summary>
    /// Kept true by ExportPool while the modal is open; either button listener clears it to end the
    /// wait loop.
    /// </summary>
    private bool waitingInput;
    /// <summary>
    /// Set only by the OK listener and reset to false before each wait, so closing through Cancel
    /// ends the export.
    /// </summary>
    private bool userPressedOK;

    /// <summary>
    /// CSV rows keyed by the first column (pool name); the first row for a name wins and later
    /// duplicates are skipped.
    /// </summary>
    private Dictionary<string, PoolInfoData> _poolsData = new Dictionary<string, PoolInfoData>();
    /// <summary>
    /// True once a non-empty CSV has been parsed. Exports check it before looking up depths.
    /// </summary>
    private bool _isCsvDataReady;

    /// <summary>
    /// Serialized by JsonUtility into os3dexport.json. Sizes are stored as text, two decimals for
    /// designer pools and "0" for others.
    /// </summary>
    private class PoolExportData
    {
        public string Name;
        public string Length;
        public string Width;
    }

    /// <summary>
    /// One CSV row: length, width and depth parsed with the invariant culture.
    /// </summary>
    public class PoolInfoData
    {
        public float Length;
        public float Width;
        public float Depth;
    }

    /// <summary>
    /// Row of the last pool matched during ExportForMode2d, returned by GetPoolInfoData; it stays
    /// null until a match happens.
    /// </summary>
    private PoolInfoData _poolInfoData;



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

        folderPath = Application.persistentDataPath;
    }

    void Start()
    {
        // Source of the PleaseWaitUI component used by ExportPool.
        mainScene = GameObject.Find("MainScene");

        okButton.onClick.AddListener(() =>
        {
            userPressedOK = true;
            waitingInput = false;
            // Puts the OK button in its loading state while the export that this click resumes
            // runs.
            okButton.GetComponent<LoadingButton>().SetLoading(true, true);
        });
        cancelButton.onClick.AddListener(() =>
        {
            userPressedOK = false;
            waitingInput = false;
        });

        // The CSV may not be downloaded yet at Start; an empty result triggers one delayed retry.
        string csvData = GameManager.Instance.ExportDpDownloadManager.GetPoolDownloadedData();
        
        if (!string.IsNullOrEmpty(csvData))
        {
            PrepareDataFromCSVFile(csvData);
        }
        else
        {
            Debug.LogError("Error: Downloaded data is empty. Waiting To try again.");
            StartCoroutine(CheckDownloadedDataAgain());
        }
    }

    /// <summary>
    /// Single retry after 3.7 seconds. If the data is still empty, only an error is logged and
    /// _isCsvDataReady stays false, so exports skip depth scaling.
    /// </summary>
    private IEnumerator CheckDownloadedDataAgain()
    {
        yield return  new WaitForSeconds(3.7f);
        

        string csvData = GameManager.Instance.ExportDpDownloadManager.GetPoolDownloadedData();
        
        if (!string.IsNullOrEmpty(csvData))
        {
            PrepareDataFromCSVFile(csvData);
        }
        else
        {
            Debug.LogError("Error: Downloaded data is empty.");
        }
    }
    
    /// <summary>
    /// Parses the CSV into _poolsData. Line "abc,5,3,1.5" gives key "abc" with Length 5, Width 3
    /// and Depth 1.5. A non-numeric cell makes float.Parse throw, which leaves _isCsvDataReady
    /// unset.
    /// </summary>
    private void PrepareDataFromCSVFile(string csvData)
    {
        if (!string.IsNullOrEmpty(csvData))
        {
            var lines = csvData.Split('\n').ToList();


            // The first line is treated as a header and dropped.
            lines.RemoveAt(0);
            foreach (var line in lines)
            {
                var values = line.Split(',');

                // Split always yields at least one element, so values[0] is safe; rows with fewer
                // than four columns (including blank lines) are skipped.
                if(_poolsData.ContainsKey(values[0]) == false && values.Length > 3)
                {
                    PoolInfoData poolInfoData = new PoolInfoData();
                    poolInfoData.Length = float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture);
                    poolInfoData.Width = float.Parse(values[2], System.Globalization.CultureInfo.InvariantCulture);
                    poolInfoData.Depth = float.Parse(values[3], System.Globalization.CultureInfo.InvariantCulture);

                    _poolsData.Add(values[0], poolInfoData);
                }
            }

            _isCsvDataReady = true;
        }
        else
        {
            Debug.LogError("Downloaded csv file is empty.");
        }
    }

    private void ShowUI()
    {
        exportDPModal.Show();
        UsefullEvents.FireLockGuiDialogBox(true);
    }

    private void HideUI()
    {
        exportDPModal.Close();
        UsefullEvents.FireLockGuiDialogBox(false);
    }

    /// <summary>
    /// Main export. It checks for pools, asks for a folder name in the modal, creates the folder,
    /// saves the background (DP7) and a screenshot (DP6), then captures each pool's liner duplicate
    /// from three sides.
    /// </summary>
    public IEnumerator ExportPool()
    {
        PleaseWaitUI pleaseWaitUI = mainScene.GetComponent<PleaseWaitUI>();

        if (!CheckThereIsPoolInScene())
        {
            ShowMessageBox(_stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderError),
            _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageNoPoolsInScene));
            Debug.LogError("Error: No Pools in the scene");
            yield break;
        }
        else
        {
            Debug.Log($"Pools found in the scene {pools.Count}");
            ShowUI();
            // Root for all project folders; it is created if absent so the later CreateDirectory
            // calls only add one level.
            string exportMainPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/OneShot3DSuite/project";
            if(!Directory.Exists(exportMainPath))
            {
                Directory.CreateDirectory(exportMainPath);
            }
            userPressedOK = false;
            waitingInput = true;
            // Polls once per frame until a button listener clears waitingInput.
            while (waitingInput)
            {
                yield return null;
            }
            if (!userPressedOK)
            {
                HideUI();
                yield break;
            }

            bool folderIsCreated = false;

            // The typed name after FilterSpecialCharacters becomes the folder name. An empty
            // result falls back to numbered ProjectNN folders.
            string filteredInputField = inputField.text.FilterSpecialCharacters();

            HideUI();

            if (!string.IsNullOrEmpty(filteredInputField))
            {
                folderPath = exportMainPath + "/" + filteredInputField;

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                    // folderIsCreated is true only for a new folder; reusing an existing one makes
                    // the DP file names get a numeric suffix.
                    folderIsCreated = true;
                }
            }
            else
            {
                bool directoryExist = true;
                int counter = 1;
                // Tries Project01, Project02 and so on until one is absent. With Project01 and
                // Project02 present, counter reaches 3 and "Project03" is created; from 10 on
                // there is no leading zero ("Project10").
                while (directoryExist)
                {
                    string orderNumber = "/Project" + (counter < 10 ? $"0{counter}" : counter);
                    folderPath = exportMainPath + orderNumber;
                    directoryExist = Directory.Exists(folderPath);
                    counter += 1;
                }

                Directory.CreateDirectory(folderPath);
                folderIsCreated = true;
            }



            Debug.Log("Exporting to: " + folderPath);

            if (folderPath == null || folderPath.Length == 0)
            {
                ShowMessageBox(_stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderError),
                _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageFailedCreateFolder));
                Debug.LogError("Error: Failed to create folder.");
                pleaseWaitUI.enabled = false;
                pleaseWaitUI.SetDisplayIcon(false);
                yield break;
            }
            // pools is non-empty here, so FirstOrDefault returns the first pool. This name is
            // passed to GetDpCountNumber and then replaced inside the loop.
            string designerFileName = pools.FirstOrDefault().name.Replace("(Clone)", "");


            // In an existing folder holding two files whose paths contain "DP6", the suffix is
            // "_003", giving DP6_003 and DP7_003.png.
            var dpCount = folderIsCreated ? "" : "_" + GetDpCountNumber(folderPath, designerFileName);

            var designerFilePath = folderPath + "/DP6" + dpCount;
            var backGroundImagePath = folderPath + "/DP7" + dpCount + ".png";

            // The returned vector (on-screen image size and export size) is handed to the
            // screenshot so both images share the same dimensions.
            var finalSize = SaveBackGroundImageOnly(backGroundImagePath);

            Debug.Log($"image Size: " + finalSize.ToString());


            // Waits for the main camera's Screenshot coroutine with the DP6 path and that size
            // before the scene is changed for the pool captures.
            yield return StartCoroutine(Camera.main.GetComponent<Screenshot>().TakeScreenshotPC(true, true, null, designerFilePath + ".png", finalSize));
            yield return null;

            pleaseWaitUI.enabled = true;
            pleaseWaitUI.SetDisplayIcon(true);



            // Activated once for the whole loop; EndExportCapture turns it off on both the success
            // and the missing-liner paths.
            exportCamera.gameObject.SetActive(true);

            bool isDesignerPool = false;

            foreach (GameObject pool in pools)
            {
                if (pool.name.Contains(refrenceCustomPoolName))
                {
                    PoolExportData poolWhd = new PoolExportData();
                    Vector2 sizes = pool.GetComponent<Function_PoolDesigner>().GetSizeInMeter();
                    poolWhd.Length = sizes.x.ToString("F2");
                    poolWhd.Width = sizes.y.ToString("F2");
                    designerFileName = "designer";

                    poolWhd.Name = designerFileName;

                    string jsonWhd = JsonUtility.ToJson(poolWhd, true);

                    // Every pool writes the same os3dexport.json, so after the loop the file holds
                    // the entry of the last pool.
                    string filePathWhd = Path.Combine(folderPath, $"os3dexport.json");

                    SaveTextToPath(filePathWhd, jsonWhd);

                    isDesignerPool = true;
                }
                else
                {
                    PoolExportData poolWhd = new PoolExportData();
                    poolWhd.Length = "0";
                    poolWhd.Width = "0";
                    designerFileName = pool.name.Replace("(Clone)", "");
                    if (pool.name.Contains("_ref"))
                    {
                        // For a name containing "_ref", everything from the last underscore is
                        // cut: "pool12_ref(Clone)" becomes "pool12_ref", then "pool12".
                        designerFileName = designerFileName.Remove(designerFileName.LastIndexOf('_'));
                    }
                    poolWhd.Name = designerFileName;

                    string jsonWhd = JsonUtility.ToJson(poolWhd, true);

                    string filePathWhd = Path.Combine(folderPath, $"os3dexport.json");

                    SaveTextToPath(filePathWhd, jsonWhd);

                    isDesignerPool = false;
                }

                // The pool must have a direct child named "liner"; otherwise the export stops
                // after restoring the scene and hiding the wait indicator.
                Transform liner = pool.transform.Find("liner");
                if (liner == null)
                {
                    ShowMessageBox(_stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderError),
                    _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageLinerNull) + " " + pool.name);
                    Debug.LogError("Error: Liner is null for " + pool.name);
                    EndExportCapture();
                    pleaseWaitUI.enabled = false;
                    pleaseWaitUI.SetDisplayIcon(false);
                    yield break;
                }

                // The duplicate is parented to the pool's parent rather than the pool, so
                // deactivating the pool later does not deactivate the duplicate.
                GameObject duplicatedLiner = Instantiate(liner.gameObject, liner.position, liner.rotation, pool.transform.parent);
                // Zero rotation makes the world-space bounds follow the mesh axes, and the capture
                // yaw read from this transform becomes 0.
                duplicatedLiner.transform.rotation = Quaternion.Euler(Vector3.zero);
                MeshRenderer duplicatedLinerRender = duplicatedLiner.GetComponent<MeshRenderer>();
                duplicatedLinerRender.material = exportMaterial;
                duplicatedLiner.transform.localScale = pool.transform.localScale;
                duplicatedLiner.AddComponent<LinerBoundsTest>();
                duplicatedLiner.SetActive(true);


                // Depth scaling. CSV lengths are converted into bound units by the ratio of the
                // largest bound to the largest CSV side. With Length 8, Width 4, Depth 2, a
                // largest bound of 16 and a bound height of 2: desired height 2*16/8 = 4, factor
                // 2, and the Y scale doubles.
                if (_isCsvDataReady && !isDesignerPool)
                {
                    // The lookup key is the name before the last "_ref", or the whole name when
                    // absent. It is taken from pool.name, which may still contain "(Clone)".
                    var poolNameLength = pool.name.LastIndexOf("_ref");
                    string poolName = poolNameLength >= 0 ? pool.name.Substring(0, poolNameLength) : pool.name;
                    if (_poolsData.ContainsKey(poolName))
                    {
                        var poolData = _poolsData[poolName];

                        Debug.Log($"pool name: {poolName} , Depth: {poolData.Depth}, Length: {poolData.Length}, Width: {poolData.Width}");

                        var maxSize = Mathf.Max(poolData.Length, poolData.Width);

                        var boundSize = ReturnMaximumSize(duplicatedLinerRender.bounds);

                        var desiredSizeInBound = poolData.Depth * boundSize / maxSize;

                        var goalScaleValue = desiredSizeInBound / duplicatedLinerRender.bounds.size.y;

                        Debug.Log($"{goalScaleValue}, {desiredSizeInBound}");

                        duplicatedLiner.transform.localScale = new Vector3(duplicatedLiner.transform.localScale.x, duplicatedLiner.transform.localScale.y * goalScaleValue, duplicatedLiner.transform.localScale.z);
                    }


                }

                // Hides every tracked object, pools included, so only the duplicate is rendered in
                // the captures.
                DisableOtherObjectsInSceneExcept();

                // Order of the three captures; each writes folderPath/Top.png, Side.png or
                // Front.png, overwriting the files of the previous pool.
                yield return AdjustCameraToCaptureTop(pool, duplicatedLinerRender, isDesignerPool);
                yield return AdjustCameraToCaptureSide(pool, duplicatedLinerRender, isDesignerPool);
                yield return AdjustCameraToCaptureFront(pool, duplicatedLinerRender, isDesignerPool);

                // The duplicate is destroyed before the next pool, so each capture contains one
                // liner.
                Destroy(duplicatedLiner.gameObject);
            }

            EndExportCapture();

            ShowMessageBox(_stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderSuccess),
            _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageProjectDpExported));
            Debug.Log("Images exported completely to '" + folderPath + "'");

            pleaseWaitUI.SetDisplayIcon(false);
        }
    }

    /// <summary>
    /// Same per-pool capture as ExportPool, but without the modal, background or screenshot. It
    /// writes to persistentDataPath/mode2d and records the matched CSV row for GetPoolInfoData.
    /// </summary>
    public IEnumerator ExportForMode2d()
    {
        if (!CheckThereIsPoolInScene())
        {
            Debug.LogError("Error: No Pools in the scene");
            yield break;
        }

        string designerFileName = "mode2d";
        var exportPath = Application.persistentDataPath;

        if(!Directory.Exists(exportPath))
        {
            Directory.CreateDirectory(exportPath);
            Debug.LogError("Error: Export path not found. " + exportPath);
        }

        folderPath = exportPath + "/" + designerFileName;

        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        Debug.Log("Exporting to: " + folderPath);

        if (folderPath == null || folderPath.Length == 0)
        {
            ShowMessageBox(_stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderError),
            _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageFailedCreateFolder));
            Debug.LogError("Error: Failed to create folder. " + folderPath);
            yield break;
        }

        designerFileName = pools.FirstOrDefault().name.Replace("(Clone)", "");

        yield return null;

        exportCamera.gameObject.SetActive(true);

        bool isDesignerPool = false;

        foreach (GameObject pool in pools)
        {
            if (pool.name.Contains(refrenceCustomPoolName))
            {
                PoolExportData poolWhd = new PoolExportData();
                Vector2 sizes = pool.GetComponent<Function_PoolDesigner>().GetSizeInMeter();
                poolWhd.Length = sizes.x.ToString("F2");
                poolWhd.Width = sizes.y.ToString("F2");
                designerFileName = "designer";

                poolWhd.Name = designerFileName;

                string jsonWhd = JsonUtility.ToJson(poolWhd, true);

                string filePathWhd = Path.Combine(folderPath, $"os3dexport.json");

                SaveTextToPath(filePathWhd, jsonWhd);

                isDesignerPool = true;
            }
            else
            {
                PoolExportData poolWhd = new PoolExportData();
                poolWhd.Length = "0";
                poolWhd.Width = "0";
                designerFileName = pool.name.Replace("(Clone)", "");
                if (pool.name.Contains("_ref"))
                {
                    designerFileName = designerFileName.Remove(designerFileName.LastIndexOf('_'));
                }
                poolWhd.Name = designerFileName;

                string jsonWhd = JsonUtility.ToJson(poolWhd, true);

                string filePathWhd = Path.Combine(folderPath, $"os3dexport.json");

                SaveTextToPath(filePathWhd, jsonWhd);

                isDesignerPool = false;
            }

            Transform liner = pool.transform.Find("liner");
            if (liner == null)
            {
                ShowMessageBox(_stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderError),
                _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageLinerNull) + " " + pool.name);
                Debug.LogError("Error: Liner is null for " + pool.name);
                EndExportCapture();
                yield break;
            }

            GameObject duplicatedLiner = Instantiate(liner.gameObject, liner.position, liner.rotation, pool.transform.parent);
            duplicatedLiner.transform.rotation = Quaternion.Euler(Vector3.zero);
            MeshRenderer duplicatedLinerRender = duplicatedLiner.GetComponent<MeshRenderer>();
            duplicatedLinerRender.material = exportMaterial;
            duplicatedLiner.transform.localScale = pool.transform.localScale;
            duplicatedLiner.AddComponent<LinerBoundsTest>();
            duplicatedLiner.SetActive(true);

           
            if (_isCsvDataReady && !isDesignerPool)
            {
                var poolNameLength = pool.name.LastIndexOf("_ref");
                string poolName = poolNameLength >= 0 ? pool.name.Substring(0, poolNameLength) : pool.name;
                if (_poolsData.ContainsKey(poolName))
                {
                    var poolData = _poolsData[poolName];
                    // Only this export stores the row; each match replaces the earlier one.
                    _poolInfoData = poolData;

                    Debug.Log($"pool name: {poolName} , Depth: {poolData.Depth}, Length: {poolData.Length}, Width: {poolData.Width}");

                    var maxSize = Mathf.Max(poolData.Length, poolData.Width);

                    var boundSize = ReturnMaximumSize(duplicatedLinerRender.bounds);

                    var desiredSizeInBound = poolData.Depth * boundSize / maxSize;

                    var goalScaleValue = desiredSizeInBound / duplicatedLinerRender.bounds.size.y;

                    Debug.Log($"{goalScaleValue}, {desiredSizeInBound}");

                    duplicatedLiner.transform.localScale = new Vector3(duplicatedLiner.transform.localScale.x, duplicatedLiner.transform.localScale.y * goalScaleValue, duplicatedLiner.transform.localScale.z);

                }
                else
                {
                    Debug.LogError($"Error: Pool data not found for {poolName}. Please check the CSV data.");
                }


            }
            else
            {
                // Logged for designer pools as well, because they never use CSV data.
                Debug.LogError($"Error: Pool data is null for {pool.name}, isCsvDataReady: {_isCsvDataReady} , isDesignerPool: {isDesignerPool}");
            }

            DisableOtherObjectsInSceneExcept();

            yield return AdjustCameraToCaptureTop(pool, duplicatedLinerRender, isDesignerPool);
            yield return AdjustCameraToCaptureSide(pool, duplicatedLinerRender, isDesignerPool);
            yield return AdjustCameraToCaptureFront(pool, duplicatedLinerRender, isDesignerPool);

            Destroy(duplicatedLiner.gameObject);
        }

        EndExportCapture();
    }

    /// <summary>
    /// Returns the row last stored by ExportForMode2d, or null if no pool has matched yet.
    /// </summary>
    public PoolInfoData GetPoolInfoData()
    {
        return _poolInfoData;
    }

    /// <summary>
    /// Resizes the background texture to 2100 px wide with the on-screen aspect. An on-screen size
    /// of 1600x900 gives 2100x1181.25, cast to 2100x1181 for the PNG; the returned vector keeps the
    /// uncut 1181.25.
    /// </summary>
    private Vector4 SaveBackGroundImageOnly(string path)
    {
        var bgImg = FindObjectOfType<BgImgManager>();
        var imageSize = bgImg.GetImageSizeToScreen();
        var exportSize = new Vector2(targetDefaultWidth, targetDefaultWidth * imageSize.y / imageSize.x);
        var texture = CropScale.ScaleTexture(bgImg.GetBackGroundTexture().DeCompress(), (int)exportSize.x, (int)exportSize.y);
        var bytes = texture.EncodeToPNG();
        SaveBytesToPath(path, bytes);
        // The scaled texture is destroyed once its PNG bytes are written.
        Destroy(texture);
        return new Vector4(imageSize.x, imageSize.y, exportSize.x, exportSize.y);
    }

    /// <summary>
    /// Next index for DP files: count of files in path whose path contains "DP6", plus one, as
    /// three digits (0 files → "001").
    /// </summary>
    private string GetDpCountNumber(string path, string poolName)
    {
        var designerFiles = Directory.GetFiles(path).Where(file => file.Contains("DP6")).ToList();
        var number = (designerFiles.Count + 1).ToString("D3");

        return number;
    }

    /// <summary>
    /// Refreshes both pools and objectsInScene from ObjInstanciation and returns whether any
    /// tracked object has the type "pool". Every tracked object needs an ObjData component for the
    /// type check.
    /// </summary>
    private bool CheckThereIsPoolInScene()
    {
        pools.Clear();
        objectsInScene = ObjInstanciation.Instance.GetInstantiatedObjects();
        if (objectsInScene == null || objectsInScene.Count == 0)
        {
            return false;
        }
        foreach (var objInScene in objectsInScene)
        {
            if (objInScene.GetComponent<ObjData>().ObjectModel.GetObjectType() == "pool")
            {
                pools.Add(objInScene);
            }
        }

        if (pools.Count > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads back the texture assigned to exportCamera by the calling AdjustCamera method and saves
    /// it as the side's PNG in folderPath.
    /// </summary>
    private IEnumerator CaptureImage(GameObject pool, ImageSide imageSide, bool isDesignerPool = false)
    {
        RenderTexture cameraTexture = exportCamera.targetTexture;
        // Waits for the frame to finish so the camera has rendered into its new target before the
        // read.
        yield return new WaitForEndOfFrame();
        Texture2D image = new Texture2D(cameraTexture.width, cameraTexture.height, TextureFormat.RGBA32, false);

        var asyncAction = AsyncGPUReadback.Request(cameraTexture);
        // Blocks until the GPU copy is ready, so the data can be read on the same frame.
        asyncAction.WaitForCompletion();

        yield return new WaitForEndOfFrame();

        // The raw bytes must match the RGBA32 size of the texture created from the render target's
        // width and height.
        image.LoadRawTextureData(asyncAction.GetData<byte>());
        image.Apply();
        byte[] bytes = image.EncodeToPNG();

        Destroy(image);
        string fileName = $"{imageSide}.png";

        string path = folderPath + "/" + fileName;

        SaveBytesToPath(path, bytes);

        Debug.Log("Camera capture saved at: " + path);
    }

    /// <summary>
    /// Top view: camera pitched 90° to look down, placed above the bounds center, framing the X and
    /// Z extents.
    /// </summary>
    private IEnumerator AdjustCameraToCaptureTop(GameObject pool, MeshRenderer targetRenderer, bool isDesignerPool = false)
    {
        if (exportCamera == null || targetRenderer == null)
        {
            Debug.LogError("Camera or MeshRenderer not assigned!");
            yield break;
        }

        // Must run before the RenderTexture is created because it sets textureSize.
        float orthographicValue = GetOrthographicValue(targetRenderer.bounds.size.x, targetRenderer.bounds.size.z, targetRenderer.bounds);

        exportCamera.orthographicSize = orthographicValue;
        exportCamera.transform.eulerAngles = new Vector3(90, targetRenderer.transform.eulerAngles.y, 0);
        // The offset adds the liner's Y position plus 40 to the center, lifting the camera above
        // the mesh.
        exportCamera.transform.position = targetRenderer.bounds.center +
                                          new Vector3(0, targetRenderer.transform.position.y + 40f, 0f);


        RenderTexture finalRender = new RenderTexture(textureSize.x, textureSize.y, 0);
        finalRender.format = RenderTextureFormat.ARGB32;
        exportCamera.targetTexture = finalRender;



        yield return CaptureImage(pool, ImageSide.Top, isDesignerPool);

        // The camera keeps pointing at this destroyed texture until the next view assigns one or
        // EndExportCapture clears it.
        Destroy(finalRender);
    }

    /// <summary>
    /// Side view: a level camera with the liner's yaw, 80 units behind the center along -forward,
    /// framing the X and Y extents.
    /// </summary>
    private IEnumerator AdjustCameraToCaptureSide(GameObject pool, MeshRenderer targetRenderer, bool isDesignerPool = false)
    {
        float orthographicValue = GetOrthographicValue(targetRenderer.bounds.size.x, targetRenderer.bounds.size.y, targetRenderer.bounds);

        exportCamera.orthographicSize = orthographicValue;
        exportCamera.transform.eulerAngles = new Vector3(0, targetRenderer.transform.eulerAngles.y, 0);
        exportCamera.transform.position = targetRenderer.bounds.center -
                                          targetRenderer.transform.forward * 80f;



        RenderTexture finalRender = new RenderTexture(textureSize.x, textureSize.y, 0);
        finalRender.format = RenderTextureFormat.ARGB32;
        exportCamera.targetTexture = finalRender;

        yield return CaptureImage(pool, ImageSide.Side, isDesignerPool);

        Destroy(finalRender);
    }

    /// <summary>
    /// Front view: yaw turned 90° so the camera looks along the liner's right axis, 80 units back
    /// along -right, framing the Z and Y extents.
    /// </summary>
    private IEnumerator AdjustCameraToCaptureFront(GameObject pool, MeshRenderer targetRenderer, bool isDesignerPool = false)
    {
        float orthographicValue = GetOrthographicValue(targetRenderer.bounds.size.z, targetRenderer.bounds.size.y, targetRenderer.bounds);

        exportCamera.orthographicSize = orthographicValue;
        exportCamera.transform.eulerAngles = new Vector3(0, targetRenderer.transform.eulerAngles.y + 90, 0);
        exportCamera.transform.position = targetRenderer.bounds.center -
                                          targetRenderer.transform.right * 80f;



        RenderTexture finalRender = new RenderTexture(textureSize.x, textureSize.y, 0);
        finalRender.format = RenderTextureFormat.ARGB32;
        exportCamera.targetTexture = finalRender;

        yield return CaptureImage(pool, ImageSide.Front, isDesignerPool);

        Destroy(finalRender);
    }

    /// <summary>
    /// Sets textureSize for a view and returns the orthographic half-height. With A=10, B=4 and a
    /// largest bound of 10: width 2100, height 840, both aspects 2.5, so the result is 2 and the
    /// 4-unit height fills the image. A zero extent gives a texture height of 0.
    /// </summary>
    private float GetOrthographicValue(float boundA, float boundB, Bounds bounds)
    {
        float defaultWidth = GetDefaultWidth(bounds, boundA, boundB);

        float defaultHeigth = defaultWidth * (Mathf.Min(boundA, boundB) / Mathf.Max(boundA, boundB));

        textureSize = new Vector2Int((int)defaultWidth, Mathf.FloorToInt(defaultHeigth));

        float targetAspect = defaultWidth / defaultHeigth;

        float desiredAspect = boundA / boundB;


        // The orthographic size is half the visible height; a wider target keeps B/2, otherwise
        // the height grows by the aspect ratio.
        if (targetAspect >= desiredAspect)
        {
            return boundB / 2.0f;
        }
        else
        {
            float scale = desiredAspect / targetAspect;
            return (boundB / 2.0f) * scale;
        }
    }

    /// <summary>
    /// Keeps the same pixels per unit in all views. For bounds 10x2x4, top (10,4) and side (10,2)
    /// get 2100 px, front (4,2) gets 840 px: 210 px per unit each.
    /// </summary>
    private float GetDefaultWidth(Bounds bounds, float boundA, float boundB)
    {
        float maximumSizeInModel = ReturnMaximumSize(bounds);
        return targetDefaultWidth * (Mathf.Max(boundA, boundB) / maximumSizeInModel);
    }

    private float ReturnMaximumSize(Bounds bounds)
    {
        return Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z));
    }

    /// <summary>
    /// Deactivates every object in objectsInScene; ReEnableObjectsInScene undoes it.
    /// </summary>
    private void DisableOtherObjectsInSceneExcept()
    {
        foreach (GameObject sceneObject in objectsInScene)
        {
            sceneObject.SetActive(false);
        }
    }

    /// <summary>Shows the scene's objects again and turns the export camera off.</summary>
    private void EndExportCapture()
    {
        ReEnableObjectsInScene();
        // Detaches the last capture texture, which has already been destroyed, before the camera
        // is turned off.
        exportCamera.targetTexture = null;
        exportCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets every tracked object active, whatever its state was before the export.
    /// </summary>
    private void ReEnableObjectsInScene()
    {
        foreach (GameObject sceneObject in objectsInScene)
        {
            sceneObject.SetActive(true);
        }
    }

    private void ShowMessageBox(string header, string message)
    {
        ModalsManager.Instance.ShowInfoModal(header, message, textAlignment: TextAlignmentOptions.Center);
    }

    /// <summary>
    /// Known I/O errors are only logged, so the export goes on without that file; any other
    /// exception is logged and thrown again. DirectoryNotFound and PathTooLong derive from
    /// IOException, so their handlers must stay before it.
    /// </summary>
    private void SaveBytesToPath(string path, byte[] bytes)
    {
        try
        {
            File.WriteAllBytes(path, bytes);
        }
        catch (DirectoryNotFoundException ex)
        {
            Debug.LogError("Directory not found: " + ex.Message);
        }
        catch (PathTooLongException ex)
        {
            Debug.LogError("The specified path, file name, or both exceed the system-defined maximum length: " + ex.Message);
        }
        catch (IOException ex)
        {
            Debug.LogError("An I/O error occurred while opening the file: " + ex.Message);
        }
        catch (UnauthorizedAccessException ex)
        {
            Debug.LogError("The caller does not have the required permission, or the path is read-only: " + ex.Message);
        }
        catch (NotSupportedException ex)
        {
            Debug.LogError("Path is in an invalid format: " + ex.Message);
        }
        catch (Exception ex)
        {
            Debug.LogError("An unknown error occurred: " + ex.Message);
            throw ex;
        }

    }

    /// <summary>
    /// Text counterpart of SaveBytesToPath with the same handling: known I/O errors are logged and
    /// swallowed, others are rethrown.
    /// </summary>
    private void SaveTextToPath(string path, string data)
    {
        try
        {
            File.WriteAllText(path, data);
        }
        catch (DirectoryNotFoundException ex)
        {
            Debug.LogError("Directory not found: " + ex.Message);
        }
        catch (PathTooLongException ex)
        {
            Debug.LogError("The specified path, file name, or both exceed the system-defined maximum length: " + ex.Message);
        }
        catch (IOException ex)
        {
            Debug.LogError("An I/O error occurred while opening the file: " + ex.Message);
        }
        catch (UnauthorizedAccessException ex)
        {
            Debug.LogError("The caller does not have the required permission, or the path is read-only: " + ex.Message);
        }
        catch (NotSupportedException ex)
        {
            Debug.LogError("Path is in an invalid format: " + ex.Message);
        }
        catch (Exception ex)
        {
            Debug.LogError("An unknown error occurred: " + ex.Message);
            throw ex;
        }

    }
}
