/*
 * Holds the string values the app shares: language codes, localization keys in "Group.Name" form,
 * PlayerPrefs keys, save file names, folders and search patterns, part names, scene and table
 * names, and unit suffixes. Nothing here runs logic. The only computed values are the save paths,
 * built once from Application.persistentDataPath during type initialization. Code using these
 * fields depends on the string values, so changing a value moves every key, stored setting or path
 * built from it, while renaming a field only breaks references at compile time.
 */
using UnityEngine;

namespace RentaRa
{
    /// <summary>
    /// Mixes const and static readonly fields: a const value is copied into each calling assembly
    /// when it compiles, while a readonly field is read at run time, so only readonly values pick
    /// up a change without recompiling the callers.
    /// </summary>
    public static class StaticStrings
    {
        #region Static Value
        // Languages Values
        public const string EnglishIdentifier = "en";
        /// <summary>
        /// The language codes are const, so they can serve as switch case labels or attribute
        /// arguments; default C# string equality is ordinal and case-sensitive, so "FR" does not
        /// equal FrenchIdentifier.
        /// </summary>
        public const string FrenchIdentifier = "fr";
        public const string SpanishIdentifier = "sp";
        public const string ItalianIdentifier = "it";
        public const string GermanIdentifier = "de";
        /// <summary>
        /// StringPopupMaj and StringPopupAnnonce each have a partner whose value adds the CRC
        /// suffix; the pairs are linked only by that naming, so changing one value of a pair leaves
        /// the other as it was.
        /// </summary>
        public const string StringPopupMaj = "stringPopupMaj";
        public const string StringPopupMajCRC = "stringPopupMajCRC";
        public const string StringPopupAnnonce = "stringPopupAnnonce";
        public const string StringPopupAnnonceCRC = "stringPopupAnnonceCRC";
        #endregion

        #region Save
        // PlayerPrefs Keys
        public static readonly string sfxVolumeSaveId = "sfxVolumeSaveId";
        /// <summary>
        /// These values are storage keys, and PlayerPrefs returns the caller's default for a key it
        /// has never stored, so changing a value makes earlier saved settings read back as that
        /// default.
        /// </summary>
        public static readonly string musicVolumeSaveId = "musicVolumeSaveId";
        public static readonly string languageSaveId = "languageSaveId";
        public static readonly string screenScaleRatioSaveId = "screenScaleRatioSaveId";
        public static readonly string screenModeSaveId = "screenModeSaveId";
        public static readonly string autoSaveIntervalSaveId = "autoSaveIntervalSaveId";
        /// <summary>
        /// The stored key is the value "mobileScreenScaleSettingsSaveID", not the field name, so
        /// the field can be renamed freely but the text must stay as is to keep reading existing
        /// data.
        /// </summary>
        public static readonly string mobileScreenScaleSaveID = "mobileScreenScaleSettingsSaveID";
        public static readonly string screenResolutionSaveId = "screenResolutionSaveId";
        public static readonly string shadowQualitySaveId = "shadowQualitySaveId";
        public static readonly string vSyncSaveId = "vSyncSaveId";
        public static readonly string antiAliasingSaveId = "antiAliasingSaveId";
        /// <summary>
        /// Changing this suffix again would make every install read the flag as unset once more,
        /// since the flag saved under the old key is no longer looked up.
        /// </summary>
        public static readonly string isFirstTimeOpenSaveId = "isFirstTimeOpenSaveId4"; // V4 in string for skipping the save with old pattern

