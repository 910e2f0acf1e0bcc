using System;
using System.IO;
using System.Reflection;
using TMPro;
using RentaRa;
using RentaRa.Managers;
using RentaRa.UI.Montage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalnorel.Global;

public class MontageTests : IDisposable
{
    /// <summary>The save folder and the autosave file are the application's (fixed at first use): leave them as found.</summary>
    public void Dispose()
    {
        File.Delete(StaticStrings.saveFolderPath + "Garden.cub");
        File.Delete(StaticStrings.autoSaveFilePath);
    }

    /// <summary>The persistent GameManager (the activation scene's), with its loading indicator and library manager.</summary>
    private static GameManager BuildGameManager()
    {
        var go = new GameObject("GameManager");
        go.SetActive(false);
        var gm = go.AddComponent<GameManager>();
        var indicator = new GameObject("LoadingIndicator");
        indicator.transform.SetParent(go.transform);
        TestScene.Set(gm, "loadingIndicator", indicator);
        TestScene.Set(gm, "objLibManager", go.AddComponent<ObjLibManager>());
        TestScene.Set(gm, "libraryLoaderManager", go.AddComponent<LibraryLoaderManager>());
        go.SetActive(true);
        return gm;
    }

    /// <summary>The Montage scene's objects, as its scene file holds them.</summary>
    private static void BuildMontageScene()
    {
        var main = new GameObject("MainWithLibs");
        var scene = new GameObject("MainScene", typeof(PleaseWaitUI)) { tag = "MainScene" };
        scene.transform.SetParent(main.transform);
        var pivot = new GameObject("camPivot");
        pivot.transform.SetParent(scene.transform);
        var cam = new GameObject("mainCam", typeof(Camera), typeof(MainCamManager)) { tag = "MainCamera" };
        cam.transform.SetParent(pivot.transform);
        var effects = new GameObject("lightEffects");
        effects.transform.SetParent(scene.transform);
        new GameObject("floorShadows").transform.SetParent(effects.transform);
        new GameObject("SpecLight", typeof(Light));
        new GameObject("MainNode");

        var canvas = TestScene.Canvas();
        TestScene.UI("backgroundImage", canvas, width: 1920, height: 1080, components: new[] { typeof(RawImage), typeof(BgImgManager) });

        var montageUi = TestScene.UI("CanvasMontage", canvas, width: 1920, height: 1080);
        montageUi.SetActive(false);
        var cm = montageUi.AddComponent<CanvasMontage>();
        TestScene.Set(cm, "canvas", canvas.GetComponent<Canvas>());
        TestScene.Set(cm, "uiBlockerObject", TestScene.UI("UiBlocker", montageUi.transform));
        var autoSave = TestScene.UI("AutoSaveIndicator", montageUi.transform);
        autoSave.SetActive(false);
        TestScene.Set(cm, "autoSaveIndicator", autoSave);
        TestScene.Set(cm, "buttonsHolder", montageUi.AddComponent<CanvasGroup>());
        int i = 0;
        foreach (var button in new[] { "helpButton", "saveButton", "dayNightButton", "rightMenuButton", "leftMenuButton", "mode2DButton" })
            TestScene.Set(cm, button, TestScene.UI(button, montageUi.transform, 900, 500 - 60 * i++, 50, 50, typeof(Image), typeof(Button)).GetComponent<Button>());
        TestScene.Set(cm, "dayNightImage", cm.transform.Find("dayNightButton").GetComponent<Image>());

        BuildRightMenu(montageUi.transform, cm);
        var loupe = new GameObject("LoupeCam", typeof(Camera));
        TestScene.Set(loupe.AddComponent<CamLoupeUpdater>(), "_loupeCamera", loupe.GetComponent<Camera>());
        new GameObject("_avatar", typeof(Avatar));
        new GameObject("Grid", typeof(GridControl));
        new GameObject("Interaction", typeof(ObjInteraction));
        var designer = new GameObject("SurfaceDesigner");
        designer.SetActive(false);
        designer.AddComponent<SurfaceDesignerUI>().enabled = false;
        designer.SetActive(true);

        var montage = new GameObject("Montage");
        montage.SetActive(false);
        montage.AddComponent<MontageController>();
        montage.AddComponent<MemoryController>();
        montage.AddComponent<SceneControl>();
        montage.AddComponent<LightConfiguration>();
        montage.AddComponent<GUIMenuMain>();
        montage.AddComponent<ObjInstanciation>();
        montage.AddComponent<MontageManager>();
        montageUi.SetActive(true);
        montage.SetActive(true);
    }

