/*
 * Keeps one persistent controller that sets up language and culture at startup, moves the app
 * between the activation, main menu, tutorial and montage scenes, and fills each new montage with
 * a background picture and its settings. Each loader is a coroutine that shows the loading
 * indicator, waits for the scene to finish loading plus one more frame so the scene's objects
 * exist, and only then calls the scene's static controllers. Loaders that end in the montage call
 * StartAutoSaving, which puts appState into Montage so that Update starts saving on a timer.
 * appState and the autosave timestamp are the state shared between the loaders and Update.
 */
using Zalnorel.Global;
using Zalnorel.Managers;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace RentaRa.Managers
{
    /// <summary>
    /// Exposes itself through the static Instance field so scene code can reach the loaders and the
    /// serialized managers without holding a reference.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance;

        [SerializeField] private GameObject loadingIndicator;


        [SerializeField] private ObjLibManager objLibManager;
        [SerializeField] private LibraryLoaderManager libraryLoaderManager;
        [SerializeField] private AppSettingsLoader appSettingsLoader;
        [SerializeField] private ExportDpDownloadManager exportDpDownloadManager;
        [SerializeField] private UsefullData usefullData;

        [Header("Tutorial")]
        [SerializeField] private GameObject tutorialMainMenuPrefab;


        [Header("IOS native functions prefab")]
        [SerializeField] private GameObject iosCameraCapturePrefab;

        /// <summary>
        /// Read once, before the montage scene loads, to capture the device attitude that goes with
        /// a camera photo.
        /// </summary>
        [SerializeField] GyroAttitudeProvider gyroAttitudeProvider;

        [Header("Videos")]
        [SerializeField] private VideoClip[] backgroundVideoClips;

        #region Getter
        public AppSettingsLoader AppSettingsLoader => appSettingsLoader;
        public ObjLibManager ObjLibManager => objLibManager;
        public ExportDpDownloadManager ExportDpDownloadManager => exportDpDownloadManager;
        public UsefullData UsefullData => usefullData;
        #endregion



        [HideInInspector] public AppState appState;
        [HideInInspector] public bool InExitRequest;
        #region Montage

        /// <summary>
        /// Interval in minutes, so Update compares it with seconds by multiplying by 60; the
        /// default 5 gives 300 seconds.
        /// </summary>
        [HideInInspector] public float minutesToCallAutoSave = 5f;
        private float _lastTimeAutoSaveCalled = 0f;
        #endregion

        [HideInInspector] public UnityEvent<float> OnResolutionScaleChanged;
        /// <summary>
        /// -1 means no clip has been chosen yet; GetBackgroundVideoClip replaces it on its first
        /// call.
        /// </summary>
        private int _selectedVideoClipIndex = -1;


        [Space]
        public bool UnlimitedLicence = false;


        /// <summary>
        /// Guards against opening a second tutorial menu while one is running; the tutorial's
        /// completion callback clears it.
        /// </summary>
        private bool _tutorialStarted = false;

        private string dpSavePath = "";

        private void Awake()
        {
            // The first instance becomes the singleton. Any later copy, such as one in a reloaded
            // scene, destroys itself and returns, so the setup below runs only once.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            DontDestroyOnLoad(gameObject);

            Application.runInBackground = true;
            Application.targetFrameRate = 60;

            // The path is fixed here and ReturnToMainMenuFromMontage deletes the file at that
            // path.
            dpSavePath = Application.persistentDataPath + "/AutoSaveDP.cubdp";

            // The saved language code falls back to "en" and is copied under the plain "language"
            // key as well.
            string language = PlayerPrefs.GetString(StaticStrings.languageSaveId, "en");
            PlayerPrefs.SetString("language", language);

            // The localization locale uses "es" where the app stores "sp"; every other code is
            // passed through unchanged.
            string locale = language == "sp" ? "es" : language;
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(locale);

            // A code other than the five listed loads no string table through TextManager, while
            // the localization locale is still set above.
            switch (language)
            {
                case "en":
                    TextManager.LoadLanguage("strings_en");
                    break;

                case "fr":
                    TextManager.LoadLanguage("strings_fr");
                    break;

                case "sp":
                    TextManager.LoadLanguage("strings_sp");
                    break;

                case "it":
                    TextManager.LoadLanguage("strings_it");
                    break;

                case "de":
                    TextManager.LoadLanguage("strings_de");
                    break;
            }

            // The flag is 0 until ModifyOldSaveImagesToImprovePerfomance has run once and stored
            // 1, so the conversion happens on a single launch only.
            if (PlayerPrefs.GetInt(StaticStrings.isNewSaveFileImagesModifiedSaveID, 0) == 0)
            {
                ModifyOldSaveImagesToImprovePerfomance();
            }
        }

        private void Start()
        {
            // Makes number formatting and parsing use '.' as the decimal separator on every
            // device, which the config and save parsing rely on.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private void Update()
        {
            // Autosave runs only in the montage state, once the interval has passed since the last
            // save or since the montage was loaded.
            if (appState == AppState.Montage && Time.time - _lastTimeAutoSaveCalled > minutesToCallAutoSave * 60)
            {
                // While a modal is open the timestamp stays unchanged, so the check passes again
                // every frame and the save runs as soon as the modal closes.
                if (!UI.ModalsManager.Instance.ISModalOpened())
                {
                    _lastTimeAutoSaveCalled = Time.time;
                    StartCoroutine(SaveMontageToAutoSave());
                }
            }
        }

        /// <summary>
        /// Chooses a clip at random on the first call and returns that same clip for the rest of
        /// the session.
        /// </summary>
        public VideoClip GetBackgroundVideoClip()
        {
            if(_selectedVideoClipIndex == -1)
            {
                // The integer overload excludes the upper bound, so with three clips the index is
                // 0, 1 or 2; the array needs at least one clip.
                _selectedVideoClipIndex = UnityEngine.Random.Range(0, backgroundVideoClips.Length);
            }
            
            return backgroundVideoClips[_selectedVideoClipIndex];
        }

        public void OnTutorialButtonPressed()
        {
            if(_tutorialStarted)
            {
                return;
            }

            _tutorialStarted = true;
            // The callback resets the guard when the tutorial ends so the button works again.
            Instantiate(tutorialMainMenuPrefab).GetComponent<RentaRa.Tutorial.TutorialMainMenuManger>().StartTutorial(()=> { _tutorialStarted = false; });
           
        }

        public void ShowHowCanStartTutorialLater()
        {
            Instantiate(tutorialMainMenuPrefab).GetComponent<RentaRa.Tutorial.TutorialMainMenuManger>().ShowHowCanStartTutorialLater();
        }

        public void LoadTutorialScene()
        {
            StartCoroutine(LoadTutorialRoutine());
        }

        /// <summary>
        /// Takes the first phototheque picture before the scene changes, loads the tutorial scene,
        /// and sets up the background the same way LoadMontageWithBGTexture does. It never calls
        /// StartAutoSaving, so no autosave runs during the tutorial.
        /// </summary>
        IEnumerator LoadTutorialRoutine()
        {
            var texture = UI.ModalsManager.Instance.PickLibraryPhotoModal.GetTextureFromPhototheque(0);
            SetLoadingIndicatorState(true);
            // The short wait lets the loading indicator draw before the scene load starts.
            yield return new WaitForSeconds(0.25f);
            var scene = SceneManager.LoadSceneAsync(StaticStrings.SceneNames.Tutorial);
            yield return scene;
            // The extra frame lets the new scene's objects finish initialising before the static
            // PC and MontageController references are used.
            yield return null;
            MontageController.sm.SetBackground(texture, true, texture.name);
            PC.objGUIMenuMain.bpresetPhoto = true;
            PC.objGUIMenuMain.SetStarter(true, false, false);
            GameObject.Find("mainCam").GetComponent<MainCamManager>().SetRectsOnResize();

            StartMontageManager.ActivatePostProcessEffects(true);

            // The optional config text asset has the same name as the picture. Each line is
            // "key=value" with an invariant-culture float, so every line must contain '='. Keys
            // not listed below are ignored.
            TextAsset textAssetConfig = Resources.Load("phototheque/configs/" + texture.name, typeof(TextAsset)) as TextAsset;
            if (textAssetConfig != null)
            {
                StringReader sr = new StringReader(textAssetConfig.text);
                string line = "";
                do
                {
                    line = sr.ReadLine();
                    if (line != null)
                    {
                        string key = line.Substring(0, line.IndexOf("="));
                        float value = float.Parse(line.Substring(line.IndexOf("=") + 1), CultureInfo.InvariantCulture);
                        switch (key)
                        {
                            case "Inclinaison":
                                PC.objSceneControl.InitTilt(value);
                                break;

                            case "Echelle":
                                // Stored scale is multiplied by ten, so Echelle=0.5 gives 5.
                                PC.objSceneControl.InitScale(value * 10f);
                                break;

                            case "Hauteur":
                                // Height is scaled by ten and inverted, so Hauteur=1.2 gives -12.
                                PC.objSceneControl.InitHeight(value * -10);
                                break;

                            case "Rotation":
                                PC.objSceneControl.InitPan(value);
                                break;

                            case "Perspective":
                                PC.objSceneControl.InitPerspective(value);
                                break;

                            case "Roulis":
                                PC.objSceneControl.InitRoll(value);
                                break;

                            case "Heure":
                                PC.objLightConfiguration.InitLightTime(value);
                                break;

                            case "Orientation":
                                PC.objLightConfiguration.initAzimut(value);
                                break;

                            case "Luminosite":
                                PC.objLightConfiguration.InitLightLuminosity(value);
                                break;

                            case "Nuit":
                                // Only exactly 1 selects night mode; any other value, such as 0 or
                                // 2, selects day.
                                PC.objLightConfiguration.UpdateNightMode((value == 1) ? DayNightModeEnum.Night : DayNightModeEnum.Day);
                                break;

                            case "RotationSpecLightAprem":

                                // Adds a turn of the given degrees about the Y axis on top of the
                                // light's current rotation; 0 leaves it untouched.
                                if (value != 0)
                                {
                                    Quaternion rot = GameObject.Find("SpecLight").transform.rotation;
                                    rot *= Quaternion.Euler(0, value, 0);
                                    GameObject.Find("SpecLight").transform.rotation = rot;
                                }
                                break;
                        }
                    }
                }
                while (line != null);
                sr.Close();
            }

            // Saved after the config values are applied, so the backup records the preset state.
            PC.objSceneControl.SaveBkup();

            OnLoadingMontageDone();
            Tutorial.TutorialMontageManger.Instance.StartTutorial();
        }


        /// <summary>
        /// Loads the main menu after activation and then loads the libraries, which the return from
        /// the montage does not repeat.
        /// </summary>
        public void LoadMainMenuSceneFromActivation() => StartCoroutine(LoadMainMenuFromActivationRoutine());
        IEnumerator LoadMainMenuFromActivationRoutine()
        {
            AsyncOperation sceneAsync = SceneManager.LoadSceneAsync(StaticStrings.SceneNames.MainMenu);
            yield return sceneAsync;
            yield return null;
            appState = AppState.MainMenu;
            UnityEngine.Debug.Log("Loaded Main menu");
            libraryLoaderManager.LoadLibraries();
        }

        public void ReturnToMainMenuFromMontage()
        {
            StartCoroutine(ReturnToMainMenuFromMontageRoutine());
            // StartCoroutine returns at the coroutine's first yield, so this file is deleted while
            // the main menu is still loading.
            if (File.Exists(dpSavePath))
            {
                File.Delete(dpSavePath);
            }
        }

        IEnumerator ReturnToMainMenuFromMontageRoutine()
        {
            AsyncOperation sceneAsync = SceneManager.LoadSceneAsync(StaticStrings.SceneNames.MainMenu);
            yield return sceneAsync;
            yield return null;
            // Leaving the montage state stops Update from autosaving.
            appState = AppState.MainMenu;
            UnityEngine.Debug.Log("Loaded Main menu");
            UI.MainMenu.MainMenuManager.Instance.CanvasMainMenu.ShowMainMenu();
        }

        public void LoadActivationScene()
        {
            appState = AppState.ActivationMenu;
            // Loads synchronously, unlike the other scene changes, and shows no loading indicator.
            SceneManager.LoadScene(StaticStrings.SceneNames.Activation);
        }


        public void LoadSavedCubFileFromPath(string path, bool isFullPath = true, bool showMessage = false)
        {
            StartCoroutine(LoadMontage(path, isFullPath, showMessage));
        }

        /// <summary>
        /// Loads the montage scene, frees the previous scene's unused assets, then waits until the
        /// montage object has fully read the saved file before hiding the indicator and starting
        /// the autosave timer.
        /// </summary>
        IEnumerator LoadMontage(string path, bool isFullPath = true, bool showMessage = true)
        {
            SetLoadingIndicatorState(true);
            yield return new WaitForSeconds(0.25f);
            AsyncOperation sceneAsync = SceneManager.LoadSceneAsync(StaticStrings.SceneNames.Montage);
            yield return sceneAsync;
            yield return null;
            yield return Resources.UnloadUnusedAssets();
            yield return StartCoroutine(PC.objMontage.LoadMontage(path, isFullPath, showMessage));
            OnLoadingMontageDone();
            UnityEngine.Debug.Log("Load Cub File FINISH!");
            StartAutoSaving();
        }
        

        public void LoadMontageSceneWithBgTexture(Texture2D bgTexture)
        {
            // The scene is loaded only when the call comes from the main menu. From any other
            // scene the background and settings are applied to the current scene.
            StartCoroutine(LoadMontageWithBGTexture(bgTexture,  SceneManager.GetActiveScene().name.Equals( StaticStrings.SceneNames.MainMenu)));
        }

        /// <summary>
        /// Shares the setup steps and config keys with LoadTutorialRoutine. When no scene is loaded
        /// the indicator is not touched and OnLoadingMontageDone is skipped, but autosaving still
        /// restarts.
        /// </summary>
        IEnumerator LoadMontageWithBGTexture(Texture2D bgTexture, bool loadScene = true)
        {
            if (loadScene)
            {
                SetLoadingIndicatorState(true);
                yield return new WaitForSeconds(0.25f);
                AsyncOperation sceneAsync = SceneManager.LoadSceneAsync(StaticStrings.SceneNames.Montage);
                yield return sceneAsync;
                yield return null;
            }

            MontageController.sm.SetBackground(bgTexture, true, bgTexture.name);
            PC.objGUIMenuMain.bpresetPhoto = true;
            PC.objGUIMenuMain.SetStarter(true, false, false);
            GameObject.Find("mainCam").GetComponent<MainCamManager>().SetRectsOnResize();

            StartMontageManager.ActivatePostProcessEffects(true);

            TextAsset textAssetConfig = Resources.Load("phototheque/configs/" + bgTexture.name, typeof(TextAsset)) as TextAsset;
            if (textAssetConfig != null)
            {
                StringReader sr = new StringReader(textAssetConfig.text);
                string line = "";
                do
                {
                    line = sr.ReadLine();
                    if (line != null)
                    {
                        string key = line.Substring(0, line.IndexOf("="));
                        float value = float.Parse(line.Substring(line.IndexOf("=") + 1), CultureInfo.InvariantCulture);
                        switch (key)
                        {
                            case "Inclinaison":
                                PC.objSceneControl.InitTilt(value);
                                break;

                            case "Echelle":
                                PC.objSceneControl.InitScale(value * 10f);
                                break;

                            case "Hauteur":
                                PC.objSceneControl.InitHeight(value * -10);
                                break;

                            case "Rotation":
                                PC.objSceneControl.InitPan(value);
                                break;

                            case "Perspective":
                                PC.objSceneControl.InitPerspective(value);
                                break;

                            case "Roulis":
                                PC.objSceneControl.InitRoll(value);
                                break;

                            case "Heure":
                                PC.objLightConfiguration.InitLightTime(value);
                                break;

                            case "Orientation":
                                PC.objLightConfiguration.initAzimut(value);
                                break;

                            case "Luminosite":
                                PC.objLightConfiguration.InitLightLuminosity(value);
                                break;

                            case "Nuit":
                                PC.objLightConfiguration.UpdateNightMode((value == 1) ? DayNightModeEnum.Night : DayNightModeEnum.Day);
                                break;

                            case "RotationSpecLightAprem":

                                if (value != 0)
                                {
                                    Quaternion rot = GameObject.Find("SpecLight").transform.rotation;
                                    rot *= Quaternion.Euler(0, value, 0);
                                    GameObject.Find("SpecLight").transform.rotation = rot;
                                }
                                break;
                        }
                    }
                }
                while (line != null);
                sr.Close();
            }

            PC.objSceneControl.SaveBkup();

            if (loadScene)
            {
                OnLoadingMontageDone();
            }
            StartAutoSaving();
        }

        public void LoadMontageSceneFromPath(string path)
        {
            UnityEngine.Debug.Log("Loading Montage image from path: " + path);
            StartCoroutine(LoadMontageFromPath(path));
        }

        IEnumerator LoadMontageFromPath(string path)
        {
            SetLoadingIndicatorState(true);
            yield return new WaitForSeconds(0.25f);

            // Returns null on failure, so the routine hides the indicator and stops before any
            // scene change.
            Texture2D _textureTemp = NativeGallery.LoadImageAtPath(path, -1, false, true, false);
            if (_textureTemp == null)
            {
                UnityEngine.Debug.LogError("Could not load image at path: " + path);
                SetLoadingIndicatorState(false);
                yield break;
            }
            yield return new WaitForEndOfFrame();

            UnityEngine.Debug.Log($"Texture loaded from path: {path}, width: {_textureTemp.width}, height: {_textureTemp.height}");
            // Pictures larger than 1920x1080 in either dimension are shrunk in place, keeping
            // their aspect ratio; for example a 4000x3000 photo exceeds both bounds and is resized
            // before the scene loads.
            if (_textureTemp.width > 1920 || _textureTemp.height > 1080)
            {
                Rect rSize = Zalnorel.Tools.ImgUtils.ResizeImagePreservingRatio(_textureTemp.width, _textureTemp.height, 1920f, 1080f);
                Zalnorel.Tools.ImgUtils.Point(_textureTemp, (int)rSize.width, (int)rSize.height, true);
                _textureTemp.Apply();
            }

            AsyncOperation sceneAsync = SceneManager.LoadSceneAsync(StaticStrings.SceneNames.Montage);
            yield return sceneAsync;
            yield return null;
            // A picture from a path gets no preset config, so the scene controls are initialised
            // with their defaults and the tilt settings are opened at the end.
            MontageController.sm.SetBackground(_textureTemp, false, path);
            CamLoupeUpdater.Instance.ActiveBackGroundCamera(false);
            PC.objSceneControl.Init();
            PC.objGUIMenuMain.SetStarter(true, false, false);

            yield return new WaitForEndOfFrame();
            // Memory is cleared after the scene and texture are in place and before the montage is
            // handed to the user.
            yield return MemoryController.ClearMemory(false, false);
            PC.objLightConfiguration.UpdateNightMode(DayNightModeEnum.Day);
            OnLoadingMontageDone();
            StartAutoSaving();
            yield return null;

            MontageManager.Instance.CanvasMontage.OpenSceneTiltSettings();
        }

        public void LoadMontageFromImageTexture(Texture2D texture)
        {
            UnityEngine.Debug.Log("Loading Montage from texture file");
            StartCoroutine(LoadMontageFromTexture(texture));
        }

        /// <summary>
        /// Sets up a montage from a camera texture. It records the gyroscope attitude and device
        /// orientation before the scene changes, corrects and resizes the texture, loads the
        /// montage scene, aims the camera from the recorded attitude, and opens the 3D scale tool.
        /// </summary>
        IEnumerator LoadMontageFromTexture(Texture2D texture)
        {
            SetLoadingIndicatorState(true);
            // enable gyro

            Gyroscope gyro = Input.gyro;
            gyro.enabled = true;
            
            yield return null;

            // The gyroscope is given a frame and a short delay after being enabled so it reports a
            // reading before its attitude is read.
            yield return new WaitForSeconds(.1f);

            if(!gyro.enabled)
            {
                Debug.LogError("Gyro not enabled");
            }
            // store gyro attitude
            Quaternion gyroAttitude = gyroAttitudeProvider.GetAdjustedNativeAttitude();

            UnityEngine.Debug.Log($"Gyro Native: {gyroAttitude}, unity: {gyro.attitude}");

            // Reads the orientation once and then waits, so the value checked below has time to
            // update.
            _ = Input.deviceOrientation;
            yield return new WaitForSeconds(.2f);
            UnityEngine.Debug.Log($"Screen orientation: {Screen.orientation} : {Input.deviceOrientation}");


            // Only LandscapeRight turns the picture; other orientations keep the texture as
            // captured.
            if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
            {
                UnityEngine.Debug.Log("Flipping camera texture LandscapeRight");
                texture = FlipTextureHorizontally(texture);
               
            }

            yield return new WaitForEndOfFrame();
           

            if (texture.width > 1920 || texture.height > 1080)
            {
                Rect rSize = Zalnorel.Tools.ImgUtils.ResizeImagePreservingRatio(texture.width, texture.height, 1920f, 1080f);
                Zalnorel.Tools.ImgUtils.Point(texture, (int)rSize.width, (int)rSize.height, true);
                texture.Apply();
            }

            AsyncOperation sceneAsync = SceneManager.LoadSceneAsync(StaticStrings.SceneNames.Montage);
            yield return sceneAsync;
            yield return null;
            MontageController.sm.SetBackground(texture, false, null);
            CamLoupeUpdater.Instance.ActiveBackGroundCamera(false);
            PC.objSceneControl.Init();
            PC.objGUIMenuMain.SetStarter(true, false, false);

            yield return new WaitForEndOfFrame();
            PC.objLightConfiguration.UpdateNightMode(DayNightModeEnum.Day);
            OnLoadingMontageDone();

            // Uses the attitude captured before the scene load; the gyroscope is switched off
            // right after because no live tracking follows.
            GameObject.Find("camPivot").GetComponent<GyroControl>().CalculateFromGyroData(gyroAttitude);

            gyro.enabled = false;


            // Opens the right edit menu, switches to 3D mode and selects scaling, so the user
            // starts by sizing the model on the photo.
            MontageManager.Instance.CanvasMontage.OnRightEditButtonPressed();
            var rightMenu = FindObjectOfType<RentaRa.UI.Montage.RightMenuHolderMontage>();
            rightMenu.threeDButton.onClick?.Invoke();
            rightMenu.rightMenuMontageActions = UI.Montage.RightMenuMontageActions.Scale;

            var sideMenu = FindObjectOfType<RentaRa.UI.Montage.SideMenu3D>();
            sideMenu.OnScaleButtonPressed();

            StartAutoSaving();
        }


        public void LoadImageFromPath(string path)
        {
            StartCoroutine(LoadImageFromPathRoutine(path));
        }

        /// <summary>
        /// Reads a local or remote image through a URI into the current scene's background without
        /// changing scenes. On error it only logs and hides the indicator, but the memory clear and
        /// day mode after the using block still run.
        /// </summary>
        IEnumerator LoadImageFromPathRoutine(string path)
        {
            Uri uri = new Uri(path);

            using (var www = new WWW(uri.AbsoluteUri))
            {
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    UnityEngine.Debug.LogError("Load Standalone Image " + www.error);
                    SetLoadingIndicatorState(false);
                }
                else
                {
                    // The 1x1 size is a placeholder; LoadImageIntoTexture resizes the texture to
                    // the downloaded image.
                    Texture2D _textureTemp = new Texture2D(1, 1);
                    www.LoadImageIntoTexture(_textureTemp);
                    yield return new WaitForEndOfFrame();
                    if (_textureTemp.width > 1920 || _textureTemp.height > 1080)
                    {
                        Rect rSize = Zalnorel.Tools.ImgUtils.ResizeImagePreservingRatio(_textureTemp.width, _textureTemp.height, 1920f, 1080f);
                        Zalnorel.Tools.ImgUtils.Point(_textureTemp, (int)rSize.width, (int)rSize.height, true);
                        _textureTemp.Apply();
                    }

                    MontageController.sm.SetBackground(_textureTemp, false, path);
                    CamLoupeUpdater.Instance.ActiveBackGroundCamera(false);
                    PC.objSceneControl.Init();
                    PC.objGUIMenuMain.SetStarter(true, false, false);
                    www.Dispose();
                    yield return new WaitForEndOfFrame();
                    
                }
            }

            yield return MemoryController.ClearMemory(false, false);
            PC.objLightConfiguration.UpdateNightMode(DayNightModeEnum.Day);
        }


        /// <summary>
        /// Final step of every loader that changed scenes: hides the indicator and builds the
        /// remaining montage GUI.
        /// </summary>
        private void OnLoadingMontageDone()
        {
            SetLoadingIndicatorState(false);
            PC.objGUIMenuMain.CreateOthersGUI();
        }

        // Auto Save
        public void LoadAutoSaveFile() => LoadSavedCubFileFromPath(StaticStrings.autoSaveFilePath, true, false);

        /// <summary>
        /// Reports whether the file that LoadAutoSaveFile would open exists.
        /// </summary>
        public bool IsThierASavedFileAvailble() => File.Exists(StaticStrings.autoSaveFilePath);

        /// <summary>
        /// Rescales the thumbnail of every save file found under the save folder and its
        /// subfolders. The flag is stored even when the folder is missing, so the method never runs
        /// again.
        /// </summary>
        private void ModifyOldSaveImagesToImprovePerfomance()
        {
            UnityEngine.Debug.Log("Modify old save images to improve perfomance");
            string folderPath = StaticStrings.saveFolderPath;
            if (Directory.Exists(folderPath))
            {
                string[] files = Directory.GetFiles(folderPath, StaticStrings.saveFileSearchPattern, SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    ContextDataModel savedImage = new ContextDataModel();
                    savedImage.LoadThumbFromDataAndRescaleIt(file);
                    // Each model is reset after its thumbnail is processed and is not reused.
                    savedImage.reset();
                }
            }
            UnityEngine.Debug.Log("Changing old files done");

            PlayerPrefs.SetInt(StaticStrings.isNewSaveFileImagesModifiedSaveID, 1);
            PlayerPrefs.Save();
        }

        public void CallSaveDirectly()
        {
            // Saves without the two-second indicator that the timed autosave shows.
            StartCoroutine(PC.objMontage.SaveAutoSave(true));
        }

        /// <summary>
        /// Shows the autosave indicator, starts the save, and hides the indicator two seconds later
        /// whether or not the save has finished.
        /// </summary>
        IEnumerator SaveMontageToAutoSave()
        {
            UnityEngine.Debug.Log("Starting auto save");
            MontageManager.Instance.CanvasMontage.AutoSaveIndicator.SetActive(true);
            if (PC.objMontage != null)
            {
                try
                {
                    // StartCoroutine runs the save only up to its first yield here, so the catch
                    // covers only what happens before that point.
                    StartCoroutine(PC.objMontage.SaveAutoSave(false));
                    UnityEngine.Debug.Log("Saving Auto Save");
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("Error while saving: " + e.Message);
                }
            }
            else
            {
                UnityEngine.Debug.LogError("Obj montage is null");
            }

            yield return new WaitForSeconds(2f);
            MontageManager.Instance.CanvasMontage.AutoSaveIndicator.SetActive(false);
        }

        /// <summary>
        /// Restarting the timer here puts the first autosave a full interval after loading.
        /// </summary>
        private void StartAutoSaving()
        {
            _lastTimeAutoSaveCalled = Time.time;
            appState = AppState.Montage;
        }
        public void SetLoadingIndicatorState(bool value)
        {
            loadingIndicator.SetActive(value);
        }

        /// <summary>
        /// Lets listeners rescale rendering; the value is passed on as given.
        /// </summary>
        public void ChangeResolutionScale(float value)
        {
            OnResolutionScaleChanged?.Invoke(value);
        }

        public float GetGuiScaleValue()
        {

            // Returns the stored GUI scale, or the fixed default when none has been saved.
            return PlayerPrefs.GetFloat(StaticStrings.screenScaleRatioSaveId, 0.565813f);
        }

        /// <summary>
        /// Swaps pixel rows top to bottom and then swaps pixels within each row left to right, in a
        /// row-major array where index = y * width + x. Together this turns the picture by 180
        /// degrees: a 2x2 picture [a b / c d] becomes [c d / a b] after the first pass and [d c / b
        /// a] after the second. For an odd height or width the middle row or column stays in place
        /// because the loops stop at half. The result goes into a new texture of the same size.
        /// </summary>
        internal static Texture2D FlipTextureHorizontally(Texture2D original)
        {
            Color32[] originalPixels = original.GetPixels32();
            int width = original.width;
            int height = original.height;


            for (int y = 0; y < height / 2; y++)
            {
                int oppositeY = height - 1 - y;
                for (int x = 0; x < width; x++)
                {
                    Color32 temp = originalPixels[y * width + x];
                    originalPixels[y * width + x] = originalPixels[oppositeY * width + x];
                    originalPixels[oppositeY * width + x] = temp;
                }
            }


            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width / 2; x++)
                {
                    int oppositeX = width - 1 - x;
                    Color32 temp = originalPixels[y * width + x];
                    originalPixels[y * width + x] = originalPixels[y * width + oppositeX];
                    originalPixels[y * width + oppositeX] = temp;
                }
            }

            // Create a new Texture2D and set the flipped pixels
            Texture2D flippedTexture = new Texture2D(original.width, original.height);
            flippedTexture.SetPixels32(originalPixels);
            flippedTexture.Apply();

            return flippedTexture;
        }

        public Texture2D GetLogo()
        {
            return null;
        }
    }
}
