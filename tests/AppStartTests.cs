/*
 * Tests that drive the app's start, activation and main-menu flows inside a simulated engine. Each
 * test builds a scene, either the activation scene from Program or a small object graph wired by
 * setting private fields by name, then pumps frames with EngineHost and checks PlayerPrefs, panel
 * visibility and texts. Tests that reach a service start a local server first and point the
 * settings at it before the scene is rebuilt, so components read the test URLs when they start.
 * The builders keep what they create in fields so the assertions can reach it, and network waits
 * use paced frames so the server has real time to answer.
 */
using RentaRa;
using RentaRa.Managers;
using RentaRa.UI;
using RentaRa.UI.Activation;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Program;

/// <summary>
/// xUnit creates a new instance of this class for each test, so the instance fields filled by
/// BuildMainMenu or BuildRightMenu only hold objects from the current test's scene.
/// </summary>
public class AppStartTests
{
    // The activation scene is the one the start builds: Program.BuildActivationScene (player/Program.cs),
    // with the objects the user's input reaches (languagePanel, licencePanel, loginField, connectButton...).

    [Fact]
    public void Start_FirstRunShowsLanguageChoiceThenLicencePanel()
    {
        // No language is saved before this load, so the scene starts as a first run.
        TestScene.Load(BuildActivationScene);
        // Thirty frames let Awake, Start and any opening coroutines finish before the panels are
        // checked.
        EngineHost.RunFrames(30);

        Assert.True(languagePanel.gameObject.activeSelf);
        Assert.False(licencePanel.gameObject.activeSelf);
        // This reads the literal key "language", while the check after the click reads
        // StaticStrings.languageSaveId.
        Assert.Equal("en", PlayerPrefs.GetString("language"));
        Assert.Equal("Project", TextManager.GetText("Files.TmpName"));
        // The first run also sets this save flag to 1.
        Assert.Equal(1, PlayerPrefs.GetInt(StaticStrings.isNewSaveFileImagesModifiedSaveID));

        // Continue confirms the chosen language, which hides the language panel and shows the
        // licence panel.
        TestScene.Click(continueButton.gameObject);
        EngineHost.RunFrames(30);

        Assert.False(languagePanel.gameObject.activeSelf);
        Assert.True(licencePanel.gameObject.activeSelf);
        Assert.Equal("en", PlayerPrefs.GetString(StaticStrings.languageSaveId));
        Assert.Equal("", loginField.text);
    }