    /// <summary>The right menu with its 3D and file side menus, and the sliders panel they drive.</summary>
    private static void BuildRightMenu(Transform ui, CanvasMontage cm)
    {
        var right = TestScene.UI("RightMenu", ui, 500, 0, 300, 600);
        var holder = right.AddComponent<RightMenuHolderMontage>();
        Fill(holder);
        holder.threeDSideMenu = AddSideMenu<SideMenu3D>(right.transform, "3DMenu");
        holder.fileSideMenu = AddSideMenu<SideMenuFile>(right.transform, "FileMenu");
        holder.AtmosphereSideMenu = AddSideMenu<SideMenuAtmosphere>(right.transform, "AtmosphereMenu");
        TestScene.Set(holder, "retouchingSideMenu", AddSideMenu<SideMenuRetouching>(right.transform, "RetouchingMenu"));
        TestScene.Set(holder, "photoSideMenu", AddSideMenu<SideMenuPhoto>(right.transform, "PhotoMenu"));
        TestScene.Set(cm, "rightMenuHolderMontage", holder);
        TestScene.Set(cm, "showHideObjects", AddSideMenu<ShowHideObjects>(ui, "ShowHideObjects"));

        var panel = TestScene.UI("ObjectManipulationPanel", ui, 0, -400, 800, 200);
        panel.SetActive(false);
        var omp = panel.AddComponent<ObjectManipulationPanel>();
        for (int n = 1; n <= 3; n++)
        {
            var sc = TestScene.UI("Slider" + n, panel.transform, 0, 60 - 50 * n, 600, 40).AddComponent<SliderController>();
            Fill(sc);
            foreach (var arrow in new[] { "leftButton", "rightButton" })
                ((Button)typeof(SliderController).GetField(arrow, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sc)).gameObject.AddComponent<ArrowSliderButton>();
            TestScene.Set(omp, "sliderController" + n, sc);
        }
        Fill(omp);
        panel.SetActive(true);
        TestScene.Set(cm, "objectManipulationPanel", omp);
    }

    private static T AddSideMenu<T>(Transform parent, string name) where T : Component
    {
        var go = TestScene.UI(name, parent, 0, 0, 300, 400);
        go.SetActive(false);
        var menu = go.AddComponent<T>();
        Fill(menu);
        go.SetActive(true);
        return menu;
    }

    /// <summary>Gives each empty UI field of a component (buttons, texts, slider, canvas group...) its own object, as the prefab does.</summary>
    internal static void Fill(Component c)
    {
        for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.GetValue(c) is object v && !(v is UnityEngine.Object o && o == null)) continue;
                var ft = f.FieldType;
                object value = null;
                if (ft == typeof(RentaRa.Scriptables.UISettings)) value = new RentaRa.Scriptables.UISettings();
                else if (ft == typeof(CanvasGroup)) value = c.gameObject.GetComponent<CanvasGroup>() ?? c.gameObject.AddComponent<CanvasGroup>();
                else if (ft == typeof(LayoutElement)) value = c.gameObject.GetComponent<LayoutElement>() ?? c.gameObject.AddComponent<LayoutElement>();
                else if (ft == typeof(RectTransform)) value = c.transform;
                else if (ft == typeof(Button)) value = TestScene.UI(f.Name, c.transform, 0, 0, 40, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
                else if (ft == typeof(Slider)) value = TestScene.UI(f.Name, c.transform, 0, 0, 300, 20, typeof(Slider)).GetComponent<Slider>();
                else if (ft == typeof(TMP_Text)) value = TestScene.UI(f.Name, c.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
                else if (ft == typeof(Image) || ft == typeof(AspectRatioFitter)) value = TestScene.UI(f.Name, c.transform, components: ft).GetComponent(ft);
                else if (ft == typeof(GameObject)) value = TestScene.UI(f.Name, c.transform);
                if (value != null) f.SetValue(c, value);
            }
    }