        // Save files
        public static readonly string autoSaveFileName = "AutoSaveFile.cub";
        /// <summary>
        /// Unlike autoSaveFileName this name carries no extension, so as written it does not match
        /// saveFileSearchPattern.
        /// </summary>
        public static readonly string tutorialSaveFileName = "TutorialSaveFile";
        /// <summary>
        /// Static field initializers run in textual order, so autoSaveFileName must stay declared
        /// above this line; below it, the name would still be null here and the path would end at
        /// "/". The result, for example &lt;persistentDataPath&gt;/AutoSaveFile.cub, sits directly
        /// in persistentDataPath rather than in saveFolderPath, and because the field is not
        /// readonly any code can reassign it.
        /// </summary>
        public static string autoSaveFilePath = Application.persistentDataPath + "/" + autoSaveFileName;
        /// <summary>
        /// The trailing slash lets callers append a file name directly: saveFolderPath +
        /// "Garden.cub" gives &lt;persistentDataPath&gt;/save/Garden.cub. This field is writable as
        /// well.
        /// </summary>
        public static string saveFolderPath = Application.persistentDataPath + "/save/";
        /// <summary>
        /// A wildcard pattern in the form taken by the System.IO directory search methods; it
        /// matches names ending in .cub, such as autoSaveFileName.
        /// </summary>
        public static readonly string saveFileSearchPattern = "*.cub";
        /// <summary>
        /// A key string rather than a path, although it sits among the file values.
        /// </summary>
        public static readonly string isNewSaveFileImagesModifiedSaveID = "IsNewSaveFileImagesModifiedSaveID";
        /// <summary>
        /// Custom pool files use their own .bin pattern and folder, so a name like "Pool.bin" does
        /// not match saveFileSearchPattern.
        /// </summary>
        public static readonly string customPoolSaveFileSearchPattern = "*.bin";
        /// <summary>
        /// Readonly, unlike the two paths above, and also ending in a slash so a file name can be
        /// appended directly.
        /// </summary>
        public static readonly string customPoolSaveFilePath = Application.persistentDataPath + "/CustomPools/";
        #endregion

        /// <summary>
        /// Only a file name; the folder it is read from is decided by the caller.
        /// </summary>
        public static readonly string appSettingsFileName = "appsettings.json";

        #region Activation
        // activation
        public static readonly string MessagePleaseEnterLicenseNumber = "Message.PleaseEnterLicenseNumber";
        /// <summary>
        /// From here on, values in the "Group.Name" form are localization keys: the lookup goes by
        /// the string value, so a value must match its entry character for character, whatever the
        /// field is called.
        /// </summary>
        public static readonly string MessagePleaseEnterPassword = "Message.PleaseEnterPassword";
        public static readonly string MessagePleaseWait = "Message.PleaseWait";
        public static readonly string LoginCredentialsError = "Login.CredentialsError";
        public static readonly string LoginLicenseError = "Login.LicenseError";
        public static readonly string LoginMachineError = "Login.MachineError";
        public static readonly string LoginScriptError = "Login.ScriptError";
        public static readonly string LoginAuthError = "Login.AuthError";
        public static readonly string LoginNoFreeLicensesAvailable = "Login.NoFreeLicensesAvailable";
        public static readonly string LoginGeneralError = "Login.GeneralError";
        public static readonly string LoginDeactivation = "Login.Deactivation";
        public static readonly string LoginOrigin = "Login.Origin";
        public static readonly string LoginAuthenticationSuccessful = "Login.AuthenticationSuccessful";
        public static readonly string LoginCheckInternetConnection = "Login.CheckInternetConnection";
        #endregion

        #region Montage
       /// <summary>
       /// Part names are plain words with no "Group." prefix, so they sit outside the localization
       /// key form used by most of this class.
       /// </summary>
       public static readonly string PergolaFrame = "Frame";
       public static readonly string PergolaBlade = "Blade";
       public static readonly string PergolaFeet = "Feet";
       public static readonly string PergolaTube = "Tube";
       public static readonly string PergolaTubeSpot = "TubeSpot";
       public static readonly string PergolaPeripheral = "Peripheral";
       public static readonly string PergolaStripLed = "StripLed";
       public static readonly string PergolaBlind = "Blind";

