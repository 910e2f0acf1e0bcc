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

public class AppShellTests
{
    CompanyInfoInputs company;
    TMP_InputField clientName, city;
    TMP_Text intro;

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
        intro = TestScene.UI("IntroPdf", panel.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        TestScene.Set(company, "introPdfText", intro);
        clientName = panel.transform.Find("clientNameIF").GetComponent<TMP_InputField>();
        city = panel.transform.Find("cityIF").GetComponent<TMP_InputField>();
    }

    [Fact]
    public void CompanyInfo_EditedFieldsAreKeptAndShownInThePdfIntro()
    {
        TestScene.Load(BuildCompanyPanel);

        clientName.TypeText("Piscines Azur\n");
        city.TypeText("Nice\n");

        Assert.Equal("Piscines Azur", PlayerPrefs.GetString("SaveCompanyKeySaveID2clientNameIF"));
        Assert.Equal("<b>Piscines Azur</b>\n, \n Nice\n", intro.text);

        TestScene.Reload(BuildCompanyPanel);
        Assert.Equal("Piscines Azur", clientName.text);
        Assert.Equal("<b>Piscines Azur</b>\n, \n Nice\n", intro.text);
    }

    [Fact]
    public void YesNoModal_YesRunsItsActionAndClosesTheModal()
    {
        YesNoModal modal = null;
        Button yes = null;
        TestScene.Load(() =>
        {
            var canvas = TestScene.Canvas();
            var go = TestScene.UI("YesNoModal", canvas, width: 600, height: 400, components: typeof(CanvasGroup));
            go.SetActive(false);
            modal = go.AddComponent<YesNoModal>();
            var content = TestScene.UI("Content", go.transform, width: 500, height: 300);
            TestScene.Set(modal, "uISettings", new UISettings());
            TestScene.Set(modal, "canvasGroup", go.GetComponent<CanvasGroup>());
            TestScene.Set(modal, "contentHolder", content.transform);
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

        modal.ShowYesNoModal("Quit", "Leave the montage?", () => yesDone = true, () => noDone = true);
        EngineHost.RunFrames(30);
        Assert.True(modal.IsOpened);
        Assert.Equal(1f, modal.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(216f, modal.transform.Find("Content").GetComponent<LayoutElement>().minHeight);

        TestScene.Click(yes.gameObject);
        EngineHost.RunFrames(30);

        Assert.True(yesDone);
        Assert.False(noDone);
        Assert.False(modal.IsOpened);
    }
    static GameManager BuildGameManager()
    {
        var go = new GameObject("GameManager");
        go.SetActive(false);
        var manager = go.AddComponent<GameManager>();
        TestScene.Set(manager, "objLibManager", go.AddComponent<ObjLibManager>());
        go.SetActive(true);
        return manager;
    }

    static Toggle LanguageToggle(object panel, string field, Transform parent, float y)
    {
        var toggle = TestScene.UI(field, parent, 0, y, 200, 40, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
        TestScene.Set(panel, field, toggle);
        return toggle;
    }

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
            pools.AddText("en", "Pools", true);
            pools.AddText("fr", "Piscines");
            library.AddCategory(pools);
            manager.ObjLibManager.SetLibraries(new List<OSLib> { library });
            var canvas = TestScene.Canvas();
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
        panel.OnContinuePressed += () => continued = true;
        Assert.Equal("Pools", GameManager.Instance.ObjLibManager.libRootItems[0].Name);

        TestScene.Click(french.gameObject);
        TestScene.Click(next.gameObject);
        EngineHost.RunFrames(30);

        Assert.Equal("fr", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("fr", PlayerPrefs.GetString("language"));
        Assert.Equal("fr", PlayerPrefs.GetString("languageSaveId"));
        Assert.Equal("Hauteur", TextManager.GetText("GUIMenuRight.Height"));
        Assert.Equal("Piscines", GameManager.Instance.ObjLibManager.libRootItems[0].Name);
        Assert.True(continued);
        Assert.False(panel.gameObject.activeSelf);
    }
    static ConfirmCancelModal BuildConfirmCancelModal(Transform canvas)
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

    [Fact]
    public void ModalsManager_YesNoCancelGoesToTheConfirmModalInTheUsersLanguage()
    {
        ConfirmCancelModal modal = null;
        TestScene.Load(() =>
        {
            PlayerPrefs.SetString("languageSaveId", "fr");
            BuildGameManager();
            var canvas = TestScene.Canvas();
            var manager = new GameObject("ModalsManager").AddComponent<ModalsManager>();
            modal = BuildConfirmCancelModal(canvas);
            TestScene.Set(manager, "confirmCancelModal", modal);
        });
        string chosen = null;

        ModalsManager.Instance.ShowYesNoCancelModal("Quitter", "Enregistrer le projet ?", () => chosen = "yes", () => chosen = "no", () => chosen = "cancel");
        EngineHost.RunFrames(2);
        Assert.True(modal.gameObject.activeSelf);
        var texts = new[] { "first", "second", "third" };
        Assert.Equal(new[] { "Oui", "Non", "Annuler" }, System.Array.ConvertAll(texts, n => modal.transform.Find(n + "/Text").GetComponent<TMP_Text>().text));
        Assert.Equal("Enregistrer le projet ?", modal.transform.Find("Info").GetComponent<TMP_Text>().text);

        TestScene.Click(modal.transform.Find("third").gameObject);
        EngineHost.RunFrames(2);

        Assert.Equal("cancel", chosen);
        Assert.False(modal.gameObject.activeSelf);
    }
    static int cell;

    // A UI object in its own place of a grid over the screen, so that clicks reach it alone.
    static GameObject Cell(string name, Transform parent, params Type[] components)
    {
        int n = cell++ % 120;
        return TestScene.UI(name, parent, -880 + n % 14 * 125, 480 - n / 14 * 55, 100, 40, components);
    }

    // Creates the inspector objects a settings component refers to, as the prefab holds them.
    static T Fill<T>(T target) where T : Component
    {
        for (var type = target.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (f.GetValue(target) != null && !(f.GetValue(target) is UnityEngine.Object o && !o)) continue;
                var parent = target.transform;
                object value = null;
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
                else if (f.FieldType == typeof(RawImage)) value = Cell(f.Name, parent, typeof(RawImage)).GetComponent<RawImage>();
                else if (f.FieldType == typeof(AspectRatioFitter)) value = parent.gameObject.AddComponent<AspectRatioFitter>();
                else if (f.FieldType == typeof(ExplorerSaveItem)) value = Fill(Cell(f.Name, parent, typeof(ExplorerSaveItem)).GetComponent<ExplorerSaveItem>());
                if (value != null) f.SetValue(target, value);
            }
        return target;
    }

    static void BuildSettingsScene()
    {
        BuildGameManager();
        var canvas = TestScene.Canvas();
        var manager = new GameObject("ModalsManager").AddComponent<ModalsManager>();
        var go = TestScene.UI("SettingsModal", canvas, 0, 0, 1900, 1060);
        go.SetActive(false);
        var modal = go.AddComponent<SettingsModal>();
        foreach (var (tab, type) in new[] { ("display", typeof(DisplaySettingsContent)), ("graphics", typeof(GraphicsSettingsContent)),
            ("language", typeof(LanguageSettingsContent)), ("audio", typeof(AudioSettingsContent)), ("general", typeof(GeneralSettingsContent)) })
            TestScene.Set(modal, tab + "Content", Fill((Component)TestScene.UI(tab, go.transform, 0, 0, 1900, 1060).AddComponent(type)));
        Fill(modal);
        TestScene.Set(manager, "settingsModal", modal);
    }

    static Button Arrow(string tab, string selection, string side) =>
        ModalsManager.Instance.SettingsModal.transform.Find(tab + "/" + selection + "/" + side).GetComponent<Button>();

    [Fact]
    public void Settings_ChosenDisplayAndAutosaveAreStoredAndAppliedAtTheNextStart()
    {
        TestScene.Load(BuildSettingsScene);
        ModalsManager.Instance.SettingsModal.ApplySettings();
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);

        ModalsManager.Instance.ShowModalType(ModalType.SettingsModal);
        EngineHost.RunFrames(30);
        TestScene.Click(Arrow("display", "screenModeSelection", "Left").gameObject);
        TestScene.Click(ModalsManager.Instance.SettingsModal.transform.Find("display/applyButton").gameObject);
        TestScene.Click(ModalsManager.Instance.SettingsModal.transform.Find("generalToggle").gameObject);
        TestScene.Click(Arrow("general", "autoSaveIntervalSelection", "Right").gameObject);

        Assert.Equal(FullScreenMode.MaximizedWindow, Screen.fullScreenMode);
        Assert.Equal("10 mn", ModalsManager.Instance.SettingsModal.transform.Find("general/autoSaveIntervalSelection/Value").GetComponent<TMP_Text>().text);
        Assert.Equal(10f, GameManager.Instance.minutesToCallAutoSave);

        // next start of the application
        UnityEngine.Object.DestroyImmediate(GameManager.Instance.gameObject);
        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        TestScene.Reload(BuildSettingsScene);
        ModalsManager.Instance.SettingsModal.ApplySettings();

        Assert.Equal(FullScreenMode.MaximizedWindow, Screen.fullScreenMode);
        Assert.Equal(10f, GameManager.Instance.minutesToCallAutoSave);
    }
    static void WriteCub(string name, DateTime lastWrite)
    {
        // the save folder the application names (fixed at its first use, as persistentDataPath is in a player)
        Directory.CreateDirectory(RentaRa.StaticStrings.saveFolderPath);
        var path = RentaRa.StaticStrings.saveFolderPath + name + ".cub";
        var thumbnail = new Texture2D(320, 180);
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write("2.9.5");
            writer.Write("");
            new ContextDataModel { m_thumbnail = thumbnail, m_project = name }.SaveContextDataModel(writer);
        }
        File.SetLastWriteTime(path, lastWrite);
    }

    static void BuildExplorerScene()
    {
        BuildGameManager();
        var canvas = TestScene.Canvas();
        var manager = new GameObject("ModalsManager").AddComponent<ModalsManager>();
        TestScene.Set(manager, "confirmCancelModal", BuildConfirmCancelModal(canvas));
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var row = Fill(TestScene.UI("ExplorerSaveItem", prefabs.transform, 0, 0, 600, 100, typeof(ExplorerSaveItem)).GetComponent<ExplorerSaveItem>());
        var go = TestScene.UI("ExplorerWindow", canvas, 0, 0, 1900, 1060);
        go.SetActive(false);
        var window = go.AddComponent<ExplorerWindow>();
        TestScene.Set(window, "explorerSaveItemPrefab", row);
        TestScene.Set(window, "explorerSpawnParent", TestScene.UI("Rows", go.transform, 0, -200, 600, 100).transform);
        Fill(window);
        TestScene.Set(manager, "explorerModal", window);
    }

    [Fact]
    public void Explorer_ListsSavedProjectsNewestFirstAndDeletesAfterConfirm()
    {
        TestScene.Load(() => { });
        WriteCub("Garden", new DateTime(2026, 5, 1, 10, 30, 0));
        WriteCub("Terrace", new DateTime(2026, 6, 2, 18, 5, 0));
        TestScene.Reload(BuildExplorerScene);

        ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.Load);
        var rows = ModalsManager.Instance.ExplorerWindow.transform.Find("Rows");
        EngineHost.RunUntil(() => rows.childCount == 2 && rows.GetChild(0).Find("nameText").GetComponent<TMP_Text>().text != ""
            && rows.GetChild(1).Find("nameText").GetComponent<TMP_Text>().text != "", 300);
        EngineHost.RunFrames(30);

        Assert.Equal("Terrace", rows.GetChild(0).Find("nameText").GetComponent<TMP_Text>().text);
        Assert.Equal("Garden", rows.GetChild(1).Find("nameText").GetComponent<TMP_Text>().text);
        Assert.Equal("01-05-2026\n10:30", rows.GetChild(1).Find("dateText").GetComponent<TMP_Text>().text);
        Assert.Equal(320, rows.GetChild(1).Find("iconImage").GetComponent<RawImage>().texture.width);

        TestScene.Click(rows.GetChild(1).Find("deleteButton").gameObject);
        var confirm = UnityEngine.Object.FindObjectOfType<ConfirmCancelModal>();
        Assert.Contains("'Garden'", confirm.transform.Find("Info").GetComponent<TMP_Text>().text);
        TestScene.Click(confirm.transform.Find("first").gameObject);
        EngineHost.RunFrames(2);

        Assert.False(File.Exists(RentaRa.StaticStrings.saveFolderPath + "Garden.cub"));
        Assert.True(File.Exists(RentaRa.StaticStrings.saveFolderPath + "Terrace.cub"));
        Assert.Equal(1, rows.childCount);
    }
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
            user = Fill(TestScene.UI("UserInfo", canvas, 0, 0, 1900, 1060, typeof(UserInfo)).GetComponent<UserInfo>());
            logo = Fill(TestScene.UI("LogoInfo", canvas, 0, 0, 1900, 1060, typeof(LogoInfo)).GetComponent<LogoInfo>());
            address = Cell("AddressMirror", canvas, typeof(TextMeshProUGUI), typeof(SetUserInfoText)).GetComponent<TMP_Text>();
            logoCaption = Cell("LogoCaption", canvas, typeof(Text), typeof(SetLogoInfoText)).GetComponent<Text>();
        });
        TMP_InputField Field(string name) => user.transform.Find(name).GetComponent<TMP_InputField>();

        Field("clientNameIF").TypeText("Martin\n");
        Field("houseNumberIF").TypeText("12\n");
        Field("streetNameIF").TypeText("rue des Pins\n");
        Field("postalCodeIF").TypeText("06000\n");
        Field("cityNameIF").TypeText("Nice\n");
        logo.transform.Find("logoIF").GetComponent<InputField>().TypeText("Piscines Azur\n");

        Assert.Equal("//\n\nMartin\n12 rue des Pins\n06000 Nice", address.text);
        Assert.Equal("Piscines Azur", logoCaption.text);

        user.Save();
        logo.Save();
        user.Clear();
        logo.Clear();
        Assert.Equal("", Field("clientNameIF").text);
        Assert.Equal("", logoCaption.text);
        user.Load();
        logo.Load();

        Assert.Equal("Martin", Field("clientNameIF").text);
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
}