    private static Texture2D Photo(int width, int height)
    {
        var tex = new Texture2D(width, height);
        var pixels = new Color[width * height];
        for (int p = 0; p < pixels.Length; p++) pixels[p] = new Color(0.2f, 0.5f, 0.8f, 1f);
        tex.SetPixels(pixels);
        tex.Apply();
        return tex;
    }

    /// <summary>A montage saved as "Garden" (photo, calibration, lights), then opened as the project browser does.</summary>
    private static void SaveAndOpenGarden()
    {
        TestScene.Load(() => BuildGameManager());
        EngineHost.RegisterScene(StaticStrings.SceneNames.Montage, BuildMontageScene);
        TestScene.Reload(BuildMontageScene);

        MontageController.sm.SetBackground(Photo(64, 48), false, "/photos/garden.jpg");
        PC.objSceneControl.SetTiltAbsolute(12f);
        PC.objSceneControl.SetPerspectiveAbsolute(55f);
        PC.objLightConfiguration.ChangeLightTimeAbsolute(30f);
        PC.objLightConfiguration.ChangeAzimutAbsolute(200f);
        PC.objMontage.GetSM().DayNightMode = DayNightModeEnum.ModelsNightOnly;

        PC.objMontage.StartCoroutine(PC.objMontage.SaveInGame("Garden"));
        EngineHost.RunFrames(3);
        Assert.True(File.Exists(StaticStrings.saveFolderPath + "Garden.cub"));

        GameManager.Instance.LoadSavedCubFileFromPath("Garden", false, false);
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.appState == AppState.Montage, 200));
    }

    [Fact]
    public void SaveInGame_ThenOpenFromTheBrowser_RestoresPhotoCalibrationAndLights()
    {
        SaveAndOpenGarden();

        Assert.Equal(64, MontageController.sm.Background.width);
        Assert.Equal(12f, PC.objSceneControl.GetTilt(), 3);
        Assert.Equal(55f, PC.objSceneControl.GetPerspective(), 3);
        Assert.Equal(30f, PC.objLightConfiguration.LightTime, 3);
        Assert.Equal(200f, PC.objLightConfiguration.LightAzimut, 3);
        Assert.Equal(DayNightModeEnum.ModelsNightOnly, PC.objMontage.GetSM().DayNightMode);
        Assert.Equal(StaticStrings.saveFolderPath + "Garden.cub", PC.objMontage.m_quicksave_project);
        Assert.True(PC.objGUIMenuMain.IsStarted);
    }

    [Fact]
    public void OpenMissingProject_LeavesTheEmptyMontage()
    {
        TestScene.Load(() => BuildGameManager());
        EngineHost.RegisterScene(StaticStrings.SceneNames.Montage, BuildMontageScene);

        GameManager.Instance.LoadSavedCubFileFromPath("NoSuchProject", false, false);
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.appState == AppState.Montage, 200));

        Assert.False(MontageController.sm.HasBackground);
        Assert.Equal("", PC.objMontage.m_quicksave_project);
        Assert.False(PC.objMontage.IsLoadingObjects);
    }

    [Fact]
    public void DayNightButton_CyclesDayModelsNightNight_AndTheLightsFollow()
    {
        SaveAndOpenGarden();
        var button = GameObject.Find("dayNightButton");

        TestScene.Click(button);
        Assert.Equal(DayNightModeEnum.Night, PC.objMontage.GetSM().DayNightMode);
        Assert.Equal(DayNightModeEnum.Night, PC.objLightConfiguration.DayNightMode);
        Assert.True(PC.objMontage.GetSM().NightMode);

        TestScene.Click(button);
        Assert.Equal(DayNightModeEnum.Day, PC.objMontage.GetSM().DayNightMode);
        Assert.Equal(DayNightModeEnum.Day, PC.objLightConfiguration.DayNightMode);
    }

    [Fact]
    public void Autosave_RunsEveryIntervalInTheMontage_ButNotWhileAModalIsOpen()
    {
        SaveAndOpenGarden();
        var modals = new GameObject("ModalsManager");
        modals.SetActive(false);
        var manager = modals.AddComponent<RentaRa.UI.ModalsManager>();
        var explorer = new GameObject("Explorer");
        explorer.SetActive(false);
        TestScene.Set(manager, "explorerModal", explorer.AddComponent<RentaRa.UI.ExplorerWindow>());
        var settings = new GameObject("Settings");
        settings.SetActive(false);
        TestScene.Set(manager, "settingsModal", settings.AddComponent<RentaRa.UI.SettingsModal>());
        var photos = new GameObject("Photos");
        photos.SetActive(false);
        TestScene.Set(manager, "pickLibraryPhotoModal", photos.AddComponent<RentaRa.UI.PickLibraryPhotoModal>());
        modals.SetActive(true);
        File.Delete(StaticStrings.autoSaveFilePath);
        GameManager.Instance.minutesToCallAutoSave = 1f;
        EngineHost.FrameTime = 1f;
        try
        {
            explorer.SetActive(true);
            EngineHost.RunFrames(90);
            Assert.False(File.Exists(StaticStrings.autoSaveFilePath));

            explorer.SetActive(false);
            EngineHost.RunFrames(1);
            Assert.True(PC.objMontage.GetComponent<MontageManager>().CanvasMontage.AutoSaveIndicator.activeSelf);
            EngineHost.RunFrames(3);
            Assert.True(File.Exists(StaticStrings.autoSaveFilePath));
        }
        finally
        {
            EngineHost.FrameTime = 1f / 60f;
        }
    }

    [Fact]
    public void LibraryPhoto_SetsTheBackgroundAndAppliesItsConfiguration()
    {
        TestScene.Load(() => BuildGameManager());
        var configs = Path.Combine(TestScene.DataPath, "Resources", "phototheque", "configs");
        Directory.CreateDirectory(configs);
        File.WriteAllText(Path.Combine(configs, "terrace.txt"), "Inclinaison=14\nPerspective=60\nHeure=20\nOrientation=90\n");
        TestScene.Reload(BuildMontageScene);
        var photo = Photo(32, 24);
        photo.name = "terrace";

        GameManager.Instance.LoadMontageSceneWithBgTexture(photo);
        EngineHost.RunFrames(2);

        Assert.Same(photo, MontageController.sm.Background);
        Assert.True(MontageController.sm.IsPresetPhoto);
        Assert.True(PC.objGUIMenuMain.bpresetPhoto);
        Assert.Equal(14f, PC.objSceneControl.GetTilt(), 3);
        Assert.Equal(60f, PC.objSceneControl.GetPerspective(), 3);
        Assert.Equal(20f, PC.objLightConfiguration.LightTime, 3);
        Assert.Equal(90f, PC.objLightConfiguration.LightAzimut, 3);
        Assert.Equal(AppState.Montage, GameManager.Instance.appState);
    }

    [Fact]
    public void UserPicture_IsDownsizedAndOpensTheTiltSettings_WhoseSliderTiltsTheScene()
    {
        TestScene.Load(() => BuildGameManager());
        EngineHost.RegisterScene(StaticStrings.SceneNames.Montage, BuildMontageScene);
        string file = Path.Combine(TestScene.DataPath, "garden.png");
        File.WriteAllBytes(file, Photo(2000, 1000).EncodeToPNG());

        GameManager.Instance.LoadMontageSceneFromPath(file);
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.appState == AppState.Montage, 200));
        EngineHost.RunFrames(30);

        Assert.Equal(1920, MontageController.sm.Background.width);
        Assert.Equal(960, MontageController.sm.Background.height);
        var holder = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage;
        Assert.Equal(RightMenuMontageActions.Tilt, holder.rightMenuMontageActions);
        Assert.True(holder.threeDSideMenu.MenuOpened);

        var tilt = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController2;
        tilt.SliderValue = 0.5f;
        EngineHost.RunFrames(2);
        Assert.Equal(40f, PC.objSceneControl.GetTilt(), 2);
    }

    [Fact]
    public void QuickSaveButton_ShownForAnOpenedProject_WritesItOverTheProjectFile()
    {
        SaveAndOpenGarden();
        var save = GameObject.Find("saveButton");
        Assert.True(save.activeSelf);

        PC.objSceneControl.SetTiltAbsolute(25f);
        TestScene.Click(save);
        EngineHost.RunFrames(2);
        PC.objSceneControl.SetTiltAbsolute(0f);

        GameManager.Instance.LoadSavedCubFileFromPath(StaticStrings.saveFolderPath + "Garden.cub", true, false);
        EngineHost.RunFrames(60);
        Assert.Equal(25f, PC.objSceneControl.GetTilt(), 3);
    }

    /// <summary>The shipped sample library, loaded as the main menu does; its sun lounger.</summary>
    private static OSLibObject LoadSampleLibrary()
    {
        var loader = GameManager.Instance.GetComponent<LibraryLoaderManager>();
        loader.LoadLibraries();
        Assert.True(EngineHost.RunUntil(() => !loader.IsLoading, 50));
        return GameManager.Instance.ObjLibManager.objDictionary["lounger"];
    }

    [Fact]
    public void AddObject_FromTheLibrary_PlacesItUnderMainNodeWithItsData_Selected()
    {
        TestScene.Load(() => BuildGameManager());
        TestScene.Reload(BuildMontageScene);
        var lounger = LoadSampleLibrary();
        Assert.NotNull(lounger.GetThumbnail());

        PC.objObjInstanciation.AddObject(lounger);
        EngineHost.RunFrames(30);

        var mainNode = GameObject.Find("MainNode").transform;
        Assert.Equal(1, mainNode.childCount);
        var placed = mainNode.GetChild(0).gameObject;
        Assert.Same(lounger, placed.GetComponent<ObjData>().ObjectModel);
        Assert.NotNull(placed.GetComponent<ObjBehav>());
        Assert.Same(placed, PC.objObjInteraction.SelectedObject);
        Assert.Single(PC.objObjInstanciation.GetInstantiatedObjects());
    }

    [Fact]
    public void SaveInGame_WithAPlacedObject_ReopensWithTheObject()
    {
        TestScene.Load(() => BuildGameManager());
        EngineHost.RegisterScene(StaticStrings.SceneNames.Montage, BuildMontageScene);
        TestScene.Reload(BuildMontageScene);
        var lounger = LoadSampleLibrary();
        PC.objObjInstanciation.AddObject(lounger);
        EngineHost.RunFrames(30);

        PC.objMontage.StartCoroutine(PC.objMontage.SaveInGame("Garden"));
        EngineHost.RunFrames(3);
        GameManager.Instance.LoadSavedCubFileFromPath("Garden", false, false);
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.appState == AppState.Montage, 200));
        Assert.True(EngineHost.RunUntil(() => !PC.objMontage.IsLoadingObjects, 200));

        var mainNode = GameObject.Find("MainNode").transform;
        Assert.Equal(1, mainNode.childCount);
        Assert.Same(lounger, mainNode.GetChild(0).GetComponent<ObjData>().ObjectModel);
    }
}