       public static readonly string PergolaGlass = "Glass";
       public static readonly string PergolaTrellised = "Trellised";
       public static readonly string PergolaFanlight = "Fanlight";
       public static readonly string PergolaWindowBox = "WindowBox";
       #endregion


      #region Scene Names
      /// <summary>
      /// Plain static fields rather than const, so these names can be reassigned at run time and
      /// cannot be used as switch case labels; the same four words also appear as const values in
      /// Tables, and changing one set leaves the other as it was.
      /// </summary>
      public static class SceneNames
      {
        public static string MainMenu = "MainMenu";
        public static string Activation = "Activation";
        public static string Montage = "Montage";
        public static string Tutorial = "Tutorial";
      }
      #endregion

      #region Base
      // Base
      public static readonly string ButtonExit = "Button.Exit";
      /// <summary>
      /// Base keys use the Button. and Message. groups; ButtonOK shares its value "Button.OK" with
      /// ButtonOKMontage further down, so both resolve to one entry.
      /// </summary>
      public static readonly string ButtonDeactivate = "Button.Deactivate";
      public static readonly string ButtonOK = "Button.OK";
      public static readonly string ButtonConfirm = "Button.Confirm";
      public static readonly string ButtonCancel = "Button.Cancel";
      public static readonly string ButtonYes = "Button.Yes";
      public static readonly string ButtonNo = "Button.No";
      public static readonly string LicenseKey = "Button.License";
      public static readonly string InformationKey = "Button.Information";
      public static readonly string UpdateNotesKey = "Button.UpdateNotes";
      public static readonly string MessageDoYouWantToSave = "Message.DoYouWantToSave";
      public static readonly string MessageAreYouSureExit = "Message.AreYouSureExit";
      public static readonly string MessageDeactivateConfirmation = "Message.DeactivateConfirmation";
      public static readonly string MessageRemainingDays = "Message.RemainingDays"; // {X} --> Value replaced with remaining days
      public static readonly string MessageExpiresToday = "Message.ExpiresToday";
      public static readonly string MessageUnlimitedLicense = "Message.UnlimitedLicense";
      public static readonly string MessageExpired = "Message.Expired";
      public static readonly string MessageNoInformation = "Message.NoInformation";
      public static readonly string MessageNoUpdateNotes = "Message.NoUpdateNotes";
      #endregion

      #region Library Loader
      public static readonly string LibraryLoaderDownloading = "LibraryLoader.Downloading"; // Will fill with : tempSpeed + TimeRemaining
      public static readonly string LibraryLoaderInitializing = "LibraryLoader.Initializing"; // Will fill with : InitialisationIndex/nbToInit
      public static readonly string LibraryLoaderMinRemaining = "LibraryLoader.MinRemaining"; // Will fill with : nb minutes remaining
      public static readonly string LibraryLoaderSecRemaining = "LibraryLoader.SecRemaining"; // Will fill with : nb seconds remaining
      public static readonly string LibraryLoaderNoLibraries = "LibraryLoader.NoLibraries";
      public static readonly string LibraryLoaderLoadingFailed = "LibraryLoader.LoadingFailed";
      #endregion

      #region Headers
      /// <summary>
      /// HeaderOneMinute and HeaderMultipleMinutes are separate keys, so the singular and plural
      /// wording each need their own entry.
      /// </summary>
      public static readonly string HeaderOneMinute = "Header.OneMinute";
      public static readonly string HeaderMultipleMinutes = "Header.MultipleMinutes";
      public static readonly string HeaderNever = "Header.Never";

      public static readonly string MessageDeleteSaveWarning = "Message.DeleteSaveWarning";
      public static readonly string MessageEnterSaveFileName = "Message.EnterSaveFileName";
      public static readonly string MessageEnterFileNamePlease = "Message.EnterFileNamePlease";
      public static readonly string MessageSaveFileNameExist = "Message.SaveFileNameExist";
      public static readonly string MessageSaveFileReplacment = "Message.SaveFileReplacment";