    [Fact]
    public void Activate_ConnectSendsCredentialsAndShowsTheRefusalByKey()
    {
        using (TestScene.StartServer(out string baseUrl))
        {
            // An empty scene is loaded first so the setting and the saved language below exist
            // before the activation scene's components read them on Reload.
            TestScene.Load(() => { });
            TestScene.SetSetting("LicenceService.Url", baseUrl + "/licence");
            // With a saved language the language panel is skipped, and the French texts are
            // loaded, as the Scale lookup shows.
            PlayerPrefs.SetString(StaticStrings.languageSaveId, "fr");
            TestScene.Reload(BuildActivationScene);
            EngineHost.RunFrames(5);
            Assert.False(languagePanel.gameObject.activeSelf);
            Assert.True(licencePanel.gameObject.activeSelf);
            Assert.Equal("Échelle", TextManager.GetText("GUIMenuRight.Scale"));

            loginField.TypeText("LIC-0042");
            passwordField.TypeText("secret");
            // Only the click is needed here: the request and its answer are then waited for by
            // frame.
            TestScene.Click(connectButton.gameObject);

            // the frames are paced (2 ms each) so that the service answers before the panel's 8.5 s timeout
            Assert.True(EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(2); return errorContent.activeSelf; }, 500));
            // The refusal comes back as a key and is shown translated into the saved language.
            Assert.Equal("Numéro de licence ou mot de passe erroné.", activationErrorText.text);
            // A refused activation leaves this value at -1.
            Assert.Equal(-1, Zalnorel.Global.PC.LicenceDateRestDays);
            // The login is stored only on success, so a refusal must leave no k_logIn key.
            Assert.False(PlayerPrefs.HasKey(UsefullData.k_logIn));
            // The app stays on the activation scene after a refusal.
            Assert.NotEqual(StaticStrings.SceneNames.MainMenu, SceneManager.GetActiveScene().name);
        }
    }

    [Fact]
    public void Activate_EmptyPasswordIsRefusedWithItsMessage()
    {
        TestScene.Load(() => { });
        PlayerPrefs.SetString(StaticStrings.languageSaveId, "en");
        // A stored login makes the activation scene prefill the login field, as the next assertion
        // checks.
        PlayerPrefs.SetString(UsefullData.k_logIn, "LIC-0042");
        TestScene.Reload(BuildActivationScene);
        EngineHost.RunFrames(5);
        Assert.Equal("LIC-0042", loginField.text);

        // No frames run after the click, so the empty password must be rejected synchronously
        // inside the click handler.
        TestScene.Click(connectButton.gameObject);

        Assert.Equal("Please enter your password.", errorText.text);
        // The request never starts: the network error panel stays hidden and the button stays
        // clickable for a retry.
        Assert.False(errorContent.activeSelf);
        Assert.True(connectButton.interactable);
    }

    /// <summary>Runs frames paced at 2 ms until the condition holds, so that the local services answer.</summary>
    static bool RunPaced(System.Func<bool> condition, int maxFrames = 500)
        => EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(2); return condition(); }, maxFrames);

    /// <summary>The GameManager kept from the activation scene, with its settings loader and shared data.</summary>
    static void BuildSettingsLoader()
    {
        // The object stays inactive while its components are added and wired, because Unity runs
        // Awake only when the object becomes active. The private references are therefore set
        // before GameManager's Awake can use them.
        var go = new GameObject("GameManager");
        go.SetActive(false);
        var manager = go.AddComponent<GameManager>();
        TestScene.Set(manager, "appSettingsLoader", go.AddComponent<AppSettingsLoader>());
        TestScene.Set(manager, "usefullData", go.AddComponent<UsefullData>());
        // Activating here runs Awake and OnEnable with appSettingsLoader and usefullData already
        // in place.
        go.SetActive(true);
    }

    [Fact]
    public void Tips_DownloadedCachedAndTypedInTheTicker()
    {
        TMP_Text message = null;
        using (TestScene.StartServer(out string baseUrl))
        {
            TestScene.Load(() => { });
            // The config service is pointed at the local server before Reload, so the tips
            // download goes there.
            TestScene.SetSetting("ConfigService.Url", baseUrl + "/activationOneshot");
            TestScene.Reload(() =>
            {
                BuildSettingsLoader();
                var bar = TestScene.UI("BottomTipsMessageBar", TestScene.Canvas(), 0, -500, 1920, 48, typeof(CanvasGroup));
                var tips = bar.AddComponent<RentaRa.UI.MainMenu.BottomTipsMessageBar>();
                TestScene.Set(tips, "canvasGroup", bar.GetComponent<CanvasGroup>());
                TestScene.Set(tips, "rectTransform", bar.transform);
                TestScene.Set(tips, "uISettings", new RentaRa.Scriptables.UISettings());
                message = TestScene.UI("Message", bar.transform, 0, 0, 1800, 40, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
                TestScene.Set(tips, "messageText", message);
            });

            // The wait ends once the downloaded tips are cached under "tips3"; the server is
            // disposed when the using block ends.
            Assert.True(RunPaced(() => PlayerPrefs.HasKey("tips3")));
        }
        // These frames run after the server is gone, so the ticker has to work from what was
        // already fetched and cached.
        EngineHost.RunFrames(120);

        // The expected text comes from the tips file in the test's base directory.
        var lines = System.IO.File.ReadAllLines(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data/config/tips/tips_3.0.5_pc_en.txt"));
        // The cached value equals the third line (index 2) of that file.
        Assert.Equal(lines[2], PlayerPrefs.GetString("tips3"));
        // The ticker shows one whole line of the file.
        Assert.Contains(message.text, lines);
    }

    /// <summary>
    /// BuildMainMenu fills these fields, and the update-box tests read them afterwards.
    /// </summary>
    UpdateBoxModal updateBox;
    TMP_Text updateHeader, updateInfo;

    /// <summary>
    /// A GameManager, a ModalsManager holding an UpdateBoxModal, and a MainMenuManager. The modal
    /// object starts inactive so the box starts closed.
    /// </summary>
    void BuildMainMenu()
    {
        BuildSettingsLoader();
        var canvas = TestScene.Canvas();
        var modals = new GameObject("ModalsManager");
        modals.SetActive(false);
        var manager = modals.AddComponent<ModalsManager>();
        var box = TestScene.UI("UpdateBoxModal", canvas, 0, 0, 600, 500, typeof(CanvasGroup));
        box.SetActive(false);
        updateBox = box.AddComponent<UpdateBoxModal>();
        var content = TestScene.UI("Content", box.transform, 0, 0, 500, 400);
        TestScene.Set(updateBox, "uISettings", new RentaRa.Scriptables.UISettings());
        TestScene.Set(updateBox, "canvasGroup", box.GetComponent<CanvasGroup>());
        TestScene.Set(updateBox, "contentHolder", content.transform);
        TestScene.Set(updateBox, "closeButton", NewButton("Close", content.transform, 200, 180));
        TestScene.Set(updateBox, "downaloadButton", NewButton("Download", content.transform, 0, -180));
        updateHeader = NewText("Header", content.transform, 180);
        TestScene.Set(updateBox, "headerText", updateHeader);
        updateInfo = NewText("Info", content.transform, 0);
        TestScene.Set(updateBox, "infoText", updateInfo);
        TestScene.Set(updateBox, "textRect", updateInfo.transform);
        TestScene.Set(updateBox, "scrollLayoutElement", content.AddComponent<LayoutElement>());
        TestScene.Set(manager, "updateBoxModal", updateBox);
        // The modals manager is activated only after updateBoxModal is set, and MainMenuManager is
        // created after that.
        modals.SetActive(true);
        new GameObject("MainMenuManager").AddComponent<RentaRa.UI.MainMenu.MainMenuManager>();
    }

    [Fact]
    public void MainMenu_UpdateNotesAndAnnouncementAreDownloadedAndCached()
    {
        using (TestScene.StartServer(out string baseUrl))
        {
            TestScene.Load(() => { });
            TestScene.SetSetting("ConfigService.Url", baseUrl + "/activationOneshot");
            TestScene.SetSetting("UpdateService.Url", baseUrl + "/patches/update_index.json");
            TestScene.Reload(BuildMainMenu);

            // The wait ends only when both the update notes and the announcement have been cached.
            Assert.True(RunPaced(() => PlayerPrefs.HasKey("stringPopupMaj") && PlayerPrefs.HasKey("stringPopupAnnonce")));
        }

        var menu = RentaRa.UI.MainMenu.MainMenuManager.Instance;
        // The notes begin with a newline, followed by the version line and one dash line per
        // change.
        Assert.Equal("\nVersion 3.0.5\n- Faster loading of saved projects.\n- New pergola accessories.", menu.GetUpdateNotes());
        // What the menu returns is also what is cached under "stringPopupMaj".
        Assert.Equal(menu.GetUpdateNotes(), PlayerPrefs.GetString("stringPopupMaj"));
        Assert.Equal("\n2026-12-01\nNew pool models are available in the library.", PlayerPrefs.GetString("stringPopupAnnonce"));
        // A checksum for the announcement is stored in the config next to the cached text.
        Assert.NotEqual("", UsefullData.GetConfig("stringPopupAnnonceCRC"));
    }

    [Fact]
    public void MainMenu_NewerBuildInTheUpdateIndexShowsTheUpdateBoxWithItsNotes()
    {
        using (TestScene.StartServer(out string baseUrl))
        {
            TestScene.Load(() => { });
            TestScene.SetSetting("ConfigService.Url", baseUrl + "/activationOneshot");
            TestScene.SetSetting("UpdateService.Url", baseUrl + "/patches/update_index.json");
            TestScene.Reload(BuildMainMenu);

            // The wait ends when the notes of the newer build reach the update box's info text.
            Assert.True(RunPaced(() => updateInfo.text.Contains("Shelter designer")));
        }
        // Extra frames let the box finish opening before IsOpened is read.
        EngineHost.RunFrames(30);

        Assert.True(updateBox.IsOpened);
        Assert.Equal("Update notes 3.1.0", updateHeader.text);
        Assert.Equal("\nVersion 3.1.0\n- Shelter designer: new fronts.\n- Export of the DP pages in one PDF.", updateInfo.text);
    }

    /// <summary>
    /// BuildRightMenu fills these fields so the licence tests can click the buttons and read the
    /// texts.
    /// </summary>
    RentaRa.UI.MainMenu.RightMenuHolderMainMenu rightMenu;
    Button licenceButton, changeLicenceButton;
    TMP_Text remainingDaysText, confirmInfo;
    ConfirmCancelModal confirmModal;
    Button confirmButton;

    /// <summary>
    /// Builds an inactive side menu and activates it after its private fields are set. Each named
    /// button is stacked 40 units below the previous one, so three buttons sit at y 0, -40 and -80.
    /// </summary>
    static RentaRa.UI.SideMenu NewSideMenu(string name, Transform parent, params string[] buttons)
    {
        var go = TestScene.UI(name, parent, 0, -300, 300, 200, typeof(CanvasGroup), typeof(LayoutElement));
        go.SetActive(false);
        var menu = go.AddComponent<RentaRa.UI.SideMenu>();
        TestScene.Set(menu, "settings", new RentaRa.Scriptables.UISettings());
        TestScene.Set(menu, "canvasGroup", go.GetComponent<CanvasGroup>());
        TestScene.Set(menu, "layoutElement", go.GetComponent<LayoutElement>());
        for (int i = 0; i < buttons.Length; i++) NewButton(buttons[i], go.transform, 0, -40 * i);
        go.SetActive(true);
        return menu;
    }

    /// <summary>The main menu's right-hand menu with its side menus (New, File, Message, Licence).</summary>
    void BuildRightMenu()
    {
        // Also adds a ModalsManager holding a ConfirmCancelModal, which deactivation and exit use
        // to confirm.
        BuildSettingsLoader();
        var canvas = TestScene.Canvas();
        var holder = TestScene.UI("RightMenuHolder", canvas, 700, 0, 400, 1000, typeof(CanvasGroup));
        rightMenu = holder.AddComponent<RentaRa.UI.MainMenu.RightMenuHolderMainMenu>();
        TestScene.Set(rightMenu, "canvasGroup", holder.GetComponent<CanvasGroup>());
        TestScene.Set(rightMenu, "rectTransform", holder.transform);
        TestScene.Set(rightMenu, "uISettings", new RentaRa.Scriptables.UISettings());
        canvas.gameObject.AddComponent<CanvasScaler>();
        var scroll = holder.AddComponent<RentaRa.UI.Montage.SideMenuScroll>();
        TestScene.Set(scroll, "rectTransform", holder.transform);
        TestScene.Set(scroll, "uISettings", new RentaRa.Scriptables.UISettings());
        TestScene.Set(rightMenu, "sideMenuScroll", scroll);
        string[] main = { "continueButton", "newButton", "fileButton", "tutorialButton", "optionsButton", "messageButton", "licenceButton", "contactUsButton", "exitButton" };
        // The nine buttons are named after the menu's fields and placed from y 450 down in steps
        // of 50, so exitButton (i = 8) sits at y 50.
        for (int i = 0; i < main.Length; i++) TestScene.Set(rightMenu, main[i], NewButton(main[i], holder.transform, 0, 450 - 50 * i));
        // The licence button is read back through reflection because it is known only by its
        // private field.
        licenceButton = (Button)typeof(RentaRa.UI.MainMenu.RightMenuHolderMainMenu).GetField("licenceButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(rightMenu);
        var newMenu = NewSideMenu("NewSideMenu", holder.transform, "loadPictureButton", "libraryButton", "takePhotoButton");
        TestScene.Set(rightMenu, "newSideMenu", newMenu);
        // Each side-menu button is named after the menu's field for it, so it can be assigned by
        // its own name.
        foreach (var b in newMenu.GetComponentsInChildren<Button>(true)) TestScene.Set(rightMenu, b.name, b);
        TestScene.Set(rightMenu, "fileSideMenu", NewSideMenu("FileSideMenu", holder.transform));
        var messageMenu = NewSideMenu("MessageSideMenu", holder.transform, "informationButton", "updateNotesButton");
        TestScene.Set(rightMenu, "messageSideMenu", messageMenu);
        foreach (var b in messageMenu.GetComponentsInChildren<Button>(true)) TestScene.Set(rightMenu, b.name, b);
        var licenceMenu = NewSideMenu("LicenseSideMenu", holder.transform, "licenseDetailsButton", "changeLicenseButton", "deactivateButton");
        TestScene.Set(rightMenu, "licenseSideMenu", licenceMenu);
        foreach (var b in licenceMenu.GetComponentsInChildren<Button>(true)) TestScene.Set(rightMenu, b.name, b);
        changeLicenceButton = licenceMenu.transform.Find("changeLicenseButton").GetComponent<Button>();
        // The remaining-days text is a child of the licence side menu.
        remainingDaysText = NewText("RemainingDays", licenceMenu.transform, 60);
        TestScene.Set(rightMenu, "remainingDaysText", remainingDaysText);

        var modals = new GameObject("ModalsManager");
        modals.SetActive(false);
        var go = TestScene.UI("ConfirmCancelModal", canvas, 0, 0, 600, 400, typeof(Animator));
        go.SetActive(false);
        confirmModal = go.AddComponent<ConfirmCancelModal>();
        TestScene.Set(confirmModal, "animator", go.GetComponent<Animator>());
        TestScene.Set(confirmModal, "headerText", NewText("Header", go.transform, 150));
        confirmInfo = NewText("Info", go.transform, 50);
        TestScene.Set(confirmModal, "infoText", confirmInfo);
        foreach (var name in new[] { "first", "second", "third" })
        {
            // The three buttons sit at x -150, 0 and 150 along y -150.
            var button = NewButton(name, go.transform, name == "first" ? -150 : name == "second" ? 0 : 150, -150);
            TestScene.Set(confirmModal, name + "Button", button);
            TestScene.Set(confirmModal, name + "ButtonText", TestScene.UI("Text", button.transform, 0, 0, 120, 40, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        }
        // The "first" button is the one the tests use to confirm.
        confirmButton = go.transform.Find("first").GetComponent<Button>();
        TestScene.Set(modals.AddComponent<ModalsManager>(), "confirmCancelModal", confirmModal);
        modals.SetActive(true);
    }

    [Fact]
    public void Licence_ChangeMovesTheCredentialsAndLoadsTheActivationScene()
    {
        TestScene.Load(() => { });
        PlayerPrefs.SetString(StaticStrings.languageSaveId, "en");
        PlayerPrefs.SetString(UsefullData.k_logIn, "LIC-0042");
        PlayerPrefs.SetString(UsefullData.k_password, "secret");
        // Registering the builder lets a load of the activation scene by name build that scene.
        EngineHost.RegisterScene(StaticStrings.SceneNames.Activation, BuildActivationScene);
        TestScene.Reload(BuildRightMenu);
        EngineHost.RunFrames(5);
        // No licence end date is stored, so the remaining-days text shows the expired message.
        Assert.Equal("Your licence has expired", remainingDaysText.text);

        TestScene.Click(licenceButton.gameObject);
        // These frames let the licence side menu open before its button is clicked.
        EngineHost.RunFrames(30);
        TestScene.Click(changeLicenceButton.gameObject);
        EngineHost.RunFrames(5);

        // Changing the licence moves the current login and password into the last-login keys and
        // deletes the current ones.
        Assert.Equal("LIC-0042", PlayerPrefs.GetString(UsefullData.k_lastLogIn));
        Assert.Equal("secret", PlayerPrefs.GetString(UsefullData.k_lastPassword));
        Assert.False(PlayerPrefs.HasKey(UsefullData.k_logIn));
        Assert.False(PlayerPrefs.HasKey(UsefullData.k_password));
        Assert.Equal(StaticStrings.SceneNames.Activation, SceneManager.GetActiveScene().name);
        // The activation scene opens on the licence panel with an empty login field, not filled
        // from the moved login.
        Assert.True(licencePanel.gameObject.activeSelf);
        Assert.Equal("", loginField.text);
    }

    [Fact]
    public void Licence_DeactivateAndExitGoToTheLicenceServiceAfterConfirm()
    {
        // Console output is captured so the refusal log lines can be checked, and it is restored
        // in the finally block.
        var log = new System.IO.StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(log);
        // The try statement is the body of the using block, so the console is restored before the
        // server is disposed.
        using (TestScene.StartServer(out string baseUrl))
        try
        {
            TestScene.Load(() => { });
            TestScene.SetSetting("LicenceService.Url", baseUrl + "/licence");
            PlayerPrefs.SetString(StaticStrings.languageSaveId, "en");
            PlayerPrefs.SetString(UsefullData.k_logIn, "LIC-0042");
            PlayerPrefs.SetString(UsefullData.k_password, "secret");
            TestScene.Reload(BuildRightMenu);
            EngineHost.RunFrames(5);

            TestScene.Click(licenceButton.gameObject);
            EngineHost.RunFrames(30);
            TestScene.Click(rightMenu.transform.Find("LicenseSideMenu/deactivateButton").gameObject);
            EngineHost.RunFrames(2);
            Assert.Equal("Do you want to deactivate your licence on this computer?", confirmInfo.text);
            TestScene.Click(confirmButton.gameObject);
            // The local server refuses the deactivation, and the key of the refusal reason is
            // logged.
            Assert.True(RunPaced(() => log.ToString().Contains("Licence deactivation refused: Login.CredentialsError")));
            // After the refusal the app neither quits nor drops the stored login.
            Assert.False(EngineHost.QuitRequested);
            Assert.Equal("LIC-0042", PlayerPrefs.GetString(UsefullData.k_logIn));

            TestScene.Click(rightMenu.transform.Find("exitButton").gameObject);
            EngineHost.RunFrames(2);
            // Exit first opens the confirmation instead of quitting.
            Assert.True(GameManager.Instance.InExitRequest);
            TestScene.Click(confirmButton.gameObject);
            // Confirming the exit tries to deactivate again and then quits even though that
            // attempt is refused.
            Assert.True(RunPaced(() => EngineHost.QuitRequested));
            // Exactly two refusal lines: one from the deactivate confirm and one from the exit
            // confirm.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(log.ToString(), "Licence deactivation refused").Count);
        }
        finally { System.Console.SetOut(console); }
    }

    [Fact]
    public void Email_FileIsSentThroughSmtpAndThePanelCloses()
    {
        CanvasTypeEmail email = null;
        TMP_InputField address = null;
        Button send = null;
        GameObject content = null;
        // The "N" format gives 32 hex digits with no hyphens, so each run writes a fresh temp
        // file.
        var attachment = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "montage-email-" + System.Guid.NewGuid().ToString("N") + ".pdf");
        System.IO.File.WriteAllText(attachment, "%PDF-1.4 test");
        // The local SMTP sink records every message it receives.
        using (var smtp = new Server.SmtpSink())
        {
            TestScene.Load(() => { });
            TestScene.SetSetting("Smtp.Host", "127.0.0.1");
            TestScene.SetSetting("Smtp.Port", smtp.Port.ToString());
            // Security "None" makes the client send in plain text to the sink.
            TestScene.SetSetting("Smtp.Security", "None");
            TestScene.Reload(() =>
            {
                var go = new GameObject("GameManager");
                go.SetActive(false);
                var manager = go.AddComponent<GameManager>();
                TestScene.Set(manager, "appSettingsLoader", go.AddComponent<AppSettingsLoader>());
                TestScene.Set(manager, "loadingIndicator", new GameObject("LoadingIndicator"));
                go.SetActive(true);
                // The Montage object supplies the ObjInteraction component that the email panel
                // disables while it is open.
                new GameObject("Montage", typeof(MontageController), typeof(ObjInteraction));
                var canvas = TestScene.Canvas();
                var panel = TestScene.UI("CanvasTypeEmail", canvas, 0, 0, 600, 300, typeof(CanvasGroup));
                email = panel.AddComponent<CanvasTypeEmail>();
                content = TestScene.UI("Content", panel.transform, 0, 0, 600, 300);
                TestScene.Set(email, "uISettings", new RentaRa.Scriptables.UISettings());
                TestScene.Set(email, "canvasGroup", panel.GetComponent<CanvasGroup>());
                TestScene.Set(email, "contentHolder", content.transform);
                TestScene.Set(email, "closeButton", NewButton("Close", content.transform, 250, 120));
                address = TestScene.UI("Address", content.transform, 0, 50, 400, 40, typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
                TestScene.Set(email, "inputField", address);
                TestScene.Set(email, "errorText", NewText("Error", content.transform, 0));
                send = NewButton("Send", content.transform, 0, -100);
                TestScene.Set(email, "sendButton", send);
            });

            // The panel is opened directly with the attachment path, not through a menu click.
            email.ShowEmailInput(attachment);
            EngineHost.RunFrames(30);
            // Scene interaction is disabled while the email panel is open.
            Assert.False(Zalnorel.Global.PC.objObjInteraction.enabled);
            address.TypeText("client@example.com");
            TestScene.Click(send.gameObject);

            // The panel's content is hidden only after sending, and interaction is turned back on
            // with it.
            Assert.True(RunPaced(() => !content.activeSelf));
            Assert.True(Zalnorel.Global.PC.objObjInteraction.enabled);
            // Exactly one message must reach the sink.
            var mail = Assert.Single(smtp.Messages);
            Assert.Equal("noreply@config.example", mail.From);
            Assert.Equal(new[] { "client@example.com" }, mail.To);
            // The attachment is identified by its file name in the raw message data.
            Assert.Contains("filename=" + System.IO.Path.GetFileName(attachment), mail.Data);
        }
        // The temp file is deleted after the sink is disposed.
        System.IO.File.Delete(attachment);
    }
}
