/*
 * End-to-end tests that drive the application's UI components through a hosted engine. Each test
 * builds a scene in code with TestScene.Load or Reload and wires the components' private inspector
 * fields by name, through TestScene.Set or Fill. It then acts as a user, with clicks, typed text,
 * slider values, keys, mouse drags and counted frames from EngineHost, and checks texts,
 * PlayerPrefs, files on disk and scene state. The builders create objects inactive, set their
 * fields and only then activate them, so each component's Awake sees a complete setup. Scenes that
 * the application loads by itself are registered with EngineHost.RegisterScene before the action
 * that loads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RentaRa.Managers;
using RentaRa.Scriptables;
using RentaRa.UI.Activation;
using UnityEngine.Localization.Settings;
using RentaRa.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test method builds its own scene. The instance fields serve only the company panel test.
/// The static helpers build scenes, modals and files that several tests reuse, and the internal
/// ones are open to the rest of the test assembly.
/// </summary>
public class AppShellTests
{
    /// <summary>
    /// Assigned by BuildCompanyPanel on each run, so after a Reload they point at the rebuilt
    /// panel's objects rather than those of the first build.
    /// </summary>
    CompanyInfoInputs company;
    TMP_InputField clientName, city;
    TMP_Text intro;

    /// <summary>
    /// Builds the company panel the way its component expects to find it: six TMP_InputFields whose
    /// object names equal the private field names they fill, plus the PDF intro text.
    /// transform.Find reuses those names at the end, so a renamed field has to change in both
    /// places.
    /// </summary>
    void BuildCompanyPanel()
    {
        var canvas = TestScene.Canvas();
        var panel = TestScene.UI("CompanyInfo", canvas, components: typeof(CompanyInfoInputs));
        company = panel.GetComponent<CompanyInfoInputs>();
        foreach (var field in new[] { "clientNameIF", "streetNumberIF", "postalCodeIF", "streetNameIF", "regionIF", "cityIF" })
        {
            var input = TestScene.UI(field, panel.transform, components: typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            TestScene.Set(company, field, input);
        }
        // The intro is a TextMeshProUGUI fetched as TMP_Text, the type the panel's field holds.
        intro = TestScene.UI("IntroPdf", panel.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        TestScene.Set(company, "introPdfText", intro);
        clientName = panel.transform.Find("clientNameIF").GetComponent<TMP_InputField>();
        city = panel.transform.Find("cityIF").GetComponent<TMP_InputField>();
    }

    /// <summary>
    /// Typed values must be stored, mirrored into the intro and restored by a newly built panel.
    /// </summary>
    [Fact]
    public void CompanyInfo_EditedFieldsAreKeptAndShownInThePdfIntro()
    {
        TestScene.Load(BuildCompanyPanel);

        // Each string ends with a newline, which the input field's TypeText turns into
        // DeactivateInputField and so into onEndEdit. Without it the text would change but the
        // edit would never end.
        clientName.TypeText("Piscines Azur\n");
        city.TypeText("Nice\n");

        // No explicit save is called, so the value must already be stored under this key by the
        // time the edit ends.
        Assert.Equal("Piscines Azur", PlayerPrefs.GetString("SaveCompanyKeySaveID2clientNameIF"));
        // Only the client name and the city were typed, so the other parts of the intro stay empty
        // around their separators.
        Assert.Equal("<b>Piscines Azur</b>\n, \n Nice\n", intro.text);

        // The panel is rebuilt from scratch, so the asserts below pass only if the new panel
        // restores what the first one stored.
        TestScene.Reload(BuildCompanyPanel);
        Assert.Equal("Piscines Azur", clientName.text);
        Assert.Equal("<b>Piscines Azur</b>\n, \n Nice\n", intro.text);
    }

    [Fact]
    public void YesNoModal_YesRunsItsActionAndClosesTheModal()
    {
        // Declared outside the builder lambda so the test body can use the objects that Load
        // creates.
        YesNoModal modal = null;
        Button yes = null;
        TestScene.Load(() =>
        {
            var canvas = TestScene.Canvas();
            var go = TestScene.UI("YesNoModal", canvas, width: 600, height: 400, components: typeof(CanvasGroup));
            // Deactivated before YesNoModal is added. Unity defers Awake on an inactive object, so
            // the modal does not wake until its fields below are set and it is activated.
            go.SetActive(false);
            modal = go.AddComponent<YesNoModal>();
            var content = TestScene.UI("Content", go.transform, width: 500, height: 300);
            TestScene.Set(modal, "uISettings", new UISettings());
            TestScene.Set(modal, "canvasGroup", go.GetComponent<CanvasGroup>());
            TestScene.Set(modal, "contentHolder", content.transform);
            // With positions and sizes given as x, y, width, height, the close button is at
            // (200,120) and 40 by 40, and yes and no are at (-100,-120) and (100,-120), 120 by 40
            // each. None overlap, so a click reaches only the button aimed at.
            TestScene.Set(modal, "closeButton", TestScene.UI("Close", content.transform, 200, 120, 40, 40, typeof(Image), typeof(Button)).GetComponent<Button>());
            TestScene.Set(modal, "headerText", TestScene.UI("Header", content.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
            var info = TestScene.UI("Info", content.transform, 0, 0, 400, 200, typeof(TextMeshProUGUI));
            TestScene.Set(modal, "infoText", info.GetComponent<TMP_Text>());
            TestScene.Set(modal, "textRect", info.transform);
            TestScene.Set(modal, "scrollLayoutElement", content.AddComponent<LayoutElement>());
            yes = TestScene.UI("Yes", content.transform, -100, -120, 120, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
            TestScene.Set(modal, "yesButton", yes);
            TestScene.Set(modal, "noButton", TestScene.UI("No", content.transform, 100, -120, 120, 40, typeof(Image), typeof(Button)).GetComponent<Button>());
        });
        bool yesDone = false, noDone = false;

        // Each action only sets its own flag, so the asserts can tell which one ran. The thirty
        // frames let the modal finish opening before alpha is read.
        modal.ShowYesNoModal("Quit", "Leave the montage?", () => yesDone = true, () => noDone = true);
        EngineHost.RunFrames(30);
        Assert.True(modal.IsOpened);
        Assert.Equal(1f, modal.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(216f, modal.transform.Find("Content").GetComponent<LayoutElement>().minHeight);

        // ClickAndRun's default thirty frames give the modal time to close before IsOpened is
        // read.
        ClickAndRun(yes.gameObject);

        Assert.True(yesDone);
        Assert.False(noDone);
        Assert.False(modal.IsOpened);
    }
    /// <summary>
    /// The GameManager is added to an inactive object so that its objLibManager field, an
    /// ObjLibManager on the same object, is in place before either component's Awake runs on
    /// activation.
    /// </summary>
    static GameManager BuildGameManager()
    {
        var go = new GameObject("GameManager");
        go.SetActive(false);
        var manager = go.AddComponent<GameManager>();
        TestScene.Set(manager, "objLibManager", go.AddComponent<ObjLibManager>());
        go.SetActive(true);
        return manager;
    }

    /// <summary>
    /// Makes a 200 by 40 toggle at height y under parent and stores it in the panel's field of the
    /// same name. That name is also the object's name.
    /// </summary>
    static Toggle LanguageToggle(object panel, string field, Transform parent, float y)
    {
        var toggle = TestScene.UI(field, parent, 0, y, 200, 40, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
        TestScene.Set(panel, field, toggle);
        return toggle;
    }

    /// <summary>
    /// Picking French and continuing must switch the locale, both stored language keys, localized
    /// texts and the library's category names.
    /// </summary>
    [Fact]
    public void ChooseLanguage_FrenchToggleSwitchesLocaleTextsAndLibraryNames()
    {
        ChooseLanguagePanel panel = null;
        Toggle french = null;
        Button next = null;
        TestScene.Load(() =>
        {
            var manager = BuildGameManager();
            var library = new OSLib(1, "1", "3.0.5", "Lib", "");
            var pools = new OSLibCategory(1, null, true, 1, "");
            // The category has an English and a French name. Which one libRootItems[0].Name shows
            // is how the test sees the library follow the language.
            pools.AddText("en", "Pools", true);
            pools.AddText("fr", "Piscines");
            library.AddCategory(pools);
            manager.ObjLibManager.SetLibraries(new List<OSLib> { library });
            var canvas = TestScene.Canvas();
            // The toggles are stacked 50 apart from y 200 down to 0 and are 40 high, leaving
            // 10-unit gaps. The continue button at -200 sits well below them.
            var go = TestScene.UI("ChooseLanguagePanel", canvas, 0, 0, 800, 600, typeof(CanvasGroup));
            panel = go.AddComponent<ChooseLanguagePanel>();
            TestScene.Set(panel, "canvasGroup", go.GetComponent<CanvasGroup>());
            LanguageToggle(panel, "englishToggle", go.transform, 200);
            french = LanguageToggle(panel, "frenchToggle", go.transform, 150);
            LanguageToggle(panel, "germanToggle", go.transform, 100);
            LanguageToggle(panel, "italianToggle", go.transform, 50);
            LanguageToggle(panel, "spanishToggle", go.transform, 0);
            next = TestScene.UI("Continue", go.transform, 0, -200, 200, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
            TestScene.Set(panel, "continueButton", next);
        });
        bool continued = false;
        // Subscribed before any click so the continue event cannot be missed.
        panel.OnContinuePressed += () => continued = true;
        // Before the switch, the root item shows the English name.
        Assert.Equal("Pools", GameManager.Instance.ObjLibManager.libRootItems[0].Name);

        // The toggle click only picks French. The locale, the two PlayerPrefs keys, a localized
        // text and the library name are all checked after the continue click.
        TestScene.Click(french.gameObject);
        ClickAndRun(next.gameObject);

        Assert.Equal("fr", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("fr", PlayerPrefs.GetString("language"));
        Assert.Equal("fr", PlayerPrefs.GetString("languageSaveId"));
        Assert.Equal("Hauteur", TextManager.GetText("GUIMenuRight.Height"));
        Assert.Equal("Piscines", GameManager.Instance.ObjLibManager.libRootItems[0].Name);
        Assert.True(continued);
        // Continuing also deactivates the panel.
        Assert.False(panel.gameObject.activeSelf);
    }
    /// <summary>
    /// Builds the three-button confirm modal, inactive and with an Animator. Header and info texts
    /// sit above the buttons first, second and third, which fill the fields firstButton,
    /// secondButton and thirdButton and their ButtonText fields. x starts at -150 and grows by 150,
    /// so the 120-wide buttons sit at -150, 0 and 150 with 30-unit gaps. Each button has a child
    /// named Text, which the tests reach by the path name/Text.
    /// </summary>
    internal static ConfirmCancelModal BuildConfirmCancelModal(Transform canvas)
    {
        var go = TestScene.UI("ConfirmCancelModal", canvas, 0, 0, 600, 400, typeof(Animator));
        go.SetActive(false);
        var modal = go.AddComponent<ConfirmCancelModal>();
        TestScene.Set(modal, "animator", go.GetComponent<Animator>());
        TestScene.Set(modal, "headerText", TestScene.UI("Header", go.transform, 0, 150, 400, 40, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        TestScene.Set(modal, "infoText", TestScene.UI("Info", go.transform, 0, 50, 400, 100, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        int x = -150;
        foreach (var name in new[] { "first", "second", "third" })
        {
            var button = TestScene.UI(name, go.transform, x, -150, 120, 40, typeof(Image), typeof(Button));
            TestScene.Set(modal, name + "Button", button.GetComponent<Button>());
            TestScene.Set(modal, name + "ButtonText", TestScene.UI("Text", button.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
            x += 150;
        }
        return modal;
    }

    /// <summary>
    /// The yes/no/cancel request must be shown in the three-button confirm modal with French
    /// labels, and its third button must run the cancel action.
    /// </summary>
    [Fact]
    public void ModalsManager_YesNoCancelGoesToTheConfirmModalInTheUsersLanguage()
    {
        ConfirmCancelModal modal = null;
        TestScene.Load(() =>
        {
            // Written inside the builder before the GameManager exists, so the stored language is
            // already present when the managers start. The button texts asserted below are the
            // French ones.
            PlayerPrefs.SetString("languageSaveId", "fr");
            BuildGameManager();
            var canvas = TestScene.Canvas();
            var manager = new GameObject("ModalsManager").AddComponent<ModalsManager>();
            modal = BuildConfirmCancelModal(canvas);
            TestScene.Set(manager, "confirmCancelModal", modal);
        });
        string chosen = null;

        // Each of the three actions writes a different word, so the value found in chosen names
        // the button that ran.
        ModalsManager.Instance.ShowYesNoCancelModal("Quitter", "Enregistrer le projet ?", () => chosen = "yes", () => chosen = "no", () => chosen = "cancel");
        EngineHost.RunFrames(2);
        Assert.True(modal.gameObject.activeSelf);
        var texts = new[] { "first", "second", "third" };
        // The first, second and third buttons carry the texts for yes, no and cancel, in that
        // order.
        Assert.Equal(new[] { "Oui", "Non", "Annuler" }, System.Array.ConvertAll(texts, n => modal.transform.Find(n + "/Text").GetComponent<TMP_Text>().text));
        Assert.Equal("Enregistrer le projet ?", modal.transform.Find("Info").GetComponent<TMP_Text>().text);

        // The third button is cancel; two frames are enough for the modal to be inactive
        // afterwards.
        ClickAndRun(modal.transform.Find("third").gameObject, 2);

        Assert.Equal("cancel", chosen);
        Assert.False(modal.gameObject.activeSelf);
    }
    /// <summary>
    /// The confirm action opens the same modal again from inside its own click. The modal must end
    /// up open with the second message instead of being closed by the click that ran the action.
    /// </summary>
    [Fact]
    public void ConfirmModal_ShownAgainByItsOwnButton_StaysOpen()
    {
        ConfirmCancelModal modal = null;
        TestScene.Load(() =>
        {
            BuildGameManager();
            var manager = new GameObject("ModalsManager").AddComponent<ModalsManager>();
            modal = BuildConfirmCancelModal(TestScene.Canvas());
            TestScene.Set(manager, "confirmCancelModal", modal);
        });
        ModalsManager.Instance.ShowConfirmCancelModal("Export", "Exporter ?", () => ModalsManager.Instance.ShowConfirmCancelModal("Export", "Remplacer ?", null));
        EngineHost.RunFrames(2);

        ClickAndRun(modal.transform.Find("first").gameObject);

        Assert.True(modal.gameObject.activeSelf);
        Assert.Equal("Remplacer ?", modal.transform.Find("Info").GetComponent<TMP_Text>().text);
    }
    /// <summary>A click on the UI object, then the frames its animation takes.</summary>
    static void ClickAndRun(GameObject target, int frames = 30)
    {
        // The frames after the click let whatever the click started over time, such as a closing
        // animation, reach its end before the caller asserts.
        TestScene.Click(target);
        EngineHost.RunFrames(frames);
    }

    /// <summary>
    /// Next free slot of Cell's grid, shared by every Cell call. BuildSettingsScene,
    /// BuildExplorerScene, BuildMainMenuScene and BuildGameManagerWithTutorial reset it to 0, so
    /// each of those scenes lays out its controls from the first slot. Other builders continue from
    /// wherever the counter stands.
    /// </summary>
    internal static int cell;

    // A UI object in its own place of a grid over the screen, so that clicks reach it alone.
    static GameObject Cell(string name, Transform parent, params Type[] components)
    {
        // Slot n of a 14-column, 120-slot grid: x = -880 + (n % 14) * 125 and y = 480 - (n / 14) *
        // 55, each cell 100 by 40, which leaves 25 units between columns and 15 between rows. Slot
        // 0 is at (-880, 480), slot 13 at (745, 480), slot 14 at (-880, 425) and slot 119 at (-5,
        // 40). After slot 119 the count wraps to 0 and cells start to share places.
        int n = cell++ % 120;
        return TestScene.UI(name, parent, -880 + n % 14 * 125, 480 - n / 14 * 55, 100, 40, components);
    }

    // Creates the inspector objects a settings component refers to, as the prefab holds them.
    internal static T Fill<T>(T target) where T : Component
    {
        // Walks the class chain from the component's own type up to, but not including,
        // MonoBehaviour, taking each level's declared fields so that private fields of base
        // classes are reached too. T must therefore derive from MonoBehaviour.
        for (var type = target.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                // A field that already holds a value is kept. A Unity object that tests false,
                // such as a destroyed one, counts as empty and is replaced.
                if (f.GetValue(target) != null && !(f.GetValue(target) is UnityEngine.Object o && !o)) continue;
                // parent is the component's own transform. New cells go under it, a field named
                // rectTransform receives it, and an AspectRatioFitter is added to its object,
                // which is the component's own.
                var parent = target.transform;
                object value = null;
                // Each field type in this chain gets a new object; fields of other types stay
                // empty. Cells are named after their field, which is how tests reach them by path,
                // such as display/applyButton. applyButtonCanvasGroup goes on the object of the
                // applyButton field declared on the same class, so that field must already hold a
                // Button when this one is reached. Other CanvasGroup fields share the group on the
                // component's object. Sliders sit 100 by 20 at the centre, off the grid.
                // SliderButton and ExplorerSaveItem are filled recursively.
                if (f.FieldType == typeof(UISettings)) value = new UISettings();
                else if (f.FieldType == typeof(SettingsData)) value = new SettingsData { ResolutionData = { new Vector2Int(1280, 720), new Vector2Int(1920, 1080) } };
                else if (f.FieldType == typeof(RectTransform) || f.FieldType == typeof(Transform)) value = f.Name == "rectTransform" ? parent : Cell(f.Name, parent).transform;
                else if (f.FieldType == typeof(CanvasGroup))
                    value = f.Name == "applyButtonCanvasGroup" ? ((Button)type.GetField("applyButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target)).gameObject.AddComponent<CanvasGroup>()
                        : target.GetComponent<CanvasGroup>() ?? target.gameObject.AddComponent<CanvasGroup>();
                else if (f.FieldType == typeof(Button)) value = Cell(f.Name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
                else if (f.FieldType == typeof(Toggle)) value = Cell(f.Name, parent, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
                else if (f.FieldType == typeof(TMP_Text)) value = Cell(f.Name, parent, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
                else if (f.FieldType == typeof(GameObject)) value = Cell(f.Name, parent);
                else if (f.FieldType == typeof(Slider)) value = TestScene.UI(f.Name, parent, 0, 0, 100, 20, typeof(Slider)).GetComponent<Slider>();
                else if (f.FieldType == typeof(MultiValueSelection))
                {
                    // A MultiValueSelection gets Left and Right buttons 40 units either side of
                    // its centre and a Value text between them. The settings tests click these
                    // through Arrow and read the Value text.
                    var go = Cell(f.Name, parent, typeof(MultiValueSelection));
                    var selection = go.GetComponent<MultiValueSelection>();
                    TestScene.Set(selection, "leftButton", TestScene.UI("Left", go.transform, -40, 0, 20, 20, typeof(Image), typeof(Button)).GetComponent<Button>());
                    TestScene.Set(selection, "rightButton", TestScene.UI("Right", go.transform, 40, 0, 20, 20, typeof(Image), typeof(Button)).GetComponent<Button>());
                    TestScene.Set(selection, "valueText", TestScene.UI("Value", go.transform, 0, 0, 50, 20, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
                    value = selection;
                }
                else if (f.FieldType == typeof(SliderButton)) value = Fill(Cell(f.Name, parent, typeof(SliderButton)).GetComponent<SliderButton>());
                else if (f.FieldType == typeof(TMP_InputField)) value = Cell(f.Name, parent, typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
                else if (f.FieldType == typeof(InputField)) value = Cell(f.Name, parent, typeof(Image), typeof(InputField)).GetComponent<InputField>();
                else if (f.FieldType == typeof(RawImage) || f.FieldType == typeof(Image) || f.FieldType == typeof(LayoutElement)) value = Cell(f.Name, parent, f.FieldType).GetComponent(f.FieldType);
                else if (f.FieldType == typeof(Animator)) value = target.gameObject.AddComponent<Animator>();
                else if (f.FieldType == typeof(AspectRatioFitter)) value = parent.gameObject.AddComponent<AspectRatioFitter>();
                else if (f.FieldType == typeof(ExplorerSaveItem)) value = Fill(Cell(f.Name, parent, typeof(ExplorerSaveItem)).GetComponent<ExplorerSaveItem>());
                // Only a value created above is written, so a field of an unlisted type stays as
                // it was.
                if (value != null) f.SetValue(target, value);
            }
        return target;
    }

    /// <summary>
    /// Builds the settings modal inactive, with one content object per tab named after the tab.
    /// Each content is filled and stored in the modal's field of the tab's name plus Content.
    /// </summary>
    static void BuildSettingsScene()
    {
        cell = 0;
        BuildGameManager();
        var canvas = TestScene.Canvas();
        var manager = new GameObject("ModalsManager").AddComponent<ModalsManager>();
        // 1900 by 1060, the size each tab content also gets, so the tabs fill the modal.
        var go = TestScene.UI("SettingsModal", canvas, 0, 0, 1900, 1060);
        go.SetActive(false);
        var modal = go.AddComponent<SettingsModal>();
        foreach (var (tab, type) in new[] { ("display", typeof(DisplaySettingsContent)), ("graphics", typeof(GraphicsSettingsContent)),
            ("language", typeof(LanguageSettingsContent)), ("audio", typeof(AudioSettingsContent)), ("general", typeof(GeneralSettingsContent)) })
            TestScene.Set(modal, tab + "Content", Fill((Component)TestScene.UI(tab, go.transform, 0, 0, 1900, 1060).AddComponent(type)));
        // Filled after the tabs, so Fill skips the tab content fields already set and only
        // supplies the rest, such as the generalToggle the tests click.
        Fill(modal);
        TestScene.Set(manager, "settingsModal", modal);
    }

    /// <summary>
    /// Path from the settings modal: the tab object, the selection Fill made under it, then that
    /// selection's Left or Right button.
    /// </summary>
    static Button Arrow(string tab, string selection, string side) =>
        ModalsManager.Instance.SettingsModal.transform.Find(tab + "/" + selection + "/" + side).GetComponent<Button>();

    /// <summary>
    /// The display and autosave choices are changed through the UI. The GameManager is then
    /// destroyed and the scene rebuilt to act as a new start, and both choices must come back from
    /// what was stored.
    /// </summary>
    [Fact]
    public void Settings_ChosenDisplayAndAutosaveAreStoredAndAppliedAtTheNextStart()
    {
        TestScene.Load(BuildSettingsScene);
        // Applied once before any change, which gives the starting mode that the later asserts
        // differ from.
        ModalsManager.Instance.SettingsModal.ApplySettings();
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);

        ModalsManager.Instance.ShowModalType(ModalType.SettingsModal);
        EngineHost.RunFrames(30);
        // One step left on the screen mode selection, then apply. Afterwards the general tab is
        // opened and the autosave interval is moved one step right, to the 10 minutes asserted
        // below.
        TestScene.Click(Arrow("display", "screenModeSelection", "Left").gameObject);
        TestScene.Click(ModalsManager.Instance.SettingsModal.transform.Find("display/applyButton").gameObject);
        TestScene.Click(ModalsManager.Instance.SettingsModal.transform.Find("generalToggle").gameObject);
        TestScene.Click(Arrow("general", "autoSaveIntervalSelection", "Right").gameObject);

        Assert.Equal(FullScreenMode.MaximizedWindow, Screen.fullScreenMode);
        Assert.Equal("10 mn", ModalsManager.Instance.SettingsModal.transform.Find("general/autoSaveIntervalSelection/Value").GetComponent<TMP_Text>().text);
        Assert.Equal(10f, GameManager.Instance.minutesToCallAutoSave);

        // next start of the application
        UnityEngine.Object.DestroyImmediate(GameManager.Instance.gameObject);
        // Set to a mode other than the stored one, so the assert after the rebuild can pass only
        // if ApplySettings applies the stored MaximizedWindow again.
        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        TestScene.Reload(BuildSettingsScene);
        ModalsManager.Instance.SettingsModal.ApplySettings();

        Assert.Equal(FullScreenMode.MaximizedWindow, Screen.fullScreenMode);
        Assert.Equal(10f, GameManager.Instance.minutesToCallAutoSave);
    }

    /// <summary>
    /// On a first start, the autosave interval that is applied and the one the general tab shows
    /// must agree: both are 5 minutes.
    /// </summary>
    [Fact]
    public void Settings_FirstStartAppliesTheAutosaveTheGeneralTabShows()
    {
        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;  // the player's own at its first start (the engine keeps it between tests)
        TestScene.Load(BuildSettingsScene);
        ModalsManager.Instance.SettingsModal.ApplySettings();
        Assert.Equal(5f, GameManager.Instance.minutesToCallAutoSave);

        ModalsManager.Instance.ShowModalType(ModalType.SettingsModal);
        EngineHost.RunFrames(30);
        TestScene.Click(ModalsManager.Instance.SettingsModal.transform.Find("generalToggle").gameObject);
        Assert.Equal("5 mn", ModalsManager.Instance.SettingsModal.transform.Find("general/autoSaveIntervalSelection/Value").GetComponent<TMP_Text>().text);
    }
    /// <summary>
    /// Writes a save file the explorer can list: a version string, an empty string, then the
    /// context data with a 320 by 180 thumbnail and the project name. Afterwards it sets the file's
    /// write time, which the explorer test expects the row order and date text to follow.
    /// </summary>
    static void WriteCub(string name, DateTime lastWrite)
    {
        // the save folder the application names (fixed at its first use, as persistentDataPath is in a player)
        Directory.CreateDirectory(RentaRa.StaticStrings.saveFolderPath);
        var path = RentaRa.StaticStrings.saveFolderPath + name + ".cub";
        var thumbnail = new Texture2D(320, 180);
        // BinaryWriter.Write(string) puts a length prefix before the characters, so a reader must
        // take the fields in this same order.
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write("2.9.5");
            writer.Write("");
            new ContextDataModel { m_thumbnail = thumbnail, m_project = name }.SaveContextDataModel(writer);
        }
        File.SetLastWriteTime(path, lastWrite);
    }

    /// <summary>
    /// Explorer scene: a GameManager, the ModalsManager with the confirm modal the delete goes
    /// through, and the explorer window.
    /// </summary>
    static void BuildExplorerScene()
    {
        cell = 0;
        BuildGameManager();
        var canvas = TestScene.Canvas();
        var manager = new GameObject("ModalsManager").AddComponent<ModalsManager>();
        TestScene.Set(manager, "confirmCancelModal", BuildConfirmCancelModal(canvas));
        AddExplorerWindow(manager, canvas);
    }

    /// <summary>The modals' explorer window (its save item prefab and rows).</summary>
    internal static void AddExplorerWindow(ModalsManager manager, Transform canvas)
    {
        // The row template is created under an inactive Prefabs object, so the template itself
        // never becomes active in the scene.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var row = Fill(TestScene.UI("ExplorerSaveItem", prefabs.transform, 0, 0, 600, 100, typeof(ExplorerSaveItem)).GetComponent<ExplorerSaveItem>());
        var go = TestScene.UI("ExplorerWindow", canvas, 0, 0, 1900, 1060);
        go.SetActive(false);
        var window = go.AddComponent<ExplorerWindow>();
        // Rows, 200 units below the centre, is the spawn parent the explorer test reads its
        // children from. Fill then gives the window the named controls the tests find, such as
        // saveButton, saveHeaderText and inputBorderObject.
        TestScene.Set(window, "explorerSaveItemPrefab", row);
        TestScene.Set(window, "explorerSpawnParent", TestScene.UI("Rows", go.transform, 0, -200, 600, 100).transform);
        Fill(window);
        TestScene.Set(manager, "explorerModal", window);
    }

    /// <summary>
    /// The two saves are written between an empty Load and the Reload that builds the explorer, so
    /// they already exist when the explorer scene starts. Terrace has the later write time and is
    /// expected in the first row. Deleting Garden goes through the confirm modal.
    /// </summary>
    [Fact]
    public void Explorer_ListsSavedProjectsNewestFirstAndDeletesAfterConfirm()
    {
        TestScene.Load(() => { });
        WriteCub("Garden", new DateTime(2026, 5, 1, 10, 30, 0));
        WriteCub("Terrace", new DateTime(2026, 6, 2, 18, 5, 0));
        TestScene.Reload(BuildExplorerScene);

        ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Load);
        var rows = ModalsManager.Instance.ExplorerWindow.transform.Find("Rows");
        // Rows are filled over several frames, so the test waits up to 300 frames for two rows
        // with non-empty names, then runs 30 more.
        EngineHost.RunUntil(() => rows.childCount == 2 && rows.GetChild(0).Find("nameText").GetComponent<TMP_Text>().text != ""
            && rows.GetChild(1).Find("nameText").GetComponent<TMP_Text>().text != "", 300);
        EngineHost.RunFrames(30);

        Assert.Equal("Terrace", rows.GetChild(0).Find("nameText").GetComponent<TMP_Text>().text);
        Assert.Equal("Garden", rows.GetChild(1).Find("nameText").GetComponent<TMP_Text>().text);
        // The date text is the file's last write time as day-month-year, a line break, then hours
        // and minutes.
        Assert.Equal("01-05-2026\n10:30", rows.GetChild(1).Find("dateText").GetComponent<TMP_Text>().text);
        // The 320-pixel width shows that the thumbnail written by WriteCub came back from the
        // file.
        Assert.Equal(320, rows.GetChild(1).Find("iconImage").GetComponent<RawImage>().texture.width);

        TestScene.Click(rows.GetChild(1).Find("deleteButton").gameObject);
        // Found by type, since this scene holds a single confirm modal.
        var confirm = UnityEngine.Object.FindObjectOfType<ConfirmCancelModal>();
        Assert.Contains("'Garden'", confirm.transform.Find("Info").GetComponent<TMP_Text>().text);
        // The first button confirms. Afterwards the Garden file is gone, Terrace stays and one row
        // is left.
        ClickAndRun(confirm.transform.Find("first").gameObject, 2);

        Assert.False(File.Exists(RentaRa.StaticStrings.saveFolderPath + "Garden.cub"));
        Assert.True(File.Exists(RentaRa.StaticStrings.saveFolderPath + "Terrace.cub"));
        Assert.Equal(1, rows.childCount);
        File.Delete(RentaRa.StaticStrings.saveFolderPath + "Terrace.cub"); // the save folder is shared with other tests
    }
    /// <summary>
    /// UserInfo and LogoInfo are built by Fill, next to a TMP mirror of the address and a legacy
    /// Text mirror of the logo caption. The mirrors are checked after typing, then again after a
    /// Save, Clear and Load round trip of both components.
    /// </summary>
    [Fact]
    public void ClientAndLogoInfo_AreMirroredAndComeBackFromTheDpData()
    {
        UserInfo user = null;
        LogoInfo logo = null;
        Text logoCaption = null;
        TMP_Text address = null;
        TestScene.Load(() =>
        {
            var canvas = TestScene.Canvas();
            // cell is not reset here, so these cells continue from wherever the previous builder
            // left the counter.
            user = Fill(TestScene.UI("UserInfo", canvas, 0, 0, 1900, 1060, typeof(UserInfo)).GetComponent<UserInfo>());
            logo = Fill(TestScene.UI("LogoInfo", canvas, 0, 0, 1900, 1060, typeof(LogoInfo)).GetComponent<LogoInfo>());
            address = Cell("AddressMirror", canvas, typeof(TextMeshProUGUI), typeof(SetUserInfoText)).GetComponent<TMP_Text>();
            logoCaption = Cell("LogoCaption", canvas, typeof(Text), typeof(SetLogoInfoText)).GetComponent<Text>();
        });
        // Looks an input field up by the name Fill gave it, which is the name of the UserInfo
        // field it fills.
        TMP_InputField Field(string name) => user.transform.Find(name).GetComponent<TMP_InputField>();

        // Each value ends with a newline so each edit ends, as in the company panel test.
        Field("clientNameIF").TypeText("Martin\n");
        Field("houseNumberIF").TypeText("12\n");
        Field("streetNameIF").TypeText("rue des Pins\n");
        Field("postalCodeIF").TypeText("06000\n");
        Field("cityNameIF").TypeText("Nice\n");
        // The logo field is a legacy InputField, typed into the same way through TypeText.
        logo.transform.Find("logoIF").GetComponent<InputField>().TypeText("Piscines Azur\n");

        Assert.Equal("//\n\nMartin\n12 rue des Pins\n06000 Nice", address.text);
        Assert.Equal("Piscines Azur", logoCaption.text);

        // After Save, Clear empties the fields and the logo caption (asserted), so the values
        // after Load can only come from what Save kept.
        user.Save();
        logo.Save();
        user.Clear();
        logo.Clear();
        Assert.Equal("", Field("clientNameIF").text);
        Assert.Equal("", logoCaption.text);
        user.Load();
        logo.Load();

        Assert.Equal("Martin", Field("clientNameIF").text);
        // After Load the intro has its own layout: the name in bold, then number, comma and
        // street, then postal code and city.
        Assert.Equal("<b>Martin</b>\n12, rue des Pins\n06000 Nice", user.transform.Find("introPdfText").GetComponent<TMP_Text>().text);
        Assert.Equal("Piscines Azur", logoCaption.text);
    }
    [Fact]
    public void Explorer_SaveWithoutANameAsksForOne()
    {
        TestScene.Load(BuildExplorerScene);

        ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Save);
        EngineHost.RunFrames(30);
        var window = ModalsManager.Instance.ExplorerWindow.transform;
        Assert.False(window.Find("inputBorderObject").gameObject.activeSelf);
        TestScene.Click(window.Find("saveButton").gameObject);

        Assert.Equal("Please enter a file name.", window.Find("saveHeaderText").GetComponent<TMP_Text>().text);
        Assert.True(window.Find("inputBorderObject").gameObject.activeSelf);
        Assert.True(ModalsManager.Instance.ExplorerWindow.IsOpened);
    }
    [Fact]
    public void Explorer_OpenedAgainWhileClosing_StaysOpen()
    {
        TestScene.Load(BuildExplorerScene);
        ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Save);
        EngineHost.RunFrames(30);

        TestScene.Click(ModalsManager.Instance.ExplorerWindow.GetCloseButton().gameObject);
        EngineHost.RunFrames(2);
        ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Save);
        EngineHost.RunFrames(60);

        Assert.True(ModalsManager.Instance.ExplorerWindow.IsOpened);
        Assert.Equal(1f, ModalsManager.Instance.ExplorerWindow.GetComponent<CanvasGroup>().alpha);
    }
    /// <summary>
    /// The camera capture opens a new montage from the shot photo and starts it in scale editing.
    /// </summary>
    [Fact]
    public void CameraCapture_PhotoIsSavedAndOpensANewMontageInScaleEditing()
    {
        // a tablet: camera and gyroscope
        Environment.SetEnvironmentVariable("UNITY_SUPPORTS_GYROSCOPE", "1");
        // The finally clears the variable even when an assert fails. Environment variables are
        // shared by the whole process, and later tests must not see it.
        try { CameraCaptureOnATablet(); } finally { Environment.SetEnvironmentVariable("UNITY_SUPPORTS_GYROSCOPE", null); }
    }

    /// <summary>
    /// Builds the start screen with a GameManager that has a gyro attitude provider, a
    /// StartMontageManager and the camera capture canvas. It then shoots a photo and checks the
    /// saved file, the montage background, the right menu's action and the gyroscope.
    /// </summary>
    void CameraCaptureOnATablet()
    {
        CanvasCameraCapture capture = null;
        Button shoot = null;
        TestScene.Load(() =>
        {
            var gm = MontageTests.BuildGameManager();
            TestScene.Set(gm, "gyroAttitudeProvider", gm.gameObject.AddComponent<GyroAttitudeProvider>());
            new GameObject("StartMontage").AddComponent<StartMontageManager>();
            var canvas = TestScene.Canvas();
            var go = TestScene.UI("CanvasCameraCapture", canvas, 0, 0, 1920, 1080);
            // Kept inactive until StartCamera, which the first asserts show activates it and
            // disables the StartMontageManager.
            go.SetActive(false);
            capture = go.AddComponent<CanvasCameraCapture>();
            TestScene.Set(capture, "rawImage", TestScene.UI("Preview", go.transform, 0, 0, 1920, 1080, typeof(RawImage)).GetComponent<RawImage>());
            TestScene.Set(capture, "canvas", canvas.gameObject.AddComponent<CanvasScaler>());
            shoot = TestScene.UI("Capture", go.transform, 0, -450, 120, 120, typeof(Image), typeof(Button)).GetComponent<Button>();
            TestScene.Set(capture, "captureButton", shoot);
        });
        // Registered before the capture button is clicked, because the montage scene is loaded
        // after that click. GyroControl is added to the camPivot object the montage scene builder
        // creates.
        EngineHost.RegisterScene(RentaRa.StaticStrings.SceneNames.Montage, () =>
        {
            MontageTests.BuildMontageScene();
            GameObject.Find("camPivot").AddComponent<GyroControl>();
        });

        capture.StartCamera();
        EngineHost.RunFrames(2);
        Assert.True(capture.gameObject.activeSelf);
        Assert.False(UnityEngine.Object.FindObjectOfType<StartMontageManager>().enabled);
        TestScene.Click(shoot.gameObject);
        // Reaching the montage state takes many frames. RunUntil returns false after 300 frames
        // without it, which fails the assert.
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.appState == AppState.Montage, 300));
        EngineHost.RunFrames(30);

        // LoadImage replaces the 1 by 1 size with the PNG's own. The asserted 883 by 496 is
        // therefore the saved photo's size, which must equal the montage background's size.
        var photo = new Texture2D(1, 1);
        photo.LoadImage(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "photo.png")));
        Assert.Equal(883, photo.width);
        Assert.Equal(496, photo.height);
        Assert.Equal(883, MontageController.sm.Background.width);
        Assert.Equal(496, MontageController.sm.Background.height);
        Assert.Equal(RentaRa.UI.Montage.RightMenuMontageActions.Scale, MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.rightMenuMontageActions);
        // After entering the montage, the gyroscope is off.
        Assert.False(Input.gyro.enabled);
    }
    /// <summary>The tutorial's canvas (message, Next button, click hand, video, mouse icon), above the other canvases.</summary>
    static RentaRa.Tutorial.CanvasTutorial AddCanvasTutorial(GameObject root)
    {
        // Sort order 10 draws this canvas over the lower ones. The GraphicRaycaster gives its
        // controls their own raycasts, which the EventSystem ranks by that sort order.
        root.AddComponent<Canvas>().sortingOrder = 10;
        root.AddComponent<GraphicRaycaster>();
        var tutorial = root.AddComponent<RentaRa.Tutorial.CanvasTutorial>();
        // The fade image, video holder and mouse icon are wired by hand because each needs its
        // inner fields set. Fill then makes the rest, such as messageText and clickHandButton,
        // which the tutorial tests find by those names.
        TestScene.Set(tutorial, "tutorialFadeImage", Cell("FadeImage", root.transform).AddComponent<Abu.TutorialFadeImage>());
        var video = Cell("VideoPlayerHolder", root.transform, typeof(RawImage), typeof(UnityEngine.Video.VideoPlayer));
        var player = video.AddComponent<RentaRa.Tutorial.VideoPlayerHolder>();
        TestScene.Set(player, "videoPlayer", video.GetComponent<UnityEngine.Video.VideoPlayer>());
        TestScene.Set(player, "videoRawImage", video.GetComponent<RawImage>());
        TestScene.Set(tutorial, "videoPlayerHolder", player);
        var mouse = Cell("ClickingMouseIcon", root.transform, typeof(Image));
        var icon = mouse.AddComponent<RentaRa.Tutorial.ClickingMouseIcon>();
        TestScene.Set(icon, "clickingMouseImage", mouse.GetComponent<Image>());
        TestScene.Set(tutorial, "clickingMouseIcon", icon);
        return Fill(tutorial);
    }

    /// <summary>
    /// Builds a side menu the way SideMenu expects it: the menu object, inactive while it is wired,
    /// and a Buttons child whose CanvasGroup fills the canvasGroup field. Under that child goes one
    /// grid-cell button per name. Activating the object at the end runs Awake with the fields set.
    /// </summary>
    static RentaRa.UI.SideMenu AddSideMenu(string name, Transform parent, params string[] buttons)
    {
        var go = Cell(name, parent, typeof(LayoutElement));
        go.SetActive(false);
        var menu = go.AddComponent<RentaRa.UI.SideMenu>();
        var content = TestScene.UI("Buttons", go.transform, 0, 0, 100, 40, typeof(CanvasGroup));
        foreach (var b in buttons) Cell(b, content.transform, typeof(Image), typeof(Button));
        TestScene.Set(menu, "settings", new UISettings());
        TestScene.Set(menu, "canvasGroup", content.GetComponent<CanvasGroup>());
        TestScene.Set(menu, "layoutElement", go.GetComponent<LayoutElement>());
        go.SetActive(true);
        return menu;
    }

    /// <summary>The main menu scene: its canvas (right menu with each side menu after its button, tips bar, loading bar),
    /// the main menu manager and the modals (yes/no, library photos).</summary>
    static YesNoModal mainMenuYesNo;

    /// <summary>
    /// The ModalsManager object stays inactive until both modals are wired. CanvasMainMenu and
    /// MainMenuManager are handled the same way, so each component wakes with its fields set.
    /// </summary>
    static void BuildMainMenuScene()
    {
        cell = 0;
        var canvas = TestScene.Canvas();
        canvas.gameObject.AddComponent<CanvasScaler>();
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var modals = new GameObject("ModalsManager");
        modals.SetActive(false);
        var manager = modals.AddComponent<ModalsManager>();
        var yesNo = TestScene.UI("YesNoModal", canvas, 0, 0, 600, 400, typeof(CanvasGroup));
        yesNo.SetActive(false);
        // Kept in the static field so tests can reach this modal once the engine has built the
        // main menu scene on its own.
        var yesNoModal = mainMenuYesNo = yesNo.AddComponent<YesNoModal>();
        TestScene.Set(yesNoModal, "scrollLayoutElement", yesNo.AddComponent<LayoutElement>());
        TestScene.Set(manager, "yesNoModal", Fill(yesNoModal));
        var pick = TestScene.UI("PickLibraryPhotoModal", canvas, 0, 0, 1600, 900, typeof(CanvasGroup));
        pick.SetActive(false);
        var pickModal = pick.AddComponent<PickLibraryPhotoModal>();
        // The library photo button template sits under the inactive Prefabs object.
        var photoButton = Cell("LibraryImageButton", prefabs.transform, typeof(RawImage), typeof(Button));
        TestScene.Set(photoButton.AddComponent<LibraryImageButton>(), "image", photoButton.GetComponent<RawImage>());
        TestScene.Set(pickModal, "libraryImageButton", photoButton.GetComponent<LibraryImageButton>());
        TestScene.Set(manager, "pickLibraryPhotoModal", Fill(pickModal));
        modals.SetActive(true);

        var root = TestScene.UI("CanvasMainMenu", canvas, 0, 0, 1920, 1080);
        root.SetActive(false);
        var canvasMainMenu = root.AddComponent<RentaRa.UI.MainMenu.CanvasMainMenu>();
        var holder = TestScene.UI("RightMenuHolder", root.transform, 0, 0, 1920, 1080, typeof(CanvasGroup));
        var rightMenu = holder.AddComponent<RentaRa.UI.MainMenu.RightMenuHolderMainMenu>();
        var scroll = holder.AddComponent<RentaRa.UI.Montage.SideMenuScroll>();
        TestScene.Set(scroll, "rectTransform", holder.transform);
        TestScene.Set(scroll, "uISettings", new UISettings());
        TestScene.Set(rightMenu, "sideMenuScroll", scroll);
        // newButton is public and set directly. The tutorial test reads it back to compare the
        // hand's position with it.
        rightMenu.newButton = Cell("newButton", holder.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
        var newMenu = AddSideMenu("NewSideMenu", holder.transform, "loadPictureButton", "libraryButton", "takePhotoButton");
        TestScene.Set(rightMenu, "newSideMenu", newMenu);
        // Each button of the new menu fills the right-menu field of the same name:
        // loadPictureButton, libraryButton and takePhotoButton.
        foreach (var b in newMenu.GetComponentsInChildren<Button>(true)) TestScene.Set(rightMenu, b.name, b);
        // The file, message and license side menus get no buttons.
        TestScene.Set(rightMenu, "fileSideMenu", AddSideMenu("FileSideMenu", holder.transform));
        TestScene.Set(rightMenu, "messageSideMenu", AddSideMenu("MessageSideMenu", holder.transform));
        TestScene.Set(rightMenu, "licenseSideMenu", AddSideMenu("LicenseSideMenu", holder.transform));
        Fill(rightMenu);
        TestScene.Set(canvasMainMenu, "rightMenuHolderMainMenu", rightMenu);
        TestScene.Set(canvasMainMenu, "bottomTipsMessageBar", Fill(Cell("BottomTipsMessageBar", root.transform, typeof(CanvasGroup), typeof(RentaRa.UI.MainMenu.BottomTipsMessageBar)).GetComponent<RentaRa.UI.MainMenu.BottomTipsMessageBar>()));
        TestScene.Set(canvasMainMenu, "loadingBar", Fill(Cell("LoadingBar", root.transform, typeof(RentaRa.UI.MainMenu.LoadingBar)).GetComponent<RentaRa.UI.MainMenu.LoadingBar>()));
        root.SetActive(true);
        var menuManager = new GameObject("MainMenuManager");
        menuManager.SetActive(false);
        // MainMenuManager's object stays inactive while canvasMainMenu is set, for the same reason
        // as the objects above.
        TestScene.Set(menuManager.AddComponent<RentaRa.UI.MainMenu.MainMenuManager>(), "canvasMainMenu", canvasMainMenu);
        menuManager.SetActive(true);
    }

    /// <summary>The persistent GameManager, with the main menu tutorial prefab.</summary>
    static void BuildGameManagerWithTutorial()
    {
        // The tutorial prefab is placed under an inactive Prefabs object kept with
        // DontDestroyOnLoad. It therefore outlives the scene loads of the tutorial tests and is
        // never active itself.
        cell = 0;
        var gm = MontageTests.BuildGameManager();
        gm.gameObject.AddComponent<AppSettingsLoader>();
        TestScene.Set(gm, "appSettingsLoader", gm.GetComponent<AppSettingsLoader>());
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(prefabs);
        var tutorial = new GameObject("TutorialMainMenu", typeof(RectTransform));
        tutorial.transform.SetParent(prefabs.transform, false);
        TestScene.Set(tutorial.AddComponent<RentaRa.Tutorial.TutorialMainMenuManger>(), "canvasTutorial", AddCanvasTutorial(tutorial));
        TestScene.Set(gm, "tutorialMainMenuPrefab", tutorial);
    }

    /// <summary>The tutorial scene: the montage scene with the tutorial's canvas, sequence and manager.</summary>
    static void BuildTutorialScene()
    {
        MontageTests.BuildMontageScene();
        // The background photo stops taking UI raycasts, so they pass through to what lies behind
        // it, such as the 3D objects the tutorial test drags.
        GameObject.Find("backgroundImage").GetComponent<RawImage>().raycastTarget = false;
        // The montage canvas comes from MontageManager when one exists and is otherwise searched
        // for in the scene.
        var canvasMontage = MontageManager.Instance != null ? MontageManager.Instance.CanvasMontage : UnityEngine.Object.FindObjectOfType<RentaRa.UI.Montage.CanvasMontage>();
        MontageTests.BuildObjectMenus();
        AddLibraryMenus(canvasMontage);
        SurfaceTests.AddDesignerPanelAndFlag(canvasMontage);

        var go = new GameObject("CanvasTutorial", typeof(RectTransform));
        go.SetActive(false);
        var canvasTutorial = AddCanvasTutorial(go);
        var sequence = go.AddComponent<RentaRa.Tutorial.TutorialMontageSequence>();
        var manager = go.AddComponent<RentaRa.Tutorial.TutorialMontageManger>();
        TestScene.Set(sequence, "canvasTutorial", canvasTutorial);
        TestScene.Set(sequence, "montageManger", manager);
        // All eleven step lists get new empty lists, so none is left null.
        foreach (var list in new[] { "gridTiltSteps", "scaleSteps", "leftMenuSteps", "poolSteps", "poolMaterialsSteps", "surfaceSpawnSteps", "spawnObjectsSteps", "atmosphereLuminositySteps", "hideShowSteps", "saveSteps", "endSteps" })
            TestScene.Set(sequence, list, new List<RentaRa.Tutorial.SequenceStep>());
        TestScene.Set(manager, "canvasTutorial", canvasTutorial);
        TestScene.Set(manager, "tutorialSequence", sequence);
        TestScene.Set(manager, "rightMenuHolderMontage", canvasMontage.RightMenuHolderMontage);
        TestScene.Set(manager, "leftMenuHolderMontage", canvasMontage.LeftMenuHolderMontage);
        TestScene.Set(manager, "rightMenuItems", new GameObject("RightMenuItems"));
        // Uses the scene's ModalsManager if there is one, and creates one otherwise. The explorer
        // window goes under the montage canvas's parent.
        AddExplorerWindow(UnityEngine.Object.FindObjectOfType<ModalsManager>() ?? new GameObject("ModalsManager").AddComponent<ModalsManager>(), canvasMontage.transform.parent);
        var target = new GameObject("AvatarTarget");
        // the figure and its mark (MainNode's first child, taken out before the save), on the ground in front of the
        // camera once the grid is set (pan 57.5°)
        target.transform.SetParent(GameObject.Find("MainNode").transform, false);
        target.transform.position = new Vector3(75.9f, 0f, 48.3f);
        GameObject.Find("_avatar").transform.position = new Vector3(59.0f, 0f, 37.6f);
        target.SetActive(false);
        TestScene.Set(manager, "avatarTargetPos", target.transform);
        // The figure gets a 0.5 by 1.75 by 0.5 collider, so physics raycasts, such as those of the
        // tutorial test's drag, can hit it.
        GameObject.Find("_avatar").AddComponent<BoxCollider>().size = new Vector3(0.5f, 1.75f, 0.5f);
        TestScene.Set(manager, "gridControl", UnityEngine.Object.FindObjectOfType<GridControl>());
        TestScene.Set(manager, "mainNode", GameObject.Find("MainNode").transform);
        go.SetActive(true);
    }

    /// <summary>The left menu with its library tree (category button and side menu prefabs: buttons, then each one's
    /// sub-menu, in one column) and the thumbnails menu's object holder prefab.</summary>
    internal static void AddLibraryMenus(RentaRa.UI.Montage.CanvasMontage cm)
    {
        var prefabs = new GameObject("LibraryPrefabs");
        prefabs.SetActive(false);
        // Category button template: a Button with ButtonInfo and UiButton, made under the inactive
        // LibraryPrefabs object so it never shows on its own.
        var button = TestScene.UI("CategoryButton", prefabs.transform, 0, 0, 240, 50, typeof(Image), typeof(Button)).AddComponent<ButtonInfo>();
        TestScene.Set(button, "button", button.GetComponent<Button>());
        MontageTests.Fill(button);
        var uiButton = button.gameObject.AddComponent<UiButton>(); // its hover highlight and click ripple
        TestScene.Set(uiButton, "button", button.GetComponent<Button>());
        TestScene.Set(uiButton, "hightlightHolder", TestScene.UI("Highlight", button.transform, 0, 0, 240, 50, typeof(CanvasGroup)).GetComponent<CanvasGroup>());
        var ripple = TestScene.UI("Ripple", button.transform, 0, 0, 240, 50).AddComponent<Ripple>();
        var rippleImage = TestScene.UI("RippleImage", ripple.transform, 0, 0, 10, 10, typeof(Image)).GetComponent<Image>();
        // The ripple image neither takes raycasts nor starts active, so it cannot swallow clicks
        // meant for the button.
        rippleImage.raycastTarget = false;
        rippleImage.gameObject.SetActive(false);
        TestScene.Set(ripple, "rippleImage", rippleImage);
        TestScene.Set(uiButton, "ripple", ripple);
        MontageTests.Fill(uiButton);
        // One label icon entry, shared by every menu built here.
        var icons = new IconsData { labelIcons = new List<IconsData.LabelIcons> { new IconsData.LabelIcons() } };
        // Each side menu uses its Buttons child as both holder and spawnParent, so buttons and
        // sub-menus end up in one column.
        RentaRa.UI.Montage.LibrarySideMenu SideMenu(string name)
        {
            var menu = TestScene.UI(name, prefabs.transform, 0, 0, 240, 200, typeof(LayoutElement)).AddComponent<RentaRa.UI.Montage.LibrarySideMenu>();
            var buttons = TestScene.UI("Buttons", menu.transform, 0, 0, 240, 200, typeof(CanvasGroup));
            TestScene.Set(menu, "canvasGroup", buttons.GetComponent<CanvasGroup>());
            foreach (var field in new[] { "holder", "spawnParent" }) TestScene.Set(menu, field, buttons.transform);
            TestScene.Set(menu, "buttonPrefab", button);
            TestScene.Set(menu, "iconsData", icons);
            MontageTests.Fill(menu);
            return menu;
        }
        var objectsMenu = SideMenu("ObjectsSideMenu");
        var categoryMenu = SideMenu("CategorySideMenu");
        // The category menu serves as its own category prefab, so nested categories come from the
        // same template, and it uses the objects menu as its objects prefab.
        TestScene.Set(categoryMenu, "libraryCategorySideMenuPrefab", categoryMenu);
        TestScene.Set(categoryMenu, "libraryObjectsSideMenuPrefab", objectsMenu);

        // The left menu holder, 250 by 900 at x -800, is wired while inactive and replaces the
        // canvas's leftMenuHolderMontage.
        var left = TestScene.UI("LeftMenuHolder", cm.transform, -800, 0, 250, 900, typeof(CanvasGroup));
        left.SetActive(false);
        var holder = left.AddComponent<RentaRa.UI.Montage.LeftMenuHolderMontage>();
        TestScene.Set(holder, "spawnParent", left.transform);
        TestScene.Set(holder, "categoryButtonPrefab", button);
        TestScene.Set(holder, "libraryCategorySideMenuPrefab", categoryMenu);
        TestScene.Set(holder, "libraryObjectsSideMenuPrefab", objectsMenu);
        TestScene.Set(holder, "iconsData", icons);
        MontageTests.Fill(holder);
        TestScene.Set(cm, "leftMenuHolderMontage", holder);
        left.SetActive(true);

        var objectHolder = TestScene.UI("ObjectHolder", prefabs.transform, 0, 0, 100, 100, typeof(RawImage), typeof(Button)).AddComponent<RentaRa.UI.Montage.ObjectHolder>();
        TestScene.Set(objectHolder, "itemImage", objectHolder.GetComponent<RawImage>());
        TestScene.Set(objectHolder, "button", objectHolder.GetComponent<Button>());
        MontageTests.Fill(objectHolder);
        var objects = cm.ObjectsMenuMontage;
        TestScene.Set(objects, "objectHolderPrefab", objectHolder);
        var content = TestScene.UI("Content", objects.transform, 0, 0, 500, 150);
        TestScene.UI("Spacer", content.transform, -240, 0, 10, 150); // the row's first child, before the thumbnails
        TestScene.Set(objects, "objectsHolderParent", content.transform);
        // A ScrollRect is added with the thumbnails' parent as content and the menu as viewport.
        // Its normalizedPosition is worked out from these two rects.
        var scroll = objects.gameObject.AddComponent<ScrollRect>();
        scroll.content = (RectTransform)objects.GetObjectsParent();
        scroll.viewport = (RectTransform)objects.transform;
        TestScene.Set(objects, "scrollRect", scroll);
        // the configuration menu's button prefab is clicked as a whole
        var configButton = (Component)typeof(RentaRa.UI.Montage.ConfigurationMenu).GetField("configurationButtonPrefab", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cm.ConfigurationMenu);
        // The private prefab field is read by reflection, and a Button added to that prefab
        // becomes its button field.
        TestScene.Set(configButton, "button", configButton.gameObject.AddComponent<Button>());
    }

    /// <summary>The tutorial's library, as the product ships it: equipment, its pools, the covered pools (a pool with
    /// nine parts of two colours each).</summary>
    static void WriteTutorialLibrary()
    {
        // The library XML goes under the test data path's StreamingAssets/Libraries/tutorial
        // folder. The models are registered as assets named tutorial/ plus the file attribute each
        // object carries in the XML.
        var folder = Path.Combine(TestScene.DataPath, "StreamingAssets", "Libraries", "tutorial");
        Directory.CreateDirectory(folder);
        var modules = "";
        // Module m has colours 2m+1 and 2m+2: part0 has ids 1 and 2, part8 has 17 and 18. The nine
        // parts therefore use ids 1 to 18, and the pentagon surface's colours 19 and 20 follow
        // without a clash. Each part's first colour is blue, its second white.
        for (int m = 0; m < 9; m++)
            modules += $"<module type='part{m}' nom='part{m}'><couleurs><couleur id='{2 * m + 1}' type='part{m}' R='0' G='0' B='255' A='255'/><couleur id='{2 * m + 2}' type='part{m}' R='255' G='255' B='255' A='255'/></couleurs></module>";
        // its hardscape: paving, then furniture with chairs, tables, benches (a bench each)
        string Leaf(int id, string name) => $"<categorie id='{id}'><nom><text lang='en' defaut='true'>{name}</text></nom><objet id='{id}' type='bench'><nom><text lang='en' defaut='true'>{name}</text></nom><model fichier='bench'/></objet></categorie>";
        // In Leaf, the category and its single object share one id and name, and every leaf uses
        // the bench model.
        var hardscape = "<categorie id='7'><nom><text lang='en' defaut='true'>Paving</text></nom>" + Leaf(8, "Slabs") + "</categorie>"
            + "<categorie id='9'><nom><text lang='en' defaut='true'>Furniture</text></nom>" + Leaf(10, "Chairs") + Leaf(11, "Tables") + Leaf(12, "Benches") + "</categorie>";
        // Three top-level groups with ids 1, 4 and 6. The first holds Pools, then Covered pools,
        // then one pool with the nine parts. The second holds Surfaces with Square and Pentagon.
        // The third is the hardscape built above.
        File.WriteAllText(Path.Combine(folder, "library.xml"), @"<bibliotheque id=""2"" nom=""tutorial"" version=""1.0"">
  <objets id=""1"" icon=""equipment""><nom><text lang=""en"" defaut=""true"">Pool equipment</text></nom>
    <categorie id=""2""><nom><text lang=""en"" defaut=""true"">Pools</text></nom>
      <categorie id=""3""><nom><text lang=""en"" defaut=""true"">Covered pools</text></nom>
        <objet id=""1"" type=""pool"" marque=""tutorial""><nom><text lang=""en"" defaut=""true"">Covered pool</text></nom><model fichier=""pool""/><modules>" + modules + @"</modules></objet>
      </categorie>
    </categorie>
  </objets>
  <objets id=""4"" icon=""designer""><nom><text lang=""en"" defaut=""true"">Designer</text></nom>
    <categorie id=""5""><nom><text lang=""en"" defaut=""true"">Surfaces</text></nom>
      <objet id=""2"" type=""carre""><nom><text lang=""en"" defaut=""true"">Square</text></nom><model fichier=""CTRsol_square""/></objet>
      <objet id=""3"" type=""carre""><nom><text lang=""en"" defaut=""true"">Pentagon</text></nom><model fichier=""CTRsol_pentagon""/><modules><module type='sol' nom='sol'/><module type='mod.surface' nom='surface'><couleurs><couleur id='19' type='mod.surface' R='128' G='128' B='128' A='255'/><couleur id='20' type='mod.surface' R='200' G='180' B='150' A='255'/></couleurs></module></modules></objet>
    </categorie>
  </objets>
  <objets id=""6"" icon=""hardscape""><nom><text lang=""en"" defaut=""true"">Hardscape</text></nom>" + hardscape + @"
  </objets>
</bibliotheque>");
        // The models live under an inactive object kept across scene loads, so they stay inactive
        // templates. The pool's collider is 80 by 1 by 100 and the bench's 2 by 0.5 by 0.5.
        var bundle = new GameObject("tutorialBundle");
        bundle.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(bundle);
        var pool = new GameObject("pool", typeof(BoxCollider));
        pool.transform.SetParent(bundle.transform, false);
        pool.GetComponent<BoxCollider>().size = new Vector3(80f, 1f, 100f);
        EngineHost.RegisterAsset("tutorial/pool", pool);
        var bench = new GameObject("bench", typeof(BoxCollider));
        bench.transform.SetParent(bundle.transform, false);
        bench.GetComponent<BoxCollider>().size = new Vector3(2f, 0.5f, 0.5f);
        EngineHost.RegisterAsset("tutorial/bench", bench);
        foreach (var (name, corners) in new[] { ("CTRsol_square", 4), ("CTRsol_pentagon", 5) })
        {
            var points = new Vector2[corners];
            // The corners lie on a circle of radius 300. The square's are at about (300, 0), (0,
            // 300), (-300, 0) and (0, -300); the pentagon's are 72° apart, starting at (300, 0).
            for (int c = 0; c < corners; c++) points[c] = 300f * new Vector2(Mathf.Cos(2 * Mathf.PI * c / corners), Mathf.Sin(2 * Mathf.PI * c / corners));
            var surface = SurfaceTests.BuildSurface(name, points);
            surface.transform.SetParent(bundle.transform, false);
            EngineHost.RegisterAsset("tutorial/" + name, surface);
        }
    }

    /// <summary>The library photos: photo 0 (the tutorial's) with its thumbnail.</summary>
    static void WritePhototheque()
    {
        // A 64 by 48 photo, and a 16 by 12 thumbnail of the same file name under thumbs. The
        // tutorial test checks that the background is named pool_garden and is 64 wide.
        var folder = Path.Combine(TestScene.DataPath, "Resources", "phototheque");
        Directory.CreateDirectory(Path.Combine(folder, "thumbs"));
        File.WriteAllBytes(Path.Combine(folder, "pool_garden.png"), MontageTests.Photo(64, 48).EncodeToPNG());
        File.WriteAllBytes(Path.Combine(folder, "thumbs", "pool_garden.png"), MontageTests.Photo(16, 12).EncodeToPNG());
    }

    /// <summary>The GameManager with the tutorial prefab, its services at baseUrl and the library photos; the tutorial scene registered.</summary>
    static void StartTutorialHost(string baseUrl)
    {
        // An empty scene is loaded first. Then both service URLs are pointed at the test server,
        // the photos are written, and the scene is rebuilt with the GameManager and tutorial
        // prefab. The tutorial scene builder is registered last, ahead of any action that loads
        // it.
        TestScene.Load(() => { });
        TestScene.SetSetting("ConfigService.Url", baseUrl + "/activationOneshot");
        TestScene.SetSetting("UpdateService.Url", baseUrl + "/none");
        WritePhototheque();
        TestScene.Reload(BuildGameManagerWithTutorial);
        EngineHost.RegisterScene(RentaRa.StaticStrings.SceneNames.Tutorial, BuildTutorialScene);
    }

    /// <summary>
    /// Runs the main menu part of the tutorial from activation onwards: the first-run yes/no offer,
    /// the message steps, and the hand moving to the New button and then to the library button. It
    /// ends with the load of the tutorial scene with the tutorial photo as background.
    /// </summary>
    [Fact]
    public void Tutorial_MainMenuPartGuidesToTheLibraryAndOpensTheMontageTutorial()
    {
        // The server is disposed at the end of the block, so everything after it runs without the
        // services.
        using (TestScene.StartServer(out string baseUrl))
        {
            StartTutorialHost(baseUrl);
            EngineHost.RegisterScene(RentaRa.StaticStrings.SceneNames.MainMenu, BuildMainMenuScene);

            // after the activation: the libraries load, then the main menu offers the tutorial on the first run
            GameManager.Instance.LoadMainMenuSceneFromActivation();
            Assert.True(EngineHost.RunUntil(() => mainMenuYesNo != null && mainMenuYesNo.IsOpened, 300));
            var yesNo = mainMenuYesNo;
            // The first-run flag is stored as 1 by the time the offer opens.
            Assert.Equal(1, PlayerPrefs.GetInt(RentaRa.StaticStrings.isFirstTimeOpenSaveId));
            EngineHost.RunFrames(30);
            ClickAndRun(yesNo.transform.Find("yesButton").gameObject);
        }
        var tutorial = RentaRa.Tutorial.TutorialMainMenuManger.Instance;
        var canvas = tutorial.GetComponent<RentaRa.Tutorial.CanvasTutorial>();
        TMP_Text Message() => canvas.transform.Find("messageText").GetComponent<TMP_Text>();
        var hand = canvas.transform.Find("clickHandButton");
        Assert.Equal("Welcome! This tutorial shows you how to make your first photo montage.", Message().text);

        ClickAndRun(canvas.actionButton.gameObject);
        var newButton = RentaRa.UI.MainMenu.MainMenuManager.Instance.CanvasMainMenu.RightMenuHolderMainMenu.newButton;
        Assert.Equal("From the main menu you start a new montage from a photo.", Message().text);
        Assert.True(hand.gameObject.activeSelf);
        // The hand is placed on the button the user is meant to click, so its position must equal
        // that button's.
        Assert.Equal(newButton.transform.position, hand.position);

        // Clicking the hand opens the new side menu, as the next asserts show; sixty frames let
        // the menu open.
        ClickAndRun(hand.gameObject, 60);
        var library = newButton.transform.parent.Find("NewSideMenu/Buttons/libraryButton");
        Assert.True(((RentaRa.UI.SideMenu)library.parent.parent.GetComponent<RentaRa.UI.SideMenu>()).MenuOpened);
        Assert.Equal("Pick a photo from the library to start.", Message().text);
        Assert.Equal(library.position, hand.position);
        // The library button carries a TutorialHighlight component while it is the step's target.
        Assert.NotNull(library.GetComponent<Abu.TutorialHighlight>());

        TestScene.Click(hand.gameObject);
        // Loading the tutorial scene takes frames, so RunUntil waits up to 300 for its manager.
        Assert.True(EngineHost.RunUntil(() => RentaRa.Tutorial.TutorialMontageManger.Instance != null, 300));
        EngineHost.RunFrames(30);

        Assert.Equal(RentaRa.StaticStrings.SceneNames.Tutorial, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("pool_garden", MontageController.sm.Background.name);
        Assert.Equal(64, MontageController.sm.Background.width);
        var montageCanvas = RentaRa.Tutorial.TutorialMontageManger.Instance.GetComponent<RentaRa.Tutorial.CanvasTutorial>();
        Assert.Equal("Welcome to the montage. Let's place a pool on this photo.", montageCanvas.transform.Find("messageText").GetComponent<TMP_Text>().text);
    }

    /// <summary>
    /// Answering no shows a closing hint. Its action button then removes the tutorial canvas and
    /// leaves the main menu scene active.
    /// </summary>
    [Fact]
    public void Tutorial_NoThenOkOnTheHintOnlyClosesIt()
    {
        using (TestScene.StartServer(out string baseUrl))
        {
            StartTutorialHost(baseUrl);
            EngineHost.RegisterScene(RentaRa.StaticStrings.SceneNames.MainMenu, BuildMainMenuScene);
            GameManager.Instance.LoadMainMenuSceneFromActivation();
            Assert.True(EngineHost.RunUntil(() => mainMenuYesNo != null && mainMenuYesNo.IsOpened, 300));
            EngineHost.RunFrames(30);
            ClickAndRun(mainMenuYesNo.transform.Find("noButton").gameObject);
        }
        var canvas = RentaRa.Tutorial.TutorialMainMenuManger.Instance.GetComponent<RentaRa.Tutorial.CanvasTutorial>();
        Assert.Equal("You can run the tutorial again at any time from the main menu.", canvas.transform.Find("messageText").GetComponent<TMP_Text>().text);

        ClickAndRun(canvas.actionButton.gameObject, 120);
        // Unity's == null is true for a destroyed object, so this asserts that the canvas was
        // destroyed.
        Assert.True(canvas == null);
        Assert.Equal(RentaRa.StaticStrings.SceneNames.MainMenu, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
    /// <summary>
    /// Walks the whole montage tutorial. Each step either advances on the action button or the
    /// hand, or waits until the user makes the requested change by slider, drag, click or key, and
    /// the asserts on Message() show which step is current. The test ends by saving the montage as
    /// the tutorial's file, loading it back into the montage scene and checking its four objects.
    /// </summary>
    [Fact]
    public void Tutorial_MontagePartWaitsForEachUserStep_ThenSavesAndReopensTheMontage()
    {
        using (TestScene.StartServer(out string baseUrl))
        {
            StartTutorialHost(baseUrl);
            // The tutorial library is written and the sample library loaded before the main menu
            // scene is rebuilt, so both exist when the tutorial starts.
            WriteTutorialLibrary();
            MontageTests.LoadSampleLibrary();
            TestScene.Reload(BuildMainMenuScene);
            EngineHost.RunFrames(5);
        }
        // the end of the main menu part
        GameManager.Instance.LoadTutorialScene();
        Assert.True(EngineHost.RunUntil(() => RentaRa.Tutorial.TutorialMontageManger.Instance != null, 300));
        EngineHost.RunFrames(30);
        var canvas = RentaRa.Tutorial.TutorialMontageManger.Instance.GetComponent<RentaRa.Tutorial.CanvasTutorial>();
        string Message() => canvas.transform.Find("messageText").GetComponent<TMP_Text>().text;
        var hand = canvas.transform.Find("clickHandButton");
        var cm = MontageManager.Instance.CanvasMontage;
        // xUnit's precision argument rounds both values to three decimals before comparing them.
        Assert.Equal(18f, Zalnorel.Global.PC.objSceneControl.GetTilt(), 3);

        ClickAndRun(canvas.actionButton.gameObject);
        Assert.Equal("Adjust the tilt of the grid to the ground.", Message());
        ClickAndRun(canvas.actionButton.gameObject);
        Assert.Equal("First, match the grid to the ground of the photo.", Message());
        Assert.Equal(cm.rightMenuButton.transform.position, hand.position);

        ClickAndRun(hand.gameObject);
        Assert.Equal(cm.RightMenuHolderMontage.threeDButton.transform.position, hand.position);
        ClickAndRun(hand.gameObject);
        var tiltButton = ((RentaRa.UI.Montage.SideMenu3D)cm.RightMenuHolderMontage.threeDSideMenu).tiltButton;
        Assert.True(cm.RightMenuHolderMontage.threeDSideMenu.MenuOpened);
        Assert.Equal(tiltButton.transform.position, hand.position);
        ClickAndRun(hand.gameObject);
        Assert.Equal("Open the tilt setting.", Message());

        // the step waits until the user lays the grid on the ground
        var tilt = cm.ObjectManipulationPanel.SliderController2.GetComponentInChildren<Slider>();
        // Thirty frames without a change leave the step where it is.
        EngineHost.RunFrames(30);
        Assert.Equal("Open the tilt setting.", Message());
        // Setting value raises onValueChanged through the slider's Set, as a drag would, and the
        // asserts expect a tilt of 0.95 afterwards.
        tilt.value = 0.1f;
        EngineHost.RunFrames(60);
        Assert.Equal(0.95f, Zalnorel.Global.PC.objSceneControl.GetTilt(), 3);
        Assert.Equal("Move the slider until the grid lies on the ground.", Message());

        var rotation = cm.ObjectManipulationPanel.SliderController1.GetComponentInChildren<Slider>();
        rotation.value = 0.8f;
        EngineHost.RunFrames(60);
        // the scale part starts from the rotation the user reached, at most 57.5°
        Assert.Equal(57.5f, Zalnorel.Global.PC.objSceneControl.GetPan(), 3);
        Assert.Equal("Adjust the scale of the scene.", Message());
        ClickAndRun(canvas.actionButton.gameObject);
        Assert.Equal("Now set the scale of the scene.", Message());
        ClickAndRun(hand.gameObject);
        Assert.Equal("Well done: the scene is calibrated.", Message());

        // the user drags the figure to the marked place
        var avatar = MontageManager.Instance.GetAvatar().transform;
        var target = GameObject.Find("AvatarTarget").transform;
        // The figure is dragged with the left button from its screen point to the target's. It
        // must end within 2 units of the target, and the target mark is then hidden.
        Drag(0, OnScreen(avatar), OnScreen(target));
        EngineHost.RunFrames(30);
        Assert.Equal("Open the scale setting.", Message());
        Assert.True(Vector3.Distance(avatar.position, target.position) < 2f);
        Assert.False(target.gameObject.activeSelf);

        // then until the user enlarges the scene to 1.13 at least
        EngineHost.RunFrames(30);
        Assert.Equal("Open the scale setting.", Message());
        // The scale slider at 0.5 gives a scale of at least 1.13, which ends the wait.
        cm.ObjectManipulationPanel.SliderController1.GetComponentInChildren<Slider>().value = 0.5f;
        EngineHost.RunFrames(30);
        // the last step of the calibration: the figure is locked and the OK button is shown to the user
        Assert.Equal("Increase the scale with the slider.", Message());
        Assert.True(Zalnorel.Global.PC.objSceneControl.GetScale() >= 1.13f);
        Assert.True(avatar.GetComponent<ObjBehav>().Lock);
        Assert.True(cm.ObjectManipulationPanel.OkButton.gameObject.activeSelf);
        Assert.Equal(cm.ObjectManipulationPanel.OkButton.transform.position, hand.position);

        // the pool: the left menu, the library's equipment, its pools, the covered pools
        ClickAndRun(hand.gameObject);
        Assert.Equal("Place the pool in the scene.", Message());
        ClickAndRun(canvas.actionButton.gameObject);
        Assert.Equal("The left menu holds the object library.", Message());
        for (int i = 0; i < 4; i++)
            ClickAndRun(hand.gameObject);
        // Holder 0 is the only object of the covered pools category.
        Assert.Equal("Covered pool", cm.ObjectsMenuMontage.GetObjectHolderWithIndex(0).GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(cm.ObjectsMenuMontage.GetObjectHolderWithIndex(0).transform.position, hand.position);
        ClickAndRun(hand.gameObject, 60);
        var pool = Zalnorel.Global.PC.objObjInteraction.SelectedObject;
        Assert.Equal("Covered pool", pool.GetComponent<ObjData>().ObjectModel.GetText("en"));
        Assert.Equal("Choose a pool in the library.", Message());

        // the user drags the pool aside, then turns it with the right button
        EngineHost.RunFrames(60);
        Vector3 placedAt = pool.transform.position;
        // A left drag of 150 pixels to the right must move the pool by more than 0.5 units.
        Drag(0, OnScreen(pool.transform), OnScreen(pool.transform) + new Vector2(150f, 0f));
        Assert.True(Vector3.Distance(pool.transform.position, placedAt) > 0.5f);
        Assert.Equal("The pool is in place.", Message());
        var placedTurn = pool.transform.rotation;
        // A right-button drag of 40 pixels must turn the pool by 40 degrees, compared after
        // rounding to one decimal, and leave it selected.
        Drag(1, OnScreen(pool.transform), OnScreen(pool.transform) + new Vector2(40f, 0f));
        EngineHost.RunFrames(60);
        Assert.Equal(40f, Quaternion.Angle(pool.transform.rotation, placedTurn), 1);
        Assert.Same(pool, Zalnorel.Global.PC.objObjInteraction.SelectedObject);
        Assert.Equal(cm.InteractionMenu.GetResetButton().transform.position, hand.position);
        ClickAndRun(hand.gameObject);
        // The reset button restores the identity rotation.
        Assert.Equal(Quaternion.identity, pool.transform.rotation);
        Assert.Equal("Configure the pool.", Message());

        // its materials: a part's colours, then the user picks one
        var parts = cm.ConfigurationMenu.GetSpawnParent();
        ClickAndRun(canvas.actionButton.gameObject);
        Assert.Equal("Now configure the pool.", Message());
        Assert.Equal(parts.GetChild(2).position, hand.position);
        ClickAndRun(hand.gameObject);
        Assert.Equal("Open the configuration menu.", Message());
        var thumbnails = cm.ObjectsMenuMontage.GetObjectsParent();
        // Three children: the Spacer from AddLibraryMenus, which stays first, and the part's two
        // colour thumbnails. Child 2 is thus the second colour, stored as index 1 of part2.
        Assert.Equal(3, thumbnails.childCount);
        EngineHost.RunFrames(60);
        Assert.Equal("Open the configuration menu.", Message());
        TestScene.Click(thumbnails.GetChild(2).gameObject);
        Assert.True(EngineHost.RunUntil(() => Message() == "Choose the liner.", 300));
        Assert.Equal(1, pool.GetComponent<ObjData>().GetCurrentConfiguration()["part2"]);

        // the other parts the tutorial shows, a second colour picked, then the light settings
        foreach (int part in new[] { 8, 8, 3 })
        {
            // The hand visits parts 8, 8 and 3, where a colour is picked, and then parts 0 and 1,
            // in the order the tutorial gives them.
            Assert.Equal(parts.GetChild(part).position, hand.position);
            ClickAndRun(hand.gameObject);
        }
        Assert.Equal("Pick a material.", Message());
        EngineHost.RunFrames(60);
        // Again child 2 after the spacer, so part3 gets colour index 1.
        TestScene.Click(thumbnails.GetChild(2).gameObject);
        Assert.True(EngineHost.RunUntil(() => Message() == "Close the configuration menu.", 300));
        Assert.Equal(1, pool.GetComponent<ObjData>().GetCurrentConfiguration()["part3"]);
        foreach (int part in new[] { 0, 1 })
        {
            Assert.Equal(parts.GetChild(part).position, hand.position);
            ClickAndRun(hand.gameObject);
        }
        Assert.Equal("You can change these settings at any time.", Message());
        ClickAndRun(canvas.actionButton.gameObject);
        Assert.Equal("Let's continue.", Message());

        // the surface: the designer's surfaces, the pentagon
        EngineHost.SetKey(KeyCode.Escape, true);
        EngineHost.RunFrames(1);
        EngineHost.SetKey(KeyCode.Escape, false);
        EngineHost.RunFrames(30);
        Assert.Equal("Add a ground surface.", Message());
        ClickAndRun(canvas.actionButton.gameObject);
        // Three hand clicks lead to the designer's surfaces. Holder 1 is then the pentagon, after
        // the square.
        for (int i = 0; i < 3; i++)
            ClickAndRun(hand.gameObject);
        EngineHost.RunFrames(30);
        Assert.Equal("Pentagon", cm.ObjectsMenuMontage.GetObjectHolderWithIndex(1).GetComponentInChildren<TMP_Text>().text);
        Assert.Equal("Choose a surface in the library.", Message());
        Assert.Equal(cm.ObjectsMenuMontage.GetObjectHolderWithIndex(1).transform.position, hand.position);
        ClickAndRun(hand.gameObject, 60);
        var designer = GameObject.Find("MainNode").GetComponentInChildren<Function_SurfaceDesigner>();
        Assert.Equal("Place the surface.", Message());
        Assert.False(canvas.actionButton.gameObject.activeSelf);

        // the step waits until the user drags a point of the surface
        var flag = designer.transform.Find("flags").GetChild(0).position;
        var corner = designer.PointsData[0].position;
        // A one-unit drag of the first flag must move the first point by 100 in the designer's
        // point data. Precision 0 compares whole numbers.
        SurfaceTests.Drag(flag, flag + new Vector3(1f, 0f, 0f), true);
        Assert.Equal(100f, Vector2.Distance(corner, designer.PointsData[0].position), 0);
        EngineHost.RunFrames(60);
        Assert.True(canvas.actionButton.gameObject.activeSelf);

        // then until the user adds a point on an edge
        ClickAndRun(canvas.actionButton.gameObject);
        Assert.Equal("Move the points of the surface.", Message());
        ClickAndRun(canvas.actionButton.gameObject);
        var flags = designer.transform.Find("flags");
        // A point on the edge between flags 1 and 2: their midpoint, moved 2% of the way towards
        // the designer's centre so that it lies just inside the edge. Release, press and release
        // there adds a point, which takes the pentagon's five points to six.
        var edge = Vector3.Lerp((flags.GetChild(1).position + flags.GetChild(2).position) / 2, designer.transform.position, 0.02f);
        foreach (var pressed in new[] { false, true, false }) SurfaceTests.Mouse(edge, 0, pressed);
        EngineHost.RunFrames(60);
        Assert.Equal(6, designer.PointsData.Length);
        Assert.True(canvas.actionButton.gameObject.activeSelf);

        // its material, then the confirmation
        var panel = cm.SurfaceDesignerPanel;
        ClickAndRun(canvas.actionButton.gameObject, 60);
        Assert.Equal(panel.MaterialButton.transform.position, hand.position);
        ClickAndRun(hand.gameObject, 60);
        Assert.Equal("Validate the surface.", Message());
        // Surface materials show two thumbnails plus the spacer, so child 2 gives mod.surface
        // index 1.
        Assert.Equal(3, thumbnails.childCount);
        ClickAndRun(thumbnails.GetChild(2).gameObject, 120);
        Assert.Equal(panel.ConfirmButton.transform.position, hand.position);
        ClickAndRun(hand.gameObject, 60);
        Assert.Equal(1, designer.GetComponent<ObjData>().GetCurrentConfiguration()["mod.surface"]);
        // Confirming the surface turns the surface designer UI off.
        Assert.False(Zalnorel.Global.PC.ObjSurfaceDesignerUI.enabled);

        // more objects: the hardscape's furniture, its benches
        Assert.Equal("Add other objects.", Message());
        ClickAndRun(canvas.actionButton.gameObject);
        for (int i = 0; i < 4; i++)
            ClickAndRun(hand.gameObject, 60);
        // With the same spacer first, thumbnail child 1 is the benches holder at index 0.
        Assert.Equal("Benches", cm.ObjectsMenuMontage.GetObjectHolderWithIndex(0).GetComponentInChildren<TMP_Text>().text);
        // (the avatar the open scale menu keeps selected already ends the wait for a new object)
        ClickAndRun(thumbnails.GetChild(1).gameObject, 60);
        var bench = Zalnorel.Global.PC.objObjInteraction.SelectedObject;
        Assert.Equal("Benches", bench.GetComponent<ObjData>().ObjectModel.GetText("en"));
        Assert.Equal("Place it in the scene.", Message());
        ClickAndRun(canvas.actionButton.gameObject, 60);
        Assert.Equal("Choose an object.", Message());
        Assert.Equal(cm.InteractionMenu.GetCloneButton().transform.position, hand.position);
        ClickAndRun(hand.gameObject, 60);
        // The clone adds a second object with the bench's model under MainNode.
        Assert.Equal(2, System.Linq.Enumerable.Count(GameObject.Find("MainNode").GetComponentsInChildren<ObjData>(), d => d.ObjectModel == bench.GetComponent<ObjData>().ObjectModel));
        Assert.Equal("Place it in the scene.", Message());
        ClickAndRun(canvas.actionButton.gameObject, 60);

        // the atmosphere: the time of day, then the orientation
        Assert.Equal("Set the time of day and the orientation.", Message());
        ClickAndRun(canvas.actionButton.gameObject);
        for (int i = 0; i < 3; i++)
            ClickAndRun(hand.gameObject, 60);
        var light = Zalnorel.Global.PC.objLightConfiguration;
        float time = light.LightTime, azimuth = light.LightAzimut;
        Assert.Equal("Open the atmosphere menu.", Message());
        Assert.False(canvas.actionButton.gameObject.activeSelf);
        var slider = cm.ObjectManipulationPanel.SliderController1.GetComponentInChildren<Slider>();
        slider.value = 0.3f;
        // Ninety frames let the light follow the slider. The step then shows its action button
        // again.
        EngineHost.RunFrames(90);
        Assert.NotEqual(time, light.LightTime);
        Assert.True(canvas.actionButton.gameObject.activeSelf);
        ClickAndRun(canvas.actionButton.gameObject, 60);
        ClickAndRun(hand.gameObject, 60);
        Assert.Equal("Change the luminosity.", Message());
        // The same slider object is set again, and this time the asserted change is to the
        // azimuth.
        slider.value = 0.3f;
        EngineHost.RunFrames(90);
        Assert.NotEqual(azimuth, light.LightAzimut);
        ClickAndRun(canvas.actionButton.gameObject, 60);

        // before and after: the objects hidden and shown again
        Assert.Equal("Compare before and after.", Message());
        ClickAndRun(canvas.actionButton.gameObject);
        var showHide = cm.ShowHideObjects;
        var photo = showHide.transform.Find("imageBackground").GetComponent<Image>();
        Assert.Equal(showHide.GetShowHideButton().transform.position, hand.position);
        ClickAndRun(hand.gameObject, 120);
        // With the objects hidden, the photo overlay's fillAmount is 1; showing them again brings
        // it back to 0.
        Assert.Equal(1f, photo.fillAmount, 3);
        Assert.Equal("Show or hide the objects to compare before and after.", Message());
        ClickAndRun(hand.gameObject, 90);
        Assert.Equal(0f, photo.fillAmount, 3);

        // the save: the file menu's Save button, then the explorer's
        Assert.Equal("Save your project.", Message());
        ClickAndRun(canvas.actionButton.gameObject);
        // Three hand clicks reach the file menu's Save, which opens the explorer. The explorer's
        // save button then closes it and ends the tutorial.
        for (int i = 0; i < 3; i++)
            ClickAndRun(hand.gameObject, 60);
        var explorer = ModalsManager.Instance.ExplorerWindow;
        Assert.True(explorer.gameObject.activeInHierarchy);
        ClickAndRun(explorer.GetSaveButton().gameObject, 60);
        Assert.False(explorer.gameObject.activeInHierarchy);
        Assert.Equal("The tutorial is over. Enjoy!", Message());

        // the end: the montage saved as the tutorial's file and opened again, with the pool, the surface and the benches
        EngineHost.RegisterScene(RentaRa.StaticStrings.SceneNames.Montage, MontageTests.BuildMontageScene);
        // The montage scene builder was registered just before this last click, which saves the
        // montage and loads that scene.
        TestScene.Click(canvas.actionButton.gameObject);
        Assert.True(EngineHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == RentaRa.StaticStrings.SceneNames.Montage
            && GameManager.Instance.appState == AppState.Montage, 300));
        Assert.True(EngineHost.RunUntil(() => !Zalnorel.Global.PC.objMontage.IsLoadingObjects, 300));
        EngineHost.RunFrames(30);
        Assert.True(File.Exists(RentaRa.StaticStrings.saveFolderPath + "TutorialSaveFile.cub"));
        // The reloaded montage holds, in this order, the pool, the pentagon surface and the two
        // benches.
        Assert.Equal(new[] { "Covered pool", "Pentagon", "Benches", "Benches" },
            System.Linq.Enumerable.Select(GameObject.Find("MainNode").GetComponentsInChildren<ObjData>(), d => d.ObjectModel.GetText("en")));
        File.Delete(RentaRa.StaticStrings.saveFolderPath + "TutorialSaveFile.cub"); // the save folder is shared with other tests
    }

    /// <summary>
    /// Projects a point half a world unit above the object's pivot to the screen. Converting to
    /// Vector2 drops the depth from WorldToScreenPoint's result.
    /// </summary>
    static Vector2 OnScreen(Transform t) => Camera.main.WorldToScreenPoint(t.position + Vector3.up * 0.5f);

    /// <summary>A press of the mouse button at from, the pointer moved to to over ten frames, and the release.</summary>
    static void Drag(int button, Vector2 from, Vector2 to)
    {
        // Twelve frames in all: the press frame, ten moves whose last one is exactly at to (k/10
        // reaches 1), and the release frame. button is 0 for left and 1 for right.
        EngineHost.SetMousePosition(from);
        EngineHost.SetMouseButton(button, true);
        EngineHost.RunFrames(1);
        for (int k = 1; k <= 10; k++)
        {
            EngineHost.SetMousePosition(Vector2.Lerp(from, to, k / 10f));
            EngineHost.RunFrames(1);
        }
        EngineHost.SetMouseButton(button, false);
        EngineHost.RunFrames(1);
    }
}