      public static readonly string MessageWelcome = "Message.Welcome";
      public static readonly string MessageAskStartTutorial = "Message.AskStartTutorial";

      #endregion

      #region Save/load
      /// <summary>
      /// The full key repeats the word Header, as "Header.HeaderSaveModal"; dropping the inner word
      /// would point at a different entry.
      /// </summary>
      public static readonly string HeaderSaveModal = "Header.HeaderSaveModal";
      public static readonly string HeaderLoadModal = "Header.HeaderLoadModal";
      #endregion

      #region MenuEclairages
      // MenuEclairages
      public static readonly string Rotation = "Button.Rotation";
      /// <summary>
      /// In this group the prefix differs from key to key (Button.Rotation, Header.Position), so it
      /// cannot be inferred from the field name. Luminosity's value is "Button.Luminosty", and the
      /// lookup depends on that exact text.
      /// </summary>
      public static readonly string Scale = "Button.Scale";
      public static readonly string Height = "Button.Height";
      public static readonly string Position = "Header.Position";
      public static readonly string Width = "Header.Width";
      public static readonly string Depth = "Header.Depth";
      public static readonly string Tilt = "Button.Tilt";
      public static readonly string Perspective = "Button.Perspective";
      public static readonly string Roll = "Button.Roll";
      public static readonly string Night = "Button.Night";
      public static readonly string Daylight = "Button.Daylight";
      public static readonly string Time = "Button.Time";
      public static readonly string Orientation = "Button.Orientation";
      public static readonly string Luminosity = "Button.Luminosty";
      public static readonly string LightPower = "Header.LightPower";
      public static readonly string HeaderDeleteWarning = "Header.DeleteWarning";
      public static readonly string HeaderResetWarning = "Header.ResetWarning";
      public static readonly string ButtonDelete = "Button.Delete";
      public static readonly string ButtonReset = "Button.Reset";
      public static readonly string ButtonLock = "Button.Lock";
      public static readonly string ButtonUnlock = "Button.Unlock";
      #endregion

      #region Memory
      // message alerte memoire
      public static readonly string MessageMemoryLimitReached = "Message.MemoryLimitReached";
      /// <summary>
      /// The header and message for the same alert share the MemoryLimitReached name part and
      /// differ only in group.
      /// </summary>
      public static readonly string HeaderMemoryLimitReached = "Header.MemoryLimitReached";
      #endregion

      #region ModalResult

      /// <summary>
      /// Headers and messages for result dialogs; HeaderWarning further down belongs with
      /// HeaderError and HeaderSuccess.
      /// </summary>
      public static readonly string HeaderError = "Header.Error";
      public static readonly string HeaderSuccess = "Header.Success";

      public static readonly string MessageNoPoolsInScene = "Message.NoPoolsInScene";
      public static readonly string MessageFailedCreateFolder = "Message.FailedCreateFolder";
      public static readonly string MessageLinerNull = "Message.LinerNull";
      public static readonly string MessageProjectDpExported = "Message.ProjectDpExported";

      public static readonly string MessageCUBOlder = "Message.CUBOlder";
      public static readonly string MessageCUBIncompatible = "Message.CUBIncompatible";
      public static readonly string MessageSelectCubFile = "Message.SelectCubFile";
      public static readonly string MessageSaveIncomplete = "Message.SaveIncomplete";
      public static readonly string MessageSaveComplete = "Message.SaveComplete";
      public static readonly string MessageSendIncomplete = "Message.SendIncomplete";
      public static readonly string MessageSendComplete = "Message.SendComplete";
      public static readonly string MessageLoadComplete = "Message.LoadComplete";
      public static readonly string MessageLoadIncomplete = "Message.LoadIncomplete";
      public static readonly string MessageErrorOccurredWhileSaving = "Message.ErrorOccurredWhileSaving";
      public static readonly string MessageScreenshotComplete = "Message.ScreenshotComplete";
      public static readonly string MessageLicenseDeactivated = "Message.LicenseDeactivated";
      public static readonly string MessageLicenseDeactivationFailed = "Message.LicenseDeactivationFailed";
      public static readonly string MessageAlertFramerate = "Message.AlertFramerate";
      public static readonly string MessageAlertNbLights = "Message.AlertNbLights";
      public static readonly string HeaderWarning = "Header.Warning";

