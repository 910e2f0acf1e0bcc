/*
 * The montage document: it holds the scene model (sm: background photo, day/night mode), applies
 * the day/night mode the UI asks for (UsefullEvents.NightMode), and writes and reads the montage
 * file (.cub): save under a name (<persistentDataPath>/save/<name>.cub), quick save, autosave
 * (<persistentDataPath>/AutoSaveFile.cub), export to a chosen file, send by e-mail, open.
 *
 * .cub layout (BinaryWriter, little-endian; strings length-prefixed):
 *   string version (CurrentCubVersion), string kind (FileKind)   -- read by Utils.PreloadContextData
 *   context block (ContextDataModel: client, project, date, thumbnail)
 *   scene block (SceneModel.Write: background photo, day/night mode)
 *   calibration: float scale, pan, tilt, perspective, roll, height   (SceneControl.Calibration)
 *   lights: float time, azimut, luminosity, power                   (LightConfiguration)
 *   int object count, then per object: int length + the record of ObjData.SaveData
 *     (ids of the library object, name, position, rotation, scale, lock, material configuration,
 *      then the functions block: long length, int count, per function type name, id, its data)
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using RentaRa;
using RentaRa.Managers;
using RentaRa.UI;
using RentaRa.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using Zalnorel.Global;

/// <summary>
/// Awake registers this component as PC.objMontage and replaces the static scene model, so every
/// reader of sm sees the model of this scene instance from then on.
/// </summary>
public class MontageController : MonoBehaviour
{
    /// <summary>Version written in the header; Utils.PreloadContextData reads up to 2.9.5.</summary>
    public const string CurrentCubVersion = "2.9.5";
    /// <summary>Oldest version whose layout this reader knows (header with its second string).</summary>
    public const string OldestReadableCubVersion = "2.2.0.000";
    /// <summary>Second header string of a montage file.</summary>
    public const string FileKind = "Montage";
    /// <summary>
    /// Compared case-insensitively on save and open, so "Garden.CUB" also counts as a montage file.
    /// </summary>
    public const string CubExtension = ".cub";

    /// <summary>The scene model of the montage in progress.</summary>
    public static SceneModel sm;

    /// <summary>Path of the project last saved or opened under a name; the quick save writes there.</summary>
    public string m_quicksave_project = "";
    /// <summary>Client of the project (context block of the file).</summary>
    public string m_quicksave_client = "";

    /// <summary>Version of the .cub being read (the functions' Load read their data by it).</summary>
    public string VersionCubFile = CurrentCubVersion;

    /// <summary>True while a montage file is being opened.</summary>
    public bool IsLoadingObjects { get; private set; }

    /// <summary>
    /// Message keys from StaticStrings are looked up in the Montage table, and the information
    /// header is looked up in MainMenu.
    /// </summary>
    private readonly LocalizedStringTable _stringMontageTable = new LocalizedStringTable((TableReference)"Montage");
    private readonly LocalizedStringTable _stringMainMenuTable = new LocalizedStringTable((TableReference)"MainMenu");

    /// <summary>One object of a file, as read before it is placed.</summary>
    private class SavedObject
    {
        public int CountryId;
        public int RegionId;
        public int ModelId;
        public string Name;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;
        public bool Locked;
        /// <summary>
        /// Material configuration read from the record, mapping a module name to its chosen index;
        /// when it is empty, the model's own configuration is applied instead.
        /// </summary>
        public readonly Dictionary<string, int> Configuration = new Dictionary<string, int>();
        public bool HasFunctions;
        /// <summary>
        /// Offset inside Record just after the block's long length, where the function count
        /// starts; LoadFunctions rereads Record from there.
        /// </summary>
        public long FunctionsStart;
        public long FunctionsLength;
        /// <summary>
        /// The whole record is kept so that LoadFunctions can reread its functions block once the
        /// object has started.
        /// </summary>
        public byte[] Record;
    }

    private void Awake()
    {
        PC.objMontage = this;
        sm = new SceneModel();
    }

    private void OnEnable()
    {
        UsefullEvents.NightMode += ApplyDayNightMode;
    }

    private void OnDisable()
    {
        UsefullEvents.NightMode -= ApplyDayNightMode;
    }

    private void OnDestroy()
    {
        if (PC.objMontage == this)
        {
            PC.objMontage = null;
        }
    }

    public SceneModel GetSM()
    {
        return sm;
    }

    /// <summary>
    /// Puts the scene in mode: the lighting, every object light on or off, the glints and the
    /// bloom follow it.
    /// </summary>
    public void ApplyDayNightMode(DayNightModeEnum mode)
    {
        // The mode is stored first because UpdateNightMode and the night flag below both read it
        // back from the model.
        sm.DayNightMode = mode;
        if (PC.objLightConfiguration != null)
        {
            PC.objLightConfiguration.UpdateNightMode(sm.DayNightMode);
        }

        bool night = sm.NightMode;
        foreach (Function_SwitchLight light in FindObjectsOfType<Function_SwitchLight>())
        {
            // Only lights whose state differs are toggled, so a repeated call with the same mode
            // switches no light again.
            if (light.Switch == night)
            {
                continue;
            }
            try
            {
                light.Switch = night;
            }
            catch (NullReferenceException)
            {
                // A light placed this frame is not started yet; its Start takes the mode.
            }
        }
        foreach (StarLightEffect star in FindObjectsOfType<StarLightEffect>())
        {
            // Glint effects run only at night.
            star.enabled = night;
        }
        // Bloom is recomputed only when the main scene root exists.
        if (GameObject.Find("MainWithLibs") != null)
        {
            StartMontageManager.ActivateAmplifyBloom(StartMontageManager.IsHighlightingSystem());
        }
    }

    #region Save

    /// <summary>Saves the montage as <save folder>/<sceneName>.cub (or over the project of that name last opened).</summary>
    public IEnumerator SaveInGame(string sceneName, bool showMessage = false)
    {
        // Blank names are refused before any path is built, so no file is written with an empty
        // name.
        if (string.IsNullOrWhiteSpace(sceneName))
        {
            ShowSaveResult(false, true, "no project name");
            yield break;
        }
        string path = GetProjectPath(sceneName);
        bool saved = SaveTo(path, sceneName, out string error);
        if (saved)
        {
            m_quicksave_project = path;
            MarkSaved();
        }
        yield return null;
        ShowSaveResult(saved, showMessage, error);
    }

    /// <summary>Saves the montage over the autosave file. immediate: written at once (the scene is about to be left).</summary>
    public IEnumerator SaveAutoSave(bool immediate)
    {
        // A deferred save waits for the end of the frame; an immediate one writes before the scene
        // is torn down.
        if (!immediate)
        {
            yield return new WaitForEndOfFrame();
        }
        // A file is written only when a photo is set and no file is being opened, so a half-loaded
        // scene never overwrites the autosave.
        if (IsLoadingObjects || sm == null || !sm.HasBackground)
        {
            Debug.Log("Autosave skipped: no montage in progress");
            yield break;
        }
        // The autosave's context block carries the named project's file name, or an empty name
        // when none was saved or opened.
        string project = string.IsNullOrEmpty(m_quicksave_project) ? "" : Path.GetFileNameWithoutExtension(m_quicksave_project);
        if (!SaveTo(StaticStrings.autoSaveFilePath, project, out string error))
        {
            Debug.LogError("Autosave failed: " + error);
        }
    }

    public IEnumerator SaveAndReturnToMainMenu(string sceneName)
    {
        string path = GetProjectPath(sceneName);
        bool saved = SaveTo(path, sceneName, out string error);
        if (!saved)
        {
            ShowSaveResult(false, true, error);
            yield break;
        }
        m_quicksave_project = path;
        MarkSaved();
        // Objects are cleared only after a successful write; on failure the user stays in the
        // montage and sees the error.
        if (PC.objGUIMenuMain != null)
        {
            PC.objGUIMenuMain.FlushAllObjects();
        }
        if (GameObject.Find("MainWithLibs") != null)
        {
            StartMontageManager.ActivatePostProcessEffects(false);
        }
        GameManager.Instance.ReturnToMainMenuFromMontage();
    }

    public IEnumerator SaveAndExitApp(string sceneName)
    {
        string path = GetProjectPath(sceneName);
        bool saved = SaveTo(path, sceneName, out string error);
        if (!saved)
        {
            // A failed save clears the exit request, so the application stays open.
            GameManager.Instance.InExitRequest = false;
            ShowSaveResult(false, true, error);
            yield break;
        }
        m_quicksave_project = path;
        MarkSaved();
        GameManager.Instance.InExitRequest = true;
        // Run by the persistent manager: the explorer that started this closes at once.
        GameManager.Instance.StartCoroutine(UsefulFunctions.Deactivate(closeApp: true, editorIsOpening: false));
    }

    /// <summary>Saves the montage to a .cub file the user chooses.</summary>
    public IEnumerator SaveAndExport()
    {
        yield return new WaitForEndOfFrame();
        // The proposed name is the current project's file name, else the localized temporary name.
        string name = string.IsNullOrEmpty(m_quicksave_project) ? TextManager.GetText("Files.TmpName") : Path.GetFileNameWithoutExtension(m_quicksave_project);
        string path = NativePanels.SaveFileDialog(name, "cub");
        if (string.IsNullOrEmpty(path))
        {
            yield break;
        }
        // The extension is added when the dialog returns a path without it, so "C:/out/plan"
        // becomes "C:/out/plan.cub".
        if (!path.EndsWith(CubExtension, StringComparison.OrdinalIgnoreCase))
        {
            path += CubExtension;
        }
        bool saved = SaveTo(path, Path.GetFileNameWithoutExtension(path), out string error);
        ShowSaveResult(saved, true, error);
    }

    /// <summary>Writes the montage to a file in the app's data folder and opens the e-mail form with it attached.</summary>
    public IEnumerator SaveAndSendEmail()
    {
        yield return new WaitForEndOfFrame();
        string name = string.IsNullOrEmpty(m_quicksave_project) ? "Montage" : Path.GetFileNameWithoutExtension(m_quicksave_project);
        // The copy for mailing goes to persistentDataPath rather than the save folder, and it
        // overwrites an earlier copy of the same name.
        string path = Path.Combine(Application.persistentDataPath, name + CubExtension);
        if (!SaveTo(path, name, out string error))
        {
            ShowSaveResult(false, true, error);
            yield break;
        }
        CanvasTypeEmail email = FindObjectOfType<CanvasTypeEmail>();
        if (email != null)
        {
            email.ShowEmailInput(path);
        }
        else
        {
            ShowOkBoxWithMessage(_stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageSendIncomplete));
        }
    }

    /// <summary>Writes the whole montage to path. Returns false (with the reason) when it could not be written.</summary>
    public bool SaveTo(string path, string projectName, out string error)
    {
        error = null;
        try
        {
            // The whole file is built in memory first, so a failure while collecting the scene
            // leaves any existing file untouched.
            byte[] data = BuildMontageData(projectName);
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // The data goes to a side file first and replaces the target only after it was fully
            // written. The old file is deleted beforehand because File.Move throws when the
            // destination exists.
            string tmp = path + ".tmp";
            File.WriteAllBytes(tmp, data);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(tmp, path);
            Debug.Log("Montage saved: " + path);
            return true;
        }
        catch (Exception e)
        {
            // Any exception, including one from BuildMontageData, turns into false, and its
            // message is passed on to the caller.
            error = e.Message;
            Debug.LogError("Montage not saved to " + path + ": " + e);
            return false;
        }
    }

    private byte[] BuildMontageData(string projectName)
    {
        using (var ms = new MemoryStream())
        using (var buf = new BinaryWriter(ms))
        {
            // The header order must match what ReadSceneAndObjects and Utils.PreloadContextData
            // read: the version string first, then the file kind.
            buf.Write(CurrentCubVersion);
            buf.Write(FileKind);

            // The context block holds the client, the project name, the current time and a
            // thumbnail rendered from the scene model.
            var cdm = new ContextDataModel
            {
                m_client = m_quicksave_client ?? "",
                m_project = projectName ?? "",
                m_date = DateTime.Now,
                m_thumbnail = sm.CreateThumbnail(ContextDataModel.ThumbnailWidth, ContextDataModel.ThumbnailHeight)
            };
            cdm.SaveContextDataModel(buf);
            cdm.reset();

            // The remaining sections are read back in this same order: scene, six calibration
            // floats, four light floats, then the object records.
            sm.Write(buf);
            WriteCalibration(buf);
            WriteLights(buf);
            WriteObjects(buf);

            buf.Flush();
            return ms.ToArray();
        }
    }

    private static void WriteCalibration(BinaryWriter buf)
    {
        SceneControl.Calibration c;
        if (PC.objSceneControl != null)
        {
            // saveToModel runs first so that Model holds the calibration currently on screen.
            PC.objSceneControl.saveToModel();
            c = PC.objSceneControl.Model;
        }
        else
        {
            // Without a scene controller, default calibration values are written so the layout of
            // the later sections does not change.
            c = new SceneControl.Calibration();
        }
        buf.Write(c.scale);
        buf.Write(c.pan);
        buf.Write(c.tilt);
        buf.Write(c.perspective);
        buf.Write(c.roll);
        buf.Write(c.height);
    }

    private static void WriteLights(BinaryWriter buf)
    {
        LightConfiguration l = PC.objLightConfiguration;
        // Without a light configuration the fallbacks are time 0 (noon), azimuth 0, luminosity
        // 0.45 (half of 0.9) and power 100 percent.
        buf.Write(l != null ? l.LightTime : 0f);
        buf.Write(l != null ? l.LightAzimut : 0f);
        buf.Write(l != null ? l.LightLuminosity : LightConfiguration.MaxLuminosity / 2f);
        buf.Write(l != null ? l.LightPower : 100f);
    }

    private static void WriteObjects(BinaryWriter buf)
    {
        var records = new List<byte[]>();
        if (PC.objObjInstanciation != null)
        {
            foreach (GameObject go in PC.objObjInstanciation.GetInstantiatedObjects())
            {
                ObjData data = go != null ? go.GetComponent<ObjData>() : null;
                if (data == null || data.ObjectModel == null)
                {
                    continue;
                }
                try
                {
                    // Each object is serialized into its own buffer, so an object whose SaveData
                    // throws is dropped whole and leaves no partial bytes in the file.
                    using (var ms = new MemoryStream())
                    using (var rec = new BinaryWriter(ms))
                    {
                        data.SaveData(rec);
                        rec.Flush();
                        records.Add(ms.ToArray());
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Object " + go.name + " not saved: " + e);
                }
            }
        }
        // The count is written after every object was tried, so it equals the number of records
        // that follow. Each record carries its byte length in front, so the reader can take it as
        // a block without parsing it.
        buf.Write(records.Count);
        foreach (byte[] record in records)
        {
            buf.Write(record.Length);
            buf.Write(record);
        }
    }

    private string GetProjectPath(string sceneName)
    {
        // A named save reuses the path of the project last saved or opened when the file names
        // match exactly (ordinal, case-sensitive) and that path is not the autosave. With
        // "D:/plans/Garden.cub" open, saving as "Garden" rewrites that file, while "garden" or
        // "Garden2" go to the save folder.
        if (!string.IsNullOrEmpty(m_quicksave_project)
            && string.Equals(Path.GetFileNameWithoutExtension(m_quicksave_project), sceneName, StringComparison.Ordinal)
            && !string.Equals(Path.GetFullPath(m_quicksave_project), Path.GetFullPath(StaticStrings.autoSaveFilePath), StringComparison.Ordinal))
        {
            return m_quicksave_project;
        }
        return StaticStrings.saveFolderPath + sceneName + CubExtension;
    }

    private static void MarkSaved()
    {
        // The saved flag is set only when the whole chain of UI objects exists; otherwise nothing
        // is marked.
        if (MontageManager.Instance != null && MontageManager.Instance.CanvasMontage != null
            && MontageManager.Instance.CanvasMontage.RightMenuHolderMontage != null)
        {
            MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.WasSaved = true;
        }
    }

    private void ShowSaveResult(bool saved, bool showMessage, string error)
    {
        // A successful silent save shows nothing. Failures are always shown, with the exception
        // message on a second line when there is one.
        if (saved && !showMessage)
        {
            return;
        }
        if (saved)
        {
            ShowInfo(StaticStrings.HeaderSuccess, _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageSaveComplete));
        }
        else
        {
            ShowInfo(StaticStrings.HeaderError, _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageErrorOccurredWhileSaving)
                + (string.IsNullOrEmpty(error) ? "" : "\n" + error));
        }
    }

    #endregion

    #region Open

    /// <summary>Lets the user pick a .cub file and opens it.</summary>
    public void ImportMontage()
    {
        string path = NativePanels.OpenFileDialog("cub");
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        // Only .cub files are opened, so any other extension returned by the dialog is refused
        // with a message.
        if (!path.EndsWith(CubExtension, StringComparison.OrdinalIgnoreCase))
        {
            ShowInfo(StaticStrings.HeaderError, _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageSelectCubFile));
            return;
        }
        GameManager.Instance.LoadSavedCubFileFromPath(path, true, true);
    }

    /// <summary>
    /// Opens a montage file into the current scene: photo, calibration, lights, then each object
    /// with its materials and functions. path is a full path, or a project name of the save folder
    /// when isFullPath is false. showMessage: tells the user the result.
    /// </summary>
    public IEnumerator LoadMontage(string path, bool isFullPath, bool showMessage)
    {
        // A bare project name resolves in the save folder, with ".cub" appended unless already
        // present: "Garden" and "Garden.cub" both give <save folder>Garden.cub.
        string fullPath = isFullPath ? path : StaticStrings.saveFolderPath + path
            + (path.EndsWith(CubExtension, StringComparison.OrdinalIgnoreCase) ? "" : CubExtension);

        if (!File.Exists(fullPath))
        {
            Debug.LogError("Montage file not found: " + fullPath);
            if (showMessage)
            {
                ShowInfo(StaticStrings.HeaderError, _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageSelectCubFile));
            }
            yield break;
        }

        // Set before reading so that an autosave requested during the load is skipped; both exits
        // below clear it.
        IsLoadingObjects = true;
        List<byte[]> records = null;
        bool sceneOk = ReadSceneAndObjects(fullPath, out records, out string failMessageKey);
        // Only a file that could not be opened stops here. A damaged file gives a partial list,
        // and the load goes on with what was read.
        if (records == null)
        {
            IsLoadingObjects = false;
            ShowInfo(StaticStrings.HeaderError, _stringMontageTable.TryGetLocalizedValue(failMessageKey));
            yield break;
        }

        // One frame passes after the scene and lights are applied and before any object is placed.
        yield return null;

        int failures = 0;
        var placed = new List<GameObject>();
        foreach (byte[] record in records)
        {
            // A one-element array carries the placed object back from the nested coroutine, which
            // cannot return a value; it stays null when the object was skipped.
            var result = new GameObject[1];
            // Objects are placed one at a time in file order, each waiting for the previous one to
            // finish.
            yield return StartCoroutine(LoadObject(record, result));
            if (result[0] == null)
            {
                failures++;
            }
            else
            {
                placed.Add(result[0]);
            }
        }

        FinishLoading(placed);
        // The mode is applied again after placing so that the new objects' lights and glints
        // follow it; FinishLoading has already recorded their ranges.
        ApplyDayNightMode(sm.DayNightMode);

        bool isAutoSave = string.Equals(Path.GetFullPath(fullPath), Path.GetFullPath(StaticStrings.autoSaveFilePath), StringComparison.Ordinal);
        // Opening the autosave leaves no project path, so a later quick save cannot write over the
        // autosave, and the project is not marked as saved.
        m_quicksave_project = isAutoSave ? "" : fullPath;
        if (!isAutoSave)
        {
            MarkSaved();
        }

        // Reset only after every object's functions have read their data according to the file's
        // version.
        VersionCubFile = CurrentCubVersion;
        IsLoadingObjects = false;
        Debug.Log("Montage opened: " + fullPath + " (" + placed.Count + " objects, " + failures + " not placed)");

        if (showMessage)
        {
            // The load counts as a success only when the scene block was read fully and every
            // object was placed; otherwise the incomplete message is shown.
            if (sceneOk && failures == 0)
            {
                ShowInfo(StaticStrings.HeaderSuccess, _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageLoadComplete));
            }
            else
            {
                ShowInfo(StaticStrings.HeaderWarning, _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageLoadIncomplete));
            }
        }
    }

    /// <summary>
    /// Reads the header, context, scene, calibration and lights (applied at once) and the object
    /// records. records stays null when the file cannot be opened; the result is false when part
    /// of the scene could not be restored.
    /// </summary>
    private bool ReadSceneAndObjects(string fullPath, out List<byte[]> records, out string failMessageKey)
    {
        records = null;
        failMessageKey = StaticStrings.MessageLoadIncomplete;
        string version;
        BinaryReader br;
        try
        {
            // The version is read through a short-lived reader of its own; after that, the context
            // block is read from br, the reader returned by Utils.PreloadContextData.
            using (var head = new BinaryReader(File.OpenRead(fullPath)))
            {
                version = head.ReadString();
            }
            br = Utils.PreloadContextData(fullPath);
        }
        catch (Exception e)
        {
            Debug.LogError("Montage file unreadable: " + fullPath + ": " + e.Message);
            // An unreadable file and a null reader both report incompatibility, and records stays
            // null.
            failMessageKey = StaticStrings.MessageCUBIncompatible;
            return false;
        }
        if (br == null)
        {
            failMessageKey = StaticStrings.MessageCUBIncompatible;
            return false;
        }
        // When CompareNumsVersions returns true for the file's version against the oldest readable
        // one, the file is refused with the older-file message. The reader is closed here because
        // the using block below is not reached.
        if (Utils.CompareNumsVersions(version, OldestReadableCubVersion))
        {
            br.Close();
            failMessageKey = StaticStrings.MessageCUBOlder;
            return false;
        }

        bool ok = true;
        using (br)
        {
            try
            {
                // Stored before any section is read, so the functions can later read their data
                // according to the file's version.
                VersionCubFile = version;

                var cdm = new ContextDataModel();
                cdm.SetHasVersion(true);
                cdm.LoadContextDataModelWithoutThumb(br);
                m_quicksave_client = cdm.m_client;

                // The scene is emptied only when it already holds objects, and only after the
                // header and context were read successfully.
                if (PC.objGUIMenuMain != null && PC.objObjInstanciation != null
                    && PC.objObjInstanciation.GetInstantiatedObjects().Count > 0)
                {
                    PC.objGUIMenuMain.FlushAllObjects();
                }

                // A scene model that was not fully restored marks the result incomplete, but
                // reading continues.
                ok &= sm.Read(br);

                // All calibration and light values are read before any is applied, in the order
                // WriteCalibration and WriteLights wrote them.
                var calibration = new SceneControl.Calibration
                {
                    scale = br.ReadSingle(),
                    pan = br.ReadSingle(),
                    tilt = br.ReadSingle(),
                    perspective = br.ReadSingle(),
                    roll = br.ReadSingle(),
                    height = br.ReadSingle()
                };
                float time = br.ReadSingle();
                float azimut = br.ReadSingle();
                float luminosity = br.ReadSingle();
                float power = br.ReadSingle();

                if (PC.objSceneControl != null)
                {
                    PC.objSceneControl.LoadFromModel(calibration);
                }
                if (PC.objLightConfiguration != null)
                {
                    // These setters clamp or wrap their input: time to -78..78, azimuth modulo 360
                    // (so -30 becomes 330), luminosity to 0..0.9 and power to 0..254.9.
                    PC.objLightConfiguration.InitLightTime(time);
                    PC.objLightConfiguration.initAzimut(azimut);
                    PC.objLightConfiguration.InitLightLuminosity(luminosity);
                    PC.objLightConfiguration.ChangeLightPower(power);
                }
                ApplyDayNightMode(sm.DayNightMode);
                // The UI switches to the montage before the object records are read, provided a
                // photo was restored.
                EnterMontageMode();

                int count = br.ReadInt32();
                // Math.Max keeps the list capacity from going negative, which would throw; a
                // negative count reads no records.
                records = new List<byte[]>(Math.Max(0, count));
                for (int i = 0; i < count; i++)
                {
                    int length = br.ReadInt32();
                    byte[] record = br.ReadBytes(length);
                    // ReadBytes returns fewer bytes at the end of the stream, so a truncated
                    // record stops the reading and keeps the complete records before it.
                    if (record.Length != length)
                    {
                        ok = false;
                        break;
                    }
                    records.Add(record);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Montage file damaged: " + fullPath + ": " + e.Message);
                // An exception keeps the records read so far, or an empty list, instead of null,
                // so LoadMontage still finishes and reports the load as incomplete.
                if (records == null)
                {
                    records = new List<byte[]>();
                }
                ok = false;
            }
        }
        return ok;
    }

    /// <summary>The photo is set: the start screen gives way to the montage.</summary>
    private void EnterMontageMode()
    {
        if (!sm.HasBackground)
        {
            return;
        }
        if (CamLoupeUpdater.Instance != null)
        {
            CamLoupeUpdater.Instance.ActiveBackGroundCamera(false);
        }
        if (PC.objGUIMenuMain != null)
        {
            PC.objGUIMenuMain.bpresetPhoto = sm.IsPresetPhoto;
            PC.objGUIMenuMain.SetStarter(true, false, false);
        }
        if (PC.objSceneControl != null)
        {
            PC.objSceneControl.SaveBkup();
        }
    }

    private static SavedObject ParseRecord(byte[] record)
    {
        var so = new SavedObject { Record = record };
        using (var r = new BinaryReader(new MemoryStream(record)))
        {
            // The fixed part is read outside the try: if it fails, the exception reaches
            // LoadObject and the object is skipped.
            so.CountryId = r.ReadInt32();
            so.RegionId = r.ReadInt32();
            so.ModelId = r.ReadInt32();
            so.Name = r.ReadString();
            float x = r.ReadSingle();
            float height = r.ReadSingle();
            float z = r.ReadSingle();
            so.Position = new Vector3(x, height, z);
            so.Rotation = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            so.Scale = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            so.Locked = r.ReadBoolean();
            // Damage after the lock flag only loses materials and functions; the position,
            // rotation and scale already read are kept.
            try
            {
                int configCount = r.ReadInt32();
                for (int i = 0; i < configCount; i++)
                {
                    string module = r.ReadString();
                    so.Configuration[module] = r.ReadInt32();
                }
                so.FunctionsLength = r.ReadInt64();
                so.FunctionsStart = r.BaseStream.Position;
                // Functions are read only when the block has a positive length and fits in the
                // record. For example, start 120 with length 100 in a 200-byte record gives 220 >
                // 200, so they are skipped.
                so.HasFunctions = so.FunctionsLength > 0 && so.FunctionsStart + so.FunctionsLength <= record.Length;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Object " + so.Name + ": configuration unreadable (" + e.Message + "), default materials used");
                so.Configuration.Clear();
                so.HasFunctions = false;
            }
        }
        return so;
    }

    /// <summary>Places one object of the file; result[0] gets it, or stays null when it could not be placed.</summary>
    private IEnumerator LoadObject(byte[] record, GameObject[] result)
    {
        SavedObject so;
        try
        {
            so = ParseRecord(record);
        }
        catch (Exception e)
        {
            Debug.LogError("Object record unreadable: " + e.Message);
            yield break;
        }

        // An object whose model is not found in the loaded libraries is skipped, and LoadMontage
        // counts it as a failure.
        OSLibObject model = FindLibraryObject(so);
        if (model == null)
        {
            Debug.LogError("Object " + so.Name + " (model " + so.ModelId + ") is not in the loaded libraries");
            yield break;
        }

        OSLib lib = model.GetLibrary();
        yield return UsefulFunctions.LoadAssetBundle(lib.AssetBundlePath, lib.Version);
        // The shared loader may still be working after its coroutine returns, so this waits until
        // it is done.
        while (UsefulFunctions.isLoadingAssetBundle)
        {
            yield return null;
        }
        AssetBundle bundle = UsefulFunctions.LoadedAssetBundle;
        // Remembers which loader produced the bundle, because ReleaseBundle must release it the
        // same way.
        bool sharedBundle = bundle != null;
        if (bundle == null)
        {
            // When the shared loader yields no bundle, a fixed bundle from StreamingAssets is
            // opened directly.
            AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, "os3d_valsara_designer"));
            yield return request;
            bundle = request.assetBundle;
        }
        if (bundle == null)
        {
            Debug.LogError("Object " + so.Name + ": asset bundle of " + lib.Name + " not loaded");
            yield break;
        }

        GameObject prefab = bundle.LoadAsset<GameObject>(model.GetModel().GetPath());
        if (prefab == null)
        {
            Debug.LogError("Object " + so.Name + ": model " + model.GetModel().GetPath() + " not in the bundle");
            yield return ReleaseBundle(bundle, sharedBundle);
            yield break;
        }

        GameObject go = Instantiate(prefab, so.Position, so.Rotation);
        ObjData.CheckGameObjectIntegrity(go);
        // A Rigidbody from the prefab is removed so that physics does not move the placed object.
        Rigidbody body = go.GetComponent<Rigidbody>();
        if (body != null)
        {
            Destroy(body);
        }
        // Layer 9 is the same layer PrepareLikeNewObject gives to the plage collider.
        go.layer = 9;
        go.name = so.Name;
        // Later new objects are numbered above this loaded name.
        KeepObjectNumberAbove(so.Name);

        GameObject mainNode = GameObject.Find("MainNode");
        // The object is parented without keeping its world position, then the saved world position
        // and rotation are set again. The saved scale is applied as local scale.
        go.transform.SetParent(mainNode != null ? mainNode.transform : null, false);
        go.transform.position = so.Position;
        go.transform.rotation = so.Rotation;
        go.transform.localScale = so.Scale;

        ObjBehav objBehav = go.AddComponent<ObjBehav>();
        objBehav.Lock = so.Locked;
        objBehav.RealHeight = so.Position.y;
        go.AddComponent<ApplyShader>();
        ObjData objData = go.AddComponent<ObjData>();
        objData.ObjectModel = model;

        // Waits while other objects are still initializing (UsefullData.k_InitializingObject above
        // zero), then until the end of the frame.
        while (UsefullData.k_InitializingObject > 0)
        {
            yield return null;
        }
        yield return new WaitForEndOfFrame();

        // The object can be destroyed during the waits, which Unity reports as null; the bundle is
        // still released in that case.
        if (go == null)
        {
            yield return ReleaseBundle(bundle, sharedBundle);
            yield break;
        }
        // Without a saved configuration, the object's own current configuration is applied.
        Dictionary<string, int> configuration = so.Configuration.Count > 0 ? so.Configuration : objData.GetMaterialsConfiguration();
        objData.ApplyMaterialsConfiguration(bundle, configuration);
        // The bundle is released as soon as the materials are applied.
        yield return ReleaseBundle(bundle, sharedBundle);

        PrepareLikeNewObject(go, model);
        if (PC.objObjInstanciation != null)
        {
            PC.objObjInstanciation.AddGameObjectToInstantiatedList(go);
        }

        // The functions read their data once started (Start sets what their Load fills).
        yield return null;
        if (go == null)
        {
            yield break;
        }
        if (so.HasFunctions)
        {
            LoadFunctions(go, so);
        }
        // Position and RealHeight are set again after the functions loaded, in case their Load
        // moved the object.
        go.transform.position = so.Position;
        objBehav.RealHeight = so.Position.y;

        Function_SurfaceDesigner surface = go.GetComponent<Function_SurfaceDesigner>();
        if (surface != null && PC.ObjSurfaceDesignerUI != null)
        {
            // A surface is registered on the surface-designer level matching its height.
            PC.ObjSurfaceDesignerUI.GetLevel(objBehav.RealHeight).AddSurface(surface);
        }

        // Set last, so a null result means the object stopped at one of the earlier checks.
        result[0] = go;
    }

    private static IEnumerator ReleaseBundle(AssetBundle bundle, bool sharedBundle)
    {
        // A shared bundle goes back through UsefulFunctions. A bundle opened here is unloaded with
        // false, which keeps the assets already taken from it, such as the instantiated object's
        // materials.
        if (sharedBundle)
        {
            yield return UsefulFunctions.UnloadAssetBundle(bundle);
        }
        else if (bundle != null)
        {
            bundle.Unload(false);
        }
    }

    /// <summary>Reads the functions block into the object's functions, in the order they were written.</summary>
    private static void LoadFunctions(GameObject go, SavedObject so)
    {
        using (var r = new BinaryReader(new MemoryStream(so.Record)))
        {
            // Reading starts just past the block's length, at the function count.
            r.BaseStream.Position = so.FunctionsStart;
            // A component already filled is not matched again, so two entries with the same type
            // and id fill two such components in order.
            var used = new HashSet<MonoBehaviour>();
            try
            {
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string typeName = r.ReadString();
                    int id = r.ReadInt32();
                    MonoBehaviour target = null;
                    foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                    {
                        // A function matches on its full type name and its id, both as written on
                        // save.
                        if (mb is Function_OS3D f && !used.Contains(mb)
                            && mb.GetType().ToString() == typeName && f.GetFunctionId() == id)
                        {
                            target = mb;
                            break;
                        }
                    }
                    if (target == null)
                    {
                        // The data of an unknown function cannot be measured: the rest is skipped.
                        Debug.LogWarning("Object " + so.Name + ": no function " + typeName + " #" + id + ", its data and the following are skipped");
                        // Stops without raising an error; the functions filled before this point
                        // keep their data.
                        return;
                    }
                    used.Add(target);
                    ((Function_OS3D)target).Load(r);
                }
            }
            catch (Exception e)
            {
                // On a read failure, the functions already loaded keep their data.
                Debug.LogError("Object " + so.Name + ": functions data unreadable: " + e);
            }
        }
    }

    /// <summary>What ObjInstanciation does to a new object besides placing it.</summary>
    private static void PrepareLikeNewObject(GameObject go, OSLibObject model)
    {
        foreach (MeshRenderer mesh in go.GetComponentsInChildren<MeshRenderer>())
        {
            if (mesh != null && mesh.name.Equals("water"))
            {
                mesh.receiveShadows = false;
            }
        }

        string type = model.GetObjectType();
        // Objects that have a 2D representation are registered with Mode2D, which keeps each
        // transform only once.
        if (type == "pergola" || type == "pool" || type == "abri" || type == "dynamicShelter" || model.IsMode2D())
        {
            if (PC.objObjInstanciation != null && PC.objObjInstanciation.m_mode2D != null)
            {
                PC.objObjInstanciation.m_mode2D.AddObj(go.transform);
            }
        }

        foreach (Water water in go.GetComponentsInChildren<Water>())
        {
            // Adds layer 0 to the water's reflection mask.
            water.m_ReflectLayers = water.m_ReflectLayers | (1 << 0);
        }

        // Only direct children named "margelle" are checked.
        foreach (Transform t in go.transform)
        {
            if (t.name.Equals("margelle"))
            {
                MeshRenderer mr = t.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
        }

        Transform glow = go.transform.Find("glow");
        if (glow != null)
        {
            glow.gameObject.SetActive(false);
        }

        Transform plage = go.transform.Find("plage");
        if (plage != null)
        {
            MeshFilter filter = plage.GetComponent<MeshFilter>();
            // The plage gets a mesh collider built from its own mesh, only when it has none yet,
            // and is moved to layer 9.
            if (filter != null && plage.GetComponent<MeshCollider>() == null)
            {
                MeshCollider collider = plage.gameObject.AddComponent<MeshCollider>();
                collider.sharedMesh = filter.sharedMesh;
                plage.gameObject.layer = 9;
            }
        }

        // DontRequireReceiver lets components without these methods ignore the broadcast.
        go.BroadcastMessage("MarkMeshDirty", SendMessageOptions.DontRequireReceiver);
        go.BroadcastMessage("MarkMappingDirty", SendMessageOptions.DontRequireReceiver);

        Function_SurfaceDesigner surface = go.GetComponent<Function_SurfaceDesigner>();
        if (surface != null)
        {
            Transform surfaceMesh = go.transform.Find("surface");
            MeshRenderer mr = surfaceMesh != null ? surfaceMesh.GetComponent<MeshRenderer>() : null;
            if (mr != null)
            {
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }
    }

    private void FinishLoading(List<GameObject> placed)
    {
        bool rebuildCsg = false;
        foreach (GameObject go in placed)
        {
            // One match is enough, because the rebuild, called with -1, covers all surfaces at
            // once.
            if (go != null && (go.GetComponent<Zalnorel.TagCSG>() != null || go.GetComponent<Function_SurfaceDesigner>() != null))
            {
                rebuildCsg = true;
                break;
            }
        }
        if (rebuildCsg && PC.ObjSurfaceDesignerUI != null)
        {
            PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1);
        }

        GameObject mainNode = GameObject.Find("MainNode");
        // More than 1000 children under MainNode sets the memory-limit flag.
        if (mainNode != null && mainNode.transform.childCount > 1000 && PC.objMemoryController != null)
        {
            PC.objMemoryController.MemoryLimitReached = true;
        }
        if (PC.objLightConfiguration != null)
        {
            // Records the range of every switchable light now in the scene, so later LightPower
            // changes also scale the loaded lights.
            PC.objLightConfiguration.PopulateLightRangesList();
        }
    }

    /// <summary>New objects are named prefab + number: the numbering goes on after the loaded names.</summary>
    private static void KeepObjectNumberAbove(string name)
    {
        if (PC.objObjInstanciation == null || string.IsNullOrEmpty(name))
        {
            return;
        }
        int end = name.Length;
        int start = end;
        // Walks back over the trailing digits, so "pool_12" gives "12". At most the first 9 digits
        // are parsed to stay within int range: "x1234567890" gives 123456789. A name without
        // trailing digits changes nothing.
        while (start > 0 && char.IsDigit(name[start - 1]))
        {
            start--;
        }
        // objectNumber only grows: a parsed 12 raises it from 5 but leaves 20 unchanged.
        if (start < end && int.TryParse(name.Substring(start, Math.Min(9, end - start)), out int number)
            && number > PC.objObjInstanciation.objectNumber)
        {
            PC.objObjInstanciation.objectNumber = number;
        }
    }

    /// <summary>The library object a record names: same model id and the same category ids as ObjData.SaveData writes.</summary>
    private static OSLibObject FindLibraryObject(SavedObject so)
    {
        ObjLibManager libManager = GameManager.Instance != null ? GameManager.Instance.ObjLibManager : null;
        if (libManager == null)
        {
            return null;
        }
        OSLibObject sameId = null;
        foreach (OSLib lib in libManager.Libraries)
        {
            foreach (OSLibObject obj in lib.GetAllObjects())
            {
                if (obj.GetId() != so.ModelId)
                {
                    continue;
                }
                // First choice is the same model id with the same country and region ids; the
                // first such object is returned at once.
                GetSaveIds(obj, out int countryId, out int regionId);
                if (countryId == so.CountryId && regionId == so.RegionId)
                {
                    return obj;
                }
                // Second choice, used when no category matches, is the first object with that
                // model id whose prefab path begins the object's name.
                if (sameId == null && obj.GetModel() != null && so.Name.StartsWith(obj.GetModel().GetPath(), StringComparison.Ordinal))
                {
                    sameId = obj;
                }
            }
        }
        if (sameId != null)
        {
            return sameId;
        }

        // Last resort: the model whose prefab name begins the object's name (longest match).
        OSLibObject byName = null;
        int bestLength = 0;
        foreach (KeyValuePair<string, OSLibObject> entry in libManager.objDictionary)
        {
            // The longest key that begins the name wins: with keys "pool" and "pool_rect", the
            // name "pool_rect3" picks "pool_rect". When no key matches, null is returned and the
            // object is skipped.
            if (entry.Key.Length > bestLength && so.Name.StartsWith(entry.Key, StringComparison.Ordinal))
            {
                byName = entry.Value;
                bestLength = entry.Key.Length;
            }
        }
        return byName;
    }

    /// <summary>The country and region ids ObjData.SaveData writes for an object.</summary>
    private static void GetSaveIds(OSLibObject obj, out int countryId, out int regionId)
    {
        OSLibCategory category = obj.GetCategory();
        if (category == null)
        {
            // Without a category, both ids are -1.
            countryId = -1;
            regionId = -1;
            return;
        }
        OSLibCategory parent = category.GetParentCategory();
        if (parent == null)
        {
            // A category without a parent stands for the country, with no region.
            regionId = -1;
            countryId = category.GetId();
        }
        else
        {
            regionId = category.GetId();
            // With a parent, the category is the region, and the country is the grandparent when
            // there is one, else the parent.
            countryId = parent.GetParentCategory() != null ? parent.GetParentCategory().GetId() : parent.GetId();
        }
    }

    #endregion

    #region Messages

    public void ShowOkBoxForSendMailDone()
    {
        ShowInfo(StaticStrings.HeaderSuccess, _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageSendComplete));
    }

    public void ShowOkBoxWithMessage(string message)
    {
        // The header is passed as text that is already localized.
        ShowInfo(_stringMainMenuTable.TryGetLocalizedValue(StaticStrings.InformationKey), message, true);
    }

    /// <summary>Exports the DP (building-permit) documents of the montage's pools.</summary>
    public void ExportDP()
    {
        if (ExportDPManager.Instance == null)
        {
            Debug.LogError("ExportDP: no ExportDPManager in the scene");
            return;
        }
        // The coroutine runs on ExportDPManager, so the export does not depend on this component
        // staying active.
        ExportDPManager.Instance.StartCoroutine(ExportDPManager.Instance.ExportPool());
    }

    private void ShowInfo(string headerKey, string message, bool headerIsText = false)
    {
        // With headerIsText the header is used as given; otherwise it is a key looked up in the
        // Montage table.
        string header = headerIsText ? headerKey : _stringMontageTable.TryGetLocalizedValue(headerKey);
        if (ModalsManager.Instance != null)
        {
            ModalsManager.Instance.ShowInfoModal(header, message, null, TextAlignmentOptions.Center);
        }
        else
        {
            // Without a modal manager, the message is only logged.
            Debug.Log(header + ": " + message);
        }
    }

    #endregion
}