      public static readonly string MessageNewRemoveAutoSave = "Message.NewRemoveAutoSave";
      public static readonly string MessageOverwrite = "Message.Overwrite";
      #endregion

      #region Pool designer
      /// <summary>
      /// MessagePoolDesignerHelpPanel and its Ipad variant are separate keys, so each platform's
      /// help text is a separate entry.
      /// </summary>
      public static readonly string HeaderSidewalk = "Header.Sidewalk";
      public static readonly string HeaderLowWall = "Header.LowWall";
      public static readonly string HeaderOpening = "Header.Opening";
      public static readonly string MessagePoolDesignerHelpPanel = "Message.PoolDesignerHelp";
      public static readonly string MessagePoolDesignerHelpPanelIpad = "Message.PoolDesignerHelpIpad";
      public static readonly string MessagePoolDesignerDeletePoint = "Message.PoolDesignerDeletePoint";
      public static readonly string HeaderCircle = "Header.Circle";
      public static readonly string ButtonModify = "Button.Modify";
      /// <summary>
      /// ButtonOKMontage holds "Button.OK", the same key as ButtonOK, so giving this button
      /// different text needs a new value, not just a new entry.
      /// </summary>
      public static readonly string ButtonOKMontage = "Button.OK";
      public static readonly string HeaderEnabledMultiSelection = "Header.EnabledMultiSelection";
      public static readonly string MessageWarningSaveCustomPoolMustHaveThreePoints = "Message.WarningSaveCustomPoolMustHaveThreePoints";
      #endregion

      #region Menu ControlBottom
      public static readonly string MessageMsgModeExpert = "Message.MsgModeExpert";
      public static readonly string ButtonFrame = "Button.Frame";
      public static readonly string ButtonRetract = "Button.Retract";
      public static readonly string Button90 = "Button.90";
      public static readonly string ButtonPSlat = "Button.pSlat";
      public static readonly string ButtonSSlat = "Button.sSlat";
      public static readonly string ButtonModeExpert = "Button.ModeExpert";
      public static readonly string ButtonModeDoubleBay = "Button.ModeDoubleBay";
      public static readonly string ButtonModeSingleBay = "Button.ModeSingleBay";

      public static readonly string ButtonBright = "Button.Bright";
      public static readonly string ButtonArchi = "Button.Archi";
      public static readonly string ButtonFrostMatt = "Button.FrostMatt";

      /// <summary>
      /// Day and night mode have their own keys in the Button. group, separate from Night and
      /// Daylight among the lighting menu keys above.
      /// </summary>
      public static readonly string ButtonDayMode = "Button.DayMode";
      public static readonly string ButtonNightMode = "Button.NightMode";

      public static readonly string ButtonOneTube = "Button.OneTube";
      public static readonly string ButtonTwoTubes = "Button.TwoTubes";

      public static readonly string ButtonAdd = "Button.Add";
      public static readonly string ButtonRemove = "Button.Remove";

      public static readonly string SliderLightPower = "Slider.LightPower";
      public static readonly string SliderPositionTube1 = "Slider.PositionTube1";
      public static readonly string SliderPositionTube2 = "Slider.PositionTube2";

      public static readonly string ButtonPeripheral = "Button.Peripheral";
      public static readonly string ButtonGroups = "Button.Groups";

      public static readonly string ButtonAdil = "Button.Adil";
      public static readonly string ButtonRegulus = "Button.Regulus";
      #endregion

      #region Menu Accessoires
      /// <summary>
      /// Blind and glass accessory keys share the Button.PergolaBlind and Button.PergolaGlass
      /// prefixes, followed by the variant name.
      /// </summary>
      public static readonly string ButtonPergolaBlindFront = "Button.PergolaBlindFront";
      public static readonly string ButtonPergolaBlindTunnel = "Button.PergolaBlindTunnel";
      public static readonly string ButtonPergolaBlindCristal = "Button.PergolaBlindCristal";
      public static readonly string ButtonPergolaBlindScreen = "Button.PergolaBlindScreen";

      public static readonly string ButtonPergolaGlassCentralOpening = "Button.PergolaGlassCentralOpening";
      public static readonly string ButtonPergolaGlassLateralOpening = "Button.PergolaGlassLateralOpening";
      public static readonly string ButtonPergolaGlass3Rod = "Button.PergolaGlass3Rod";
      public static readonly string ButtonPergolaGlass4Rod = "Button.PergolaGlass4Rod";
      public static readonly string ButtonPergolaGlass5Rod = "Button.PergolaGlass5Rod";
      #endregion

      #region MobilePlatform
      /// <summary>
      /// Keys for the prompts asking for gallery and file export permission.
      /// </summary>
      public static readonly string MessageRequireScreenShotGalleryPermission = "Message.RequireScreenShotGalleryPermission";
      public static readonly string MessageRequireExportFilePermission = "Message.RequireExportFilePermission";
      #endregion

      #region Array
      /// <summary>
      /// Each header pairs with a Montage part name by the word after "Header.Pergola", e.g.
      /// "Blade" and "Header.PergolaBlade"; PergolaTube has no header here.
      /// </summary>
      public static readonly string HeaderPergolaFrame = "Header.PergolaFrame";
      public static readonly string HeaderPergolaBlade = "Header.PergolaBlade";
      public static readonly string HeaderPergolaFeet = "Header.PergolaFeet";
      public static readonly string HeaderPergolaTubeSpot = "Header.PergolaTubeSpot";
      public static readonly string HeaderPergolaPeripheral = "Header.PergolaPeripheral";
      public static readonly string HeaderPergolaStripLed = "Header.PergolaStripLed";
      public static readonly string HeaderPergolaBlind = "Header.PergolaBlind";
      public static readonly string HeaderPergolaGlass = "Header.PergolaGlass";
      public static readonly string HeaderPergolaTrellised = "Header.PergolaTrellised";
      public static readonly string HeaderPergolaFanlight = "Header.PergolaFanlight";
      public static readonly string HeaderPergolaWindowBox = "Header.PergolaWindowBox";
      #endregion

      #region Units
      /// <summary>
      /// Unit suffixes are literal display text, not keys, so they read the same in every language;
      /// the byte units go from Bytes to KB to MB, each with a per-second form.
      /// </summary>
      public static class Units
      {
        public static readonly string BUnit = "Bytes";
        public static readonly string KBUnit = "KB";
        public static readonly string MBUnit = "MB";
        public static readonly string BpsUnit = "Bytes/s";
        public static readonly string KBpsUnit = "KB/s";
        public static readonly string MBpsUnit = "MB/s";

        /// <summary>
        /// heightUnit is metres and centMeter centimetres, so a length of 1.5 with heightUnit reads
        /// as 150 with centMeter.
        /// </summary>
        public static readonly string heightUnit = "m";
        public static readonly string degreeUnit = "°";
        public static readonly string scaleUnit = "x";
        public static readonly string percentageUnit = "%";
        public static readonly string centMeter = "cm";
      }
      #endregion

      #region Tables
      /// <summary>
      /// Const, unlike SceneNames, so these can appear in switch labels and attribute arguments;
      /// their values equal the scene names, but the two sets are independent fields.
      /// </summary>
      public static class Tables
      {
        public const string ActivationTable = "Activation";
        public const string MainMenuTable = "MainMenu";
        public const string MontageTable = "Montage";
        public const string TutorialTable = "Tutorial";
      }
      #endregion
    }
}
