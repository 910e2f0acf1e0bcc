/*
 * Builds the Montage scene and its menus in code, one object at a time, then drives it through
 * frames, pointer moves, keys and clicks. The tests cover saving and reopening, camera
 * calibration, lighting, placing and editing objects, and the pool designer. Each builder follows
 * the scene file or a prefab: it creates GameObjects, usually adds components while the object is
 * inactive, sets their fields by name, and lets Fill give every remaining empty UI field its own
 * object. A setup starts with TestScene.Load of the GameManager and then reloads or registers the
 * Montage builder; SaveAndOpenGarden, MontageWithLoungers and PlacedWithMenus wrap these steps.
 * The save folder and autosave file are shared with the application, so Dispose deletes what the
 * tests write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using RentaRa;
using RentaRa.Managers;
using RentaRa.UI.Montage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalnorel.Global;

/// <summary>
/// xUnit creates a new instance for each test and calls Dispose after it, so the three files are
/// deleted after every test, whether it passed or failed.
/// </summary>
public class MontageTests : IDisposable
{
    /// <summary>The save folder and the autosave file are the application's (fixed at first use): leave them as found.</summary>
    public void Dispose()
    {
        // File.Delete raises no error for a missing file in an existing folder, so tests that
        // never saved also pass through here.
        File.Delete(StaticStrings.saveFolderPath + "Garden.cub");
        File.Delete(StaticStrings.autoSaveFilePath);
        File.Delete(StaticStrings.customPoolSaveFilePath + "Lagoon.bin");
    }

    /// <summary>The persistent GameManager (the activation scene's), with its loading indicator and library manager.</summary>
    internal static GameManager BuildGameManager()
    {
        // The object stays inactive while components are added and fields are set, so Unity runs
        // GameManager's Awake and OnEnable only at SetActive(true), after the indicator and both
        // managers are in place.
        var go = new GameObject("GameManager");
        go.SetActive(false);
        var gm = go.AddComponent<GameManager>();
        var indicator = new GameObject("LoadingIndicator");
        indicator.transform.SetParent(go.transform);
        TestScene.Set(gm, "loadingIndicator", indicator);
        // Both managers sit on the GameManager's own object; LoadSampleLibrary later reaches the
        // loader through GetComponent on GameManager.Instance.
        TestScene.Set(gm, "objLibManager", go.AddComponent<ObjLibManager>());
        TestScene.Set(gm, "libraryLoaderManager", go.AddComponent<LibraryLoaderManager>());
        go.SetActive(true);
        return gm;
    }

    /// <summary>The Montage scene's objects, as its scene file holds them.</summary>
    internal static void BuildMontageScene()
    {
        // The hierarchy is MainWithLibs > MainScene > camPivot > mainCam and MainScene >
        // lightEffects > floorShadows; the scale test finds floorShadows by name.
        var main = new GameObject("MainWithLibs");
        // PleaseWaitUI is added when the object is created, before it goes inactive; the MainScene
        // tag lets code find it by tag.
        var scene = new GameObject("MainScene", typeof(PleaseWaitUI)) { tag = "MainScene" };
        scene.SetActive(false);
        // SurfaceDesignerUI is added while the object is inactive and is left disabled, so
        // activating the object does not run its OnEnable or Update.
        scene.AddComponent<SurfaceDesignerUI>().enabled = false;
        scene.SetActive(true);
        scene.transform.SetParent(main.transform);
        var pivot = new GameObject("camPivot");
        pivot.transform.SetParent(scene.transform);
        // The MainCamera tag makes Camera.main return this camera, which OnScreen uses to turn
        // positions into screen points and the calibration test reads for field of view and
        // angles.
        var cam = new GameObject("mainCam", typeof(Camera), typeof(MainCamManager)) { tag = "MainCamera" };
        cam.transform.SetParent(pivot.transform);
        var effects = new GameObject("lightEffects");
        effects.transform.SetParent(scene.transform);
        new GameObject("floorShadows").transform.SetParent(effects.transform);
        // SpecLight is the sun that the atmosphere test checks for rotation and enabled state;
        // AmbientLight's Light is set into LightConfiguration further down.
        new GameObject("SpecLight", typeof(Light));
        var ambient = new GameObject("AmbientLight", typeof(Light));
        // The gizmo starts hidden; the atmosphere test reads its y rotation once the orientation
        // slider is shown.
        var gizmo = new GameObject("OrientationGizmo");
        gizmo.SetActive(false);
        // Placed library objects end up under MainNode, and the tests count its children.
        new GameObject("MainNode");

        var canvas = TestScene.Canvas();
        // A full-screen background image; the tests that click 3D objects turn off its
        // raycastTarget so it does not take the pointer.
        TestScene.UI("backgroundImage", canvas, width: 1920, height: 1080, components: new[] { typeof(RawImage), typeof(BgImgManager) });

        // CanvasMontage stays inactive until all of its fields below are set.
        var montageUi = TestScene.UI("CanvasMontage", canvas, width: 1920, height: 1080);
        montageUi.SetActive(false);
        var cm = montageUi.AddComponent<CanvasMontage>();
        TestScene.Set(cm, "canvas", canvas.GetComponent<Canvas>());
        TestScene.Set(cm, "uiBlockerObject", TestScene.UI("UiBlocker", montageUi.transform));
        var autoSave = TestScene.UI("AutoSaveIndicator", montageUi.transform);
        autoSave.SetActive(false);
        TestScene.Set(cm, "autoSaveIndicator", autoSave);
        var buttons = TestScene.UI("ButtonsHolder", montageUi.transform, width: 1920, height: 1080);
        TestScene.Set(cm, "buttonsHolder", buttons.AddComponent<CanvasGroup>());
        // i is read and then incremented in the same expression, so the buttons get x = 900 and y
        // = 500, 440, 380, 320, 260, 200 in list order (helpButton at 500, mode2DButton at 200),
        // each 50 x 50.
        int i = 0;
        foreach (var button in new[] { "helpButton", "saveButton", "dayNightButton", "rightMenuButton", "leftMenuButton", "mode2DButton" })
            TestScene.Set(cm, button, TestScene.UI(button, buttons.transform, 900, 500 - 60 * i++, 50, 50, typeof(Image), typeof(Button)).GetComponent<Button>());
        // The Image of the dayNightButton created just above is found by name under the buttons
        // holder.
        TestScene.Set(cm, "dayNightImage", buttons.transform.Find("dayNightButton").GetComponent<Image>());

        BuildRightMenu(montageUi.transform, cm);
        var loupe = new GameObject("LoupeCam", typeof(Camera));
        // The loupe camera is given to CamLoupeUpdater through its _loupeCamera field.
        TestScene.Set(loupe.AddComponent<CamLoupeUpdater>(), "_loupeCamera", loupe.GetComponent<Camera>());
        new GameObject("_avatar", typeof(Avatar));
        new GameObject("Grid", typeof(GridControl));
        new GameObject("Interaction", typeof(ObjInteraction));

        // The Montage controllers are added while this object is inactive, so their Awake runs
        // only at the final SetActive, after LightConfiguration has its ambient light and gizmo.
        var montage = new GameObject("Montage");
        montage.SetActive(false);
        montage.AddComponent<MontageController>();
        montage.AddComponent<MemoryController>();
        montage.AddComponent<SceneControl>();
        var lights = montage.AddComponent<LightConfiguration>();
        TestScene.Set(lights, "ambientLight", ambient.GetComponent<Light>());
        TestScene.Set(lights, "orientationGizmo", gizmo);
        montage.AddComponent<GUIMenuMain>();
        montage.AddComponent<GUIMenu>();
        montage.AddComponent<UndoRedo>();
        montage.AddComponent<ObjInstanciation>();
        montage.AddComponent<MontageManager>();
        // montageUi is activated before montage, so CanvasMontage wakes with all its fields set
        // before the controllers on Montage wake.
        montageUi.SetActive(true);
        montage.SetActive(true);
    }

    /// <summary>The right menu with its 3D and file side menus, and the sliders panel they drive.</summary>
    private static void BuildRightMenu(Transform ui, CanvasMontage cm)
    {
        // The right menu is 300 x 600 at (500, 0) inside the montage UI.
        var right = TestScene.UI("RightMenu", ui, 500, 0, 300, 600);
        var holder = right.AddComponent<RightMenuHolderMontage>();
        // Fill runs first and gives the holder's empty button fields child objects named after
        // those fields; the tests later find threeDButton and atmosphereButton under the holder by
        // name. The side-menu fields are menu types that Fill does not create, so they are set by
        // hand below.
        Fill(holder);
        holder.threeDSideMenu = AddSideMenu<SideMenu3D>(right.transform, "3DMenu");
        holder.fileSideMenu = AddSideMenu<SideMenuFile>(right.transform, "FileMenu");
        holder.AtmosphereSideMenu = AddSideMenu<SideMenuAtmosphere>(right.transform, "AtmosphereMenu");
        TestScene.Set(holder, "retouchingSideMenu", AddSideMenu<SideMenuRetouching>(right.transform, "RetouchingMenu"));
        TestScene.Set(holder, "photoSideMenu", AddSideMenu<SideMenuPhoto>(right.transform, "PhotoMenu"));
        TestScene.Set(cm, "rightMenuHolderMontage", holder);
        // ShowHideObjects sits directly under the montage UI, not under the right menu.
        TestScene.Set(cm, "showHideObjects", AddSideMenu<ShowHideObjects>(ui, "ShowHideObjects"));

        var panel = TestScene.UI("ObjectManipulationPanel", ui, 0, 0, 800, 200);
        var panelRect = (RectTransform)panel.transform;
        // With anchors and pivot at the top centre, anchoredPosition 232 puts the panel's top edge
        // 232 units above the canvas top, so its 200-unit height starts entirely outside the
        // canvas.
        panelRect.anchorMin = panelRect.anchorMax = panelRect.pivot = new Vector2(0.5f, 1f);
        panelRect.anchoredPosition = new Vector2(0f, 232f);
        panel.SetActive(false);
        var omp = panel.AddComponent<ObjectManipulationPanel>();
        // Slider n sits at y = 60 - 50n: Slider1 at 10, Slider2 at -40, Slider3 at -90. It is set
        // into the field sliderController1, 2 or 3.
        for (int n = 1; n <= 3; n++)
            TestScene.Set(omp, "sliderController" + n, AddSlider("Slider" + n, panel.transform, 0, 60 - 50 * n));
        // Fill runs after the sliders so the three slider fields, already set, are skipped.
        Fill(omp);
        // Fill may have given these two fields new objects; they are set back to null so the panel
        // starts with nothing to configure.
        TestScene.Set(omp, "_gameObjectToConfigure", null);
        TestScene.Set(omp, "_localSO", null);
        panel.SetActive(true);
        TestScene.Set(cm, "objectManipulationPanel", omp);
    }

    /// <summary>A slider controller with its arrow buttons, as its prefab holds it.</summary>
    private static SliderController AddSlider(string name, Transform parent, float x, float y, float width = 600, float height = 40)
    {
        // Fill creates the slider and its arrow buttons, including the non-public leftButton and
        // rightButton fields read next.
        var sc = TestScene.UI(name, parent, x, y, width, height).AddComponent<SliderController>();
        Fill(sc);
        // Reflection reads the two arrow buttons that Fill put into the non-public fields and adds
        // ArrowSliderButton to each button's object, as the prefab has it.
        foreach (var arrow in new[] { "leftButton", "rightButton" })
            ((Button)typeof(SliderController).GetField(arrow, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sc)).gameObject.AddComponent<ArrowSliderButton>();
        return sc;
    }

    /// <summary>
    /// Creates a 300 x 400 UI object, then adds T and fills its UI fields while the object is
    /// inactive, so T's Awake and OnEnable run on activation with every field in place; returns the
    /// new component.
    /// </summary>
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
        // The loop walks from the component's runtime type up its base types and stops before
        // MonoBehaviour, so Unity's own fields are never touched. DeclaredOnly makes each level
        // list only its own fields, private ones included, so each field is handled once.
        for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // A field is skipped when it already holds a value. Unity's overloaded == also
                // counts a destroyed or missing Unity object as null, so those fields are filled
                // again.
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
                // Fields of any other type stay null.
                if (value != null) f.SetValue(c, value);
            }
    }

    /// <summary>
    /// Returns a texture of width x height filled with one opaque colour; the tests compare its
    /// size and identity, not its pixels.
    /// </summary>
    internal static Texture2D Photo(int width, int height)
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
        // Load builds the persistent GameManager. Registering the Montage builder under the
        // scene's name lets later scene loads by GameManager rebuild it, and Reload builds it now.
        TestScene.Load(() => BuildGameManager());
        EngineHost.RegisterScene(StaticStrings.SceneNames.Montage, BuildMontageScene);
        TestScene.Reload(BuildMontageScene);

        // A 64 x 48 photo with its source path becomes the background; the first test checks the
        // width 64 after reopening.
        MontageController.sm.SetBackground(Photo(64, 48), false, "/photos/garden.jpg");
        PC.objSceneControl.SetTiltAbsolute(12f);
        PC.objSceneControl.SetPerspectiveAbsolute(55f);
        PC.objLightConfiguration.ChangeLightTimeAbsolute(30f);
        PC.objLightConfiguration.ChangeAzimutAbsolute(200f);
        // Every value set here (photo, tilt 12, perspective 55, time 30, azimuth 200,
        // ModelsNightOnly) is checked again after the reopen.
        PC.objMontage.GetSM().DayNightMode = DayNightModeEnum.ModelsNightOnly;

        // SaveInGame is a coroutine, so it is started on the montage and given three frames before
        // the file is checked.
        PC.objMontage.StartCoroutine(PC.objMontage.SaveInGame("Garden"));
        EngineHost.RunFrames(3);
        Assert.True(File.Exists(StaticStrings.saveFolderPath + "Garden.cub"));

        // The project is opened by its bare name, as the browser does, and then up to 200 frames
        // are allowed for the app state to reach Montage.
        GameManager.Instance.LoadSavedCubFileFromPath("Garden", false, false);
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.appState == AppState.Montage, 200));
    }

    [Fact]
    public void SaveInGame_ThenOpenFromTheBrowser_RestoresPhotoCalibrationAndLights()
    {
        SaveAndOpenGarden();

        // The tolerance argument 3 compares to three decimal places; each value matches what
        // SaveAndOpenGarden set before saving.
        Assert.Equal(64, MontageController.sm.Background.width);
        Assert.Equal(12f, PC.objSceneControl.GetTilt(), 3);
        Assert.Equal(55f, PC.objSceneControl.GetPerspective(), 3);
        Assert.Equal(30f, PC.objLightConfiguration.LightTime, 3);
        Assert.Equal(200f, PC.objLightConfiguration.LightAzimut, 3);
        Assert.Equal(DayNightModeEnum.ModelsNightOnly, PC.objMontage.GetSM().DayNightMode);
        // After the reopen, the quick-save target is the full path of Garden.cub, which the
        // quick-save test then writes over.
        Assert.Equal(StaticStrings.saveFolderPath + "Garden.cub", PC.objMontage.m_quicksave_project);
        Assert.True(PC.objGUIMenuMain.IsStarted);
    }

    [Fact]
    public void OpenMissingProject_LeavesTheEmptyMontage()
    {
        TestScene.Load(() => BuildGameManager());
        EngineHost.RegisterScene(StaticStrings.SceneNames.Montage, BuildMontageScene);

        // No such file exists, and the scene should still come up in the Montage state.
        GameManager.Instance.LoadSavedCubFileFromPath("NoSuchProject", false, false);
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.appState == AppState.Montage, 200));

        Assert.False(MontageController.sm.HasBackground);
        // An empty quick-save path means no project file is attached, and the test expects no
        // object loading to be left running.
        Assert.Equal("", PC.objMontage.m_quicksave_project);
        Assert.False(PC.objMontage.IsLoadingObjects);
    }

    [Fact]
    public void DayNightButton_CyclesDayModelsNightNight_AndTheLightsFollow()
    {
        SaveAndOpenGarden();
        var button = GameObject.Find("dayNightButton");

        // The save left the mode at ModelsNightOnly, so one click gives Night and a second gives
        // Day; SceneManager and LightConfiguration must both follow.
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
        // ModalsManager is assembled inactive with its three modals, each also inactive, and is
        // then activated; only the explorer is opened later.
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
        // The autosave file is deleted before the run so that only an autosave during this test
        // can create it.
        File.Delete(StaticStrings.autoSaveFilePath);
        // With one-second frames and a one-minute interval, the autosave is due after 60 frames.
        GameManager.Instance.minutesToCallAutoSave = 1f;
        EngineHost.FrameTime = 1f;
        try
        {
            explorer.SetActive(true);
            // 90 seconds pass with the explorer open, past the interval, and no autosave file may
            // appear.
            EngineHost.RunFrames(90);
            Assert.False(File.Exists(StaticStrings.autoSaveFilePath));

            explorer.SetActive(false);
            EngineHost.RunFrames(1);
            // Once the modal closes, one frame is enough for the due autosave to show its
            // indicator, and three more frames for the file to appear.
            Assert.True(PC.objMontage.GetComponent<MontageManager>().CanvasMontage.AutoSaveIndicator.activeSelf);
            EngineHost.RunFrames(3);
            Assert.True(File.Exists(StaticStrings.autoSaveFilePath));
        }
        finally
        {
            // The frame time goes back to the usual 1/60 s even when an assertion fails, so later
            // tests run at the normal rate.
            EngineHost.FrameTime = 1f / 60f;
        }
    }

    [Fact]
    public void LibraryPhoto_SetsTheBackgroundAndAppliesItsConfiguration()
    {
        TestScene.Load(() => BuildGameManager());
        var configs = Path.Combine(TestScene.DataPath, "Resources", "phototheque", "configs");
        Directory.CreateDirectory(configs);
        // The config file is named after the photo ("terrace"), and the test expects Inclinaison
        // to set the tilt, Perspective the perspective, Heure the light time and Orientation the
        // azimuth: 14, 60, 20 and 90.
        File.WriteAllText(Path.Combine(configs, "terrace.txt"), "Inclinaison=14\nPerspective=60\nHeure=20\nOrientation=90\n");
        TestScene.Reload(BuildMontageScene);
        var photo = Photo(32, 24);
        photo.name = "terrace";

        GameManager.Instance.LoadMontageSceneWithBgTexture(photo);
        EngineHost.RunFrames(2);

        // The very texture passed in becomes the background, and it is marked as a preset photo.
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
        // A 2000 x 1000 PNG is written so that the loaded picture must be reduced.
        File.WriteAllBytes(file, Photo(2000, 1000).EncodeToPNG());

        GameManager.Instance.LoadMontageSceneFromPath(file);
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.appState == AppState.Montage, 200));
        // The extra 30 frames let the tilt settings open after the load.
        EngineHost.RunFrames(30);

        // 2000 x 1000 comes back as 1920 x 960: the width is capped at 1920 and the 2:1 ratio is
        // kept.
        Assert.Equal(1920, MontageController.sm.Background.width);
        Assert.Equal(960, MontageController.sm.Background.height);
        var holder = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage;
        Assert.Equal(RightMenuMontageActions.Tilt, holder.rightMenuMontageActions);
        Assert.True(holder.threeDSideMenu.MenuOpened);

        var tilt = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController2;
        // The test expects the second slider's midpoint to give a scene tilt of 40.
        tilt.SliderValue = 0.5f;
        EngineHost.RunFrames(2);
        Assert.Equal(40f, PC.objSceneControl.GetTilt(), 2);
    }

    /// <summary>Opens the right menu with its button, then the side menu behind menuButton; the menus' buttons laid
    /// out in columns as their layout groups do, the side menu's beside the main ones.</summary>
    private static void OpenRightSideMenu(string menuButton, Component sideMenu)
    {
        var holder = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage;
        // The menu's buttons are placed in a column at y = 250, 205, 160, ..., and the side menu
        // is placed 100 units to the right, 100 x 600, so their buttons do not overlap.
        Column(holder.transform);
        Place(sideMenu.transform, 100f, 0f, 100f, 600f);
        Column(sideMenu.transform);
        // 60 frames pass after the right-menu button is clicked and before the side-menu button is
        // clicked.
        TestScene.Click(GameObject.Find("rightMenuButton"));
        EngineHost.RunFrames(60);
        TestScene.Click(holder.transform.Find(menuButton).gameObject);
    }

    private static void ClickMenuButton(Component sideMenu, string button)
    {
        // The button is found by its object name under the side menu, a name that Fill took from
        // the field, and one frame lets the click take effect.
        TestScene.Click(sideMenu.transform.Find(button).gameObject);
        EngineHost.RunFrames(1);
    }

    [Fact]
    public void SideMenu3D_ScalePerspectiveAndRollSliders_CalibrateTheScene_AndResetGoesBackToTheOpenedCalibration()
    {
        SaveAndOpenGarden();
        var menu = (SideMenu3D)MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.threeDSideMenu;
        var panel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;
        var cam = Camera.main;
        OpenRightSideMenu("threeDButton", menu);
        Assert.True(menu.MenuOpened);

        // The scale mode shows the avatar and selects it; the first slider then scales both the
        // scene and the floor shadows to 2.
        ClickMenuButton(menu, "scaleButton");
        Assert.True(MontageManager.Instance.DisplayAvatar);
        var avatar = PC.objObjInteraction.SelectedObject;
        Assert.Equal("_avatar", avatar.name);
        panel.SliderController1.SetValueFromRange(2f);
        EngineHost.RunFrames(1);
        Assert.Equal(2f, PC.objSceneControl.GetScale(), 3);
        Assert.Equal(2f, GameObject.Find("floorShadows").transform.localScale.x, 3);

        // The perspective mode hides the avatar again, and the second slider sets the camera's
        // field of view directly to 80.
        ClickMenuButton(menu, "prespectiveButton");
        Assert.False(MontageManager.Instance.DisplayAvatar);
        panel.SliderController2.SetValueFromRange(80f);
        EngineHost.RunFrames(1);
        Assert.Equal(80f, cam.fieldOfView, 2);

        ClickMenuButton(menu, "rollButton");
        panel.SliderController1.SetValueFromRange(-10f);
        EngineHost.RunFrames(1);
        // A roll of -10 reads back as 350 because Unity gives euler angles in 0 to 360; the x
        // angle keeps the tilt of 12 from the save.
        Assert.Equal(350f, cam.transform.localEulerAngles.z, 1);
        Assert.Equal(12f, cam.transform.localEulerAngles.x, 1);

        // The avatar is moved away first so the reset can be seen sending it back to the origin.
        avatar.transform.position = new Vector3(3f, 0f, 5f);
        ClickMenuButton(menu, "resetButton");
        // Reset goes back to the calibration the project opened with (scale 1, perspective 55, no
        // roll, tilt 12), not to defaults, and leaves no right-menu action selected.
        Assert.Equal(1f, PC.objSceneControl.GetScale(), 3);
        Assert.Equal(55f, cam.fieldOfView, 2);
        Assert.Equal(0f, cam.transform.localEulerAngles.z, 1);
        Assert.Equal(12f, PC.objSceneControl.GetTilt(), 3);
        Assert.Equal(55f, PC.objSceneControl.Model.perspective, 3);
        Assert.Equal(Vector3.zero, avatar.transform.position);
        Assert.Equal(RightMenuMontageActions.None, MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.rightMenuMontageActions);
    }

    [Fact]
    public void SideMenuAtmosphere_TimeOrientationLuminosityAndPowerSliders_DriveTheSunAndTheLights()
    {
        // PlacedWithMenus builds the scene with its object menus and places a lamp, whose child
        // light is watched when the power changes.
        var lamp = PlacedWithMenus("lamp");
        var light = lamp.transform.Find("light").GetComponent<Light>();
        var menu = (SideMenuAtmosphere)MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.AtmosphereSideMenu;
        var panel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;
        var sun = GameObject.Find("SpecLight").GetComponent<Light>();
        OpenRightSideMenu("atmosphereButton", menu);
        Assert.True(menu.MenuOpened);

        ClickMenuButton(menu, "timeButton");
        // The test expects three quarters of the time slider to give a light time of 39, shown as
        // "16 h 30" in Slider1's value text.
        panel.SliderController1.SliderValue = 0.75f;
        EngineHost.RunFrames(1);
        Assert.Equal(39f, PC.objLightConfiguration.LightTime, 2);
        Assert.Equal("16 h 30", panel.transform.Find("Slider1/valueText").GetComponent<TMP_Text>().text);

        ClickMenuButton(menu, "orientationButton");
        Assert.True(PC.objLightConfiguration.IsOrientationShown());
        // The test expects an azimuth of 200 to put the sun at x 51 and y 239 and to turn the
        // gizmo to 200.
        panel.SliderController1.SetValueFromRange(200f);
        EngineHost.RunFrames(1);
        Assert.Equal(51f, sun.transform.eulerAngles.x, 1);
        Assert.Equal(239f, sun.transform.eulerAngles.y, 1);
        Assert.Equal(200f, GameObject.Find("OrientationGizmo").transform.eulerAngles.y, 1);

        // The lamp's range is read before the power slider is used; RegisterLampModel set its
        // child light to range 4.
        float range = light.range;
        Assert.True(range > 0f);
        ClickMenuButton(menu, "lightPowerButton");
        // Choosing light power switches to Night and disables the sun; a power of 50 halves the
        // lamp's range, from 4 to 2.
        Assert.Equal(DayNightModeEnum.Night, PC.objLightConfiguration.DayNightMode);
        Assert.False(sun.enabled);
        panel.SliderController1.SetValueFromRange(50f);
        EngineHost.RunFrames(1);
        Assert.Equal(range / 2f, light.range, 3);

        // Choosing luminosity switches back to Day and enables the sun, and its slider sets the
        // ambient light's intensity to 0.9.
        ClickMenuButton(menu, "luminostyButton");
        Assert.Equal(DayNightModeEnum.Day, PC.objLightConfiguration.DayNightMode);
        Assert.True(sun.enabled);
        panel.SliderController1.SetValueFromRange(0.9f);
        EngineHost.RunFrames(1);
        Assert.Equal(0.9f, GameObject.Find("AmbientLight").GetComponent<Light>().intensity, 3);
    }

    [Fact]
    public void SideMenuAtmosphere_AWheelStepOverThePowerSlider_MovesThePowerFromItsValue()
    {
        TestScene.Load(() => BuildGameManager());
        TestScene.Reload(BuildMontageScene);
        var menu = (SideMenuAtmosphere)MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.AtmosphereSideMenu;
        var slider = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1;
        OpenRightSideMenu("atmosphereButton", menu);
        ClickMenuButton(menu, "lightPowerButton");
        // The power is first set to 100, so the wheel step can be seen starting from that value.
        slider.SetValueFromRange(100f);
        EngineHost.RunFrames(1);

        // The pointer is put over the slider and one upward wheel step is given; the test expects
        // the power to move by 0.01, to 100.01 at two decimals.
        EngineHost.SetMousePosition(slider.transform.position);
        EngineHost.SetScroll(new Vector2(0f, 1f));
        EngineHost.RunFrames(2);
        Assert.Equal(100.01f, PC.objLightConfiguration.LightPower, 2);
    }

    [Fact]
    public void QuickSaveButton_ShownForAnOpenedProject_WritesItOverTheProjectFile()
    {
        SaveAndOpenGarden();
        var save = GameObject.Find("saveButton");
        // The quick-save button is visible because the montage was opened from a project file.
        Assert.True(save.activeSelf);

        PC.objSceneControl.SetTiltAbsolute(25f);
        TestScene.Click(save);
        EngineHost.RunFrames(2);
        // After the quick save, the tilt is set to 0 so that only the reopened file can bring back
        // 25.
        PC.objSceneControl.SetTiltAbsolute(0f);

        // Here the file is opened by its full path, with the first flag true, and 60 frames are
        // allowed for the load.
        GameManager.Instance.LoadSavedCubFileFromPath(StaticStrings.saveFolderPath + "Garden.cub", true, false);
        EngineHost.RunFrames(60);
        Assert.Equal(25f, PC.objSceneControl.GetTilt(), 3);
    }

    /// <summary>The shipped sample library, loaded as the main menu does; its sun lounger.</summary>
    internal static OSLibObject LoadSampleLibrary()
    {
        var loader = GameManager.Instance.GetComponent<LibraryLoaderManager>();
        // The library loads over several frames; up to 50 are allowed until IsLoading is false,
        // and then the "lounger" entry is taken from the manager's dictionary.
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

        // 30 frames after AddObject, the object should be the only child of MainNode, carry its
        // library model in ObjData, and be selected.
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

        // The project with one placed object is saved and reopened by name; the reopen first
        // reaches the Montage state, then object loading ends, each within 200 frames.
        PC.objMontage.StartCoroutine(PC.objMontage.SaveInGame("Garden"));
        EngineHost.RunFrames(3);
        GameManager.Instance.LoadSavedCubFileFromPath("Garden", false, false);
        Assert.True(EngineHost.RunUntil(() => GameManager.Instance.appState == AppState.Montage, 200));
        Assert.True(EngineHost.RunUntil(() => !PC.objMontage.IsLoadingObjects, 200));

        var mainNode = GameObject.Find("MainNode").transform;
        Assert.Equal(1, mainNode.childCount);
        Assert.Same(lounger, mainNode.GetChild(0).GetComponent<ObjData>().ObjectModel);
    }

    /// <summary>A library model as its bundle holds it: under an inactive bundle, with a box collider of that size on the ground.</summary>
    private static GameObject BundledModel(string name, Vector3 size)
    {
        var bundle = new GameObject(name + "Bundle");
        // The bundle is inactive, so the model under it stays inactive in the hierarchy until an
        // instance is placed.
        bundle.SetActive(false);
        var model = new GameObject(name, typeof(BoxCollider));
        model.transform.SetParent(bundle.transform, false);
        // The collider is raised by half its height so its base rests on y = 0; for the 1 m high
        // lounger its centre is at 0.5, the height that OnScreen aims at.
        model.GetComponent<BoxCollider>().center = new Vector3(0f, size.y / 2f, 0f);
        model.GetComponent<BoxCollider>().size = size;
        return model;
    }

    /// <summary>The sample library's lounger as its bundle holds it: a model with a box collider.</summary>
    private static void RegisterLoungerModel()
    {
        var lounger = BundledModel("lounger", new Vector3(2f, 1f, 1f));
        var bundle = lounger.transform.parent.gameObject;
        // The default backrest has 4 vertices, like the Upright variant, while Flat has 8 and is
        // turned 80° about x; the variant test tells them apart by vertex count and angle.
        var backrest = Part("backrest", lounger.transform, 4);
        var swapper = lounger.AddComponent<Function_itemSwapper>();
        swapper.objName = "backrest";
        swapper.swapType = Function_itemSwapper.SwapType.InstanceSwapper;
        // The variants' English labels Upright and Flat are what the configuration button shows
        // when the language is "en".
        swapper.privateNames = new List<string>();
        swapper.replaceObjs = new List<SwapObjStruct>
        {
            new SwapObjStruct { replaceObj = Part("upright", bundle.transform, 4), en = "Upright", childrenObjs = new List<GameObject>() },
            new SwapObjStruct { replaceObj = Part("flat", bundle.transform, 8), en = "Flat", childrenObjs = new List<GameObject>() },
        };
        swapper.replaceObjs[1].replaceObj.transform.localRotation = Quaternion.Euler(80f, 0f, 0f);
        // The cushion gets its own Standard material named cushion; the material test expects it
        // white before a colour is picked.
        Part("cushion", lounger.transform, 4).GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "cushion" };
        // The hide function targets the cushion by name; the hide-checkbox test turns it off and
        // on.
        lounger.AddComponent<Function_hideObject>()._nameObjectToHide = "cushion";
        EngineHost.RegisterAsset("sample/lounger", lounger);
    }

    /// <summary>A model part: a mesh of n vertices, drawn.</summary>
    private static GameObject Part(string name, Transform parent, int vertices)
    {
        var part = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        part.transform.SetParent(parent, false);
        // The vertices are all at the origin; only their count matters, as a mark that tells the
        // variants apart.
        part.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = name, vertices = new Vector3[vertices] };
        return part;
    }

    /// <summary>A montage with the camera tilted 60° (it looks at the ground 8.66 m ahead) and n loungers placed from the
    /// library, set side by side across that spot.</summary>
    private static GameObject[] MontageWithLoungers(int n)
    {
        TestScene.Load(() => BuildGameManager());
        TestScene.Reload(() => { BuildMontageScene(); RegisterLoungerModel(); });
        // With raycastTarget off, the background image no longer catches pointer presses meant for
        // the 3D objects.
        GameObject.Find("backgroundImage").GetComponent<RawImage>().raycastTarget = false;
        var lounger = LoadSampleLibrary();
        // With a tilt of 60 and the ground spot 8.66 m ahead, every lounger is placed at z = 8.66.
        PC.objSceneControl.SetTiltAbsolute(60f);
        var placed = new GameObject[n];
        for (int i = 0; i < n; i++)
        {
            PC.objObjInstanciation.AddObject(lounger);
            EngineHost.RunFrames(30);
            placed[i] = PC.objObjInstanciation.GetInstantiatedObjects()[i];
            // For two loungers, x = -3 + 6i gives -3 and 3, one on each side of the spot. Each is
            // moved after its 30 placement frames.
            placed[i].transform.position = new Vector3(-3f + 6f * i, 0f, 8.66f);
        }
        return placed;
    }

    /// <summary>The screen point of an object's middle (half a metre above its base).</summary>
    private static Vector2 OnScreen(GameObject go) => Camera.main.WorldToScreenPoint(go.transform.position + new Vector3(0f, 0.5f, 0f));

    /// <summary>A left press at from, the pointer moved to to over a few frames, and the release.</summary>
    private static void Drag(Vector2 from, Vector2 to)
    {
        EngineHost.SetMousePosition(from);
        // The press takes one frame, the move takes four steps at a quarter, half, three quarters
        // and the full way, and the release takes one frame: six frames in all.
        EngineHost.SetMouseButton(0, true);
        EngineHost.RunFrames(1);
        for (int k = 1; k <= 4; k++)
        {
            EngineHost.SetMousePosition(Vector2.Lerp(from, to, k / 4f));
            EngineHost.RunFrames(1);
        }
        EngineHost.SetMouseButton(0, false);
        EngineHost.RunFrames(1);
    }

    private static void ClickAt(Vector2 at, bool shift = false)
    {
        // Shift is held for the whole click, which the multi-selection test uses to add an object
        // to the selection.
        if (shift) EngineHost.SetKey(KeyCode.LeftShift, true);
        // A click is a drag that does not move.
        Drag(at, at);
        if (shift) EngineHost.SetKey(KeyCode.LeftShift, false);
    }

    [Fact]
    public void Objects_SelectedByClick_DraggedAndSlid_OneOrSeveral()
    {
        var objs = MontageWithLoungers(2);
        var a = objs[0];
        var b = objs[1];
        var panel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;

        // A click on empty ground must leave nothing selected.
        ClickAt(new Vector2(400f, 700f));
        Assert.Null(PC.objObjInteraction.SelectedObject);

        Vector2 start = OnScreen(a);
        // Dragging 100 pixels to the right must select a and move it right from x = -3 while it
        // stays on the ground line at z = 8.66, and the manipulation panel must open.
        Drag(start, start + new Vector2(100f, 0f));
        Assert.Same(a, PC.objObjInteraction.SelectedObject);
        Assert.True(a.transform.position.x > -2.5f);
        Assert.Equal(8.66f, a.transform.position.z, 1);
        Assert.True(panel.IsOpened());

        // With a single selection the sliders set absolute values: height 1.2 (raising y to 1.2),
        // rotation 90 and scale 2.
        panel.SliderController1.SetValueFromRange(1.2f);
        panel.SliderController2.SetValueFromRange(90f);
        panel.SliderController3.SetValueFromRange(2f);
        EngineHost.RunFrames(1);
        Assert.Equal(1.2f, a.GetComponent<ObjBehav>().RealHeight, 3);
        Assert.Equal(1.2f, a.transform.position.y, 3);
        Assert.Equal(90f, a.transform.eulerAngles.y, 1);
        Assert.Equal(2f, a.transform.localScale.x, 3);

        ClickAt(OnScreen(b), shift: true);
        // After a shift-click both objects are selected, in click order.
        Assert.Equal(new[] { a, b }, PC.objObjInteraction.ObjsSelection);
        Vector3 aPos = a.transform.position, bPos = b.transform.position;
        // With two selected, height adds and scale multiplies: a goes from 1.2 to 1.7 and from 2
        // to 3, b from 0 to 0.5 and from 1 to 1.5.
        panel.SliderController1.SetValueFromRange(0.5f);
        panel.SliderController3.SetValueFromRange(1.5f);
        EngineHost.RunFrames(1);
        Assert.Equal(1.7f, a.GetComponent<ObjBehav>().RealHeight, 3);
        Assert.Equal(0.5f, b.GetComponent<ObjBehav>().RealHeight, 3);
        Assert.Equal(3f, a.transform.localScale.x, 3);
        Assert.Equal(1.5f, b.transform.localScale.x, 3);

        // A 180° turn of the group mirrors each x about the pair's centre c, to 2c - x, so the two
        // objects swap sides.
        panel.SliderController2.SetValueFromRange(180f);
        EngineHost.RunFrames(1);
        Vector3 centre = (aPos + bPos) / 2f;
        Assert.Equal(2f * centre.x - aPos.x, a.transform.position.x, 2);
        Assert.Equal(2f * centre.x - bPos.x, b.transform.position.x, 2);
    }

    /// <summary>The montage's object menus, as the Montage scene holds them: the interaction (context) menu, the
    /// configuration menu with its button prefab, the thumbnails menu and the light panel.</summary>
    internal static void BuildObjectMenus()
    {
        var canvas = GameObject.Find("Canvas");
        // The scaler's reference resolution is 1920 x 1080, the size the UI objects are laid out
        // for.
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920f, 1080f);
        var ui = GameObject.Find("CanvasMontage").transform;
        var cm = ui.GetComponent<CanvasMontage>();
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        var interaction = AddSideMenu<InteractionMenu>(ui, "InteractionMenu");
        // The interaction menu is docked to the left edge, 200 x 600, with its buttons in a
        // column.
        Dock(interaction.transform, 0f, 200f, 600f);
        Column(interaction.transform);
        TestScene.Set(cm, "interactionMenu", interaction);

        // The button prefab lives under an inactive Prefabs object, so it stays inactive;
        // ConfigurationMenu uses it as the template for its buttons.
        var button = TestScene.UI("ConfigurationButton", prefabs.transform, 0, 0, 250, 40).AddComponent<ConfigurationButton>();
        Fill(button);
        var icons = new RentaRa.Scriptables.IconsData();
        // IconsData gets one empty label-icon entry.
        icons.labelIcons = new List<RentaRa.Scriptables.IconsData.LabelIcons> { new RentaRa.Scriptables.IconsData.LabelIcons() };
        var configGo = TestScene.UI("ConfigurationMenu", ui, 0, 0, 250, 600);
        // The configuration menu is docked to the right edge, 250 x 600; it is filled while
        // inactive, and its buttons are created under its own transform.
        Dock(configGo.transform, 1f, 250f, 600f);
        configGo.SetActive(false);
        var config = configGo.AddComponent<RentaRa.UI.Montage.ConfigurationMenu>();
        TestScene.Set(config, "configurationButtonPrefab", button);
        TestScene.Set(config, "iconsData", icons);
        Fill(config);
        TestScene.Set(config, "buttonsSpawnParent", (RectTransform)config.transform);
        configGo.SetActive(true);
        TestScene.Set(cm, "configurationMenu", config);

        var objects = AddSideMenu<ObjectsMenuMontage>(ui, "ObjectsMenu");
        var strip = (RectTransform)objects.transform;
        strip.anchorMin = new Vector2(0f, 1f);
        strip.anchorMax = Vector2.one;
        strip.pivot = new Vector2(0.5f, 1f);
        // The strip spans the full width and is 150 high; with its pivot at the top, a y of 150
        // puts it exactly its own height above the canvas top.
        strip.sizeDelta = new Vector2(0f, 150f);
        strip.anchoredPosition = new Vector2(0f, 150f);
        var content = TestScene.UI("Content", objects.transform, 0, 0, 1400, 150);
        TestScene.UI("Title", content.transform);
        // Each thumbnail holder is a 100 x 100 RawImage prefab whose itemImage is set before Fill,
        // so Fill leaves it alone.
        var holder = TestScene.UI("ObjectHolder", prefabs.transform, 0, 0, 100, 100, typeof(RawImage)).AddComponent<ObjectHolder>();
        TestScene.Set(holder, "itemImage", holder.GetComponent<RawImage>());
        Fill(holder);
        // The ScrollRect scrolls the 1400-wide content, which is also the parent of the
        // thumbnails.
        var scroll = objects.gameObject.AddComponent<ScrollRect>();
        scroll.content = (RectTransform)content.transform;
        TestScene.Set(objects, "scrollRect", scroll);
        TestScene.Set(objects, "objectsHolderParent", content.transform);
        TestScene.Set(objects, "objectHolderPrefab", holder);
        TestScene.Set(cm, "objectsMenuMontage", objects);

        var lightGo = TestScene.UI("AdjustingLightUI", ui, 0, 0, 600, 150);
        var lightRect = (RectTransform)lightGo.transform;
        lightRect.anchorMin = lightRect.anchorMax = lightRect.pivot = new Vector2(0.5f, 1f);
        // The light panel is anchored at the top centre and set 182 above the top edge, the same
        // kind of placement as the manipulation panel.
        lightRect.anchoredPosition = new Vector2(0f, 182f);
        lightGo.SetActive(false);
        var lightUi = lightGo.AddComponent<AdjustingLightUI>();
        TestScene.Set(lightUi, "sliderControllerLightPower", AddSlider("PowerSlider", lightGo.transform, 0, 40, 500, 30));
        var picker = TestScene.UI("ColorPicker", lightGo.transform, 0, 0, 500, 30).AddComponent<ColorPickerSlider>();
        Fill(picker);
        // The picker's colour strip is the red-to-blue texture, so the colour tests can compare
        // against HueTexture's pixels.
        TestScene.Set(picker, "colorTexture", HueTexture());
        TestScene.Set(lightUi, "colorPickerSlider", picker);
        Fill(lightUi);
        // The okButton that Fill created is moved to (250, -50) so a click on it does not land on
        // the sliders.
        Place(lightUi.transform.Find("okButton"), 250f, -50f, 40f, 40f);
        lightGo.SetActive(true);
        TestScene.Set(cm, "adjustingLightUI", lightUi);
    }

    /// <summary>The colour picker's strip: red to blue from left to right, 2 pixels high.</summary>
    private static Texture2D HueTexture()
    {
        var tex = new Texture2D(100, 2);
        for (int x = 0; x < 100; x++)
            for (int y = 0; y < 2; y++)
                tex.SetPixel(x, y, new Color(1f - x / 99f, 0f, x / 99f, 1f));
        tex.Apply();
        return tex;
    }

    /// <summary>Docks a menu to the left (0) or right (1) edge, vertically centred: it slides in to x = 0.</summary>
    private static void Dock(Transform t, float side, float width, float height)
    {
        var rt = (RectTransform)t;
        // With anchors and pivot all at (side, 0.5) and a position of zero, side 0 sets the menu's
        // left edge on the canvas's left edge and side 1 its right edge on the right edge.
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(side, 0.5f);
        rt.sizeDelta = new Vector2(width, height);
        rt.anchoredPosition = Vector2.zero;
    }

    private static void Place(Transform t, float x, float y, float width, float height)
    {
        var rt = (RectTransform)t;
        // Only position and size change here; anchors and pivot stay as they are.
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(width, height);
    }

    /// <summary>Lays out a menu's buttons in a column, as its layout group does.</summary>
    private static void Column(Transform menu)
    {
        int i = 0;
        // Only active children with a Button or ConfigurationButton are counted, at y = 250, 205,
        // 160, ... (45 apart); other children keep their place.
        foreach (Transform child in menu)
            if (child.gameObject.activeSelf && (child.GetComponent<Button>() != null || child.GetComponent<ConfigurationButton>() != null))
                ((RectTransform)child).anchoredPosition = new Vector2(0f, 250f - 45f * i++);
    }

    /// <summary>The sample library's lamp as its bundle holds it: its light, the switch and range functions.</summary>
    internal static void RegisterLampModel()
    {
        var bundle = new GameObject("sampleLampBundle");
        bundle.SetActive(false);
        // The lamp has a Light of its own and a child named light with range 4; the tests read the
        // child.
        var lamp = new GameObject("lamp", typeof(Light), typeof(BoxCollider));
        lamp.transform.SetParent(bundle.transform, false);
        var light = new GameObject("light", typeof(Light));
        light.transform.SetParent(lamp.transform, false);
        light.GetComponent<Light>().range = 4f;
        // The two functions give the configuration menu its SwitchOn and AdjustRangeAndColor
        // entries.
        lamp.AddComponent<Function_SwitchLight>();
        lamp.AddComponent<Function_AdjustLightRange>();
        EngineHost.RegisterAsset("sample/lamp", lamp);
    }

    /// <summary>A montage with its object menus, where the user has placed the library object of that name (it is selected).</summary>
    private static GameObject PlacedWithMenus(string name, bool libraryMenus = false, Action scene = null)
    {
        TestScene.Load(() => BuildGameManager());
        // The sample library is loaded into the GameManager before the scene reload that registers
        // the lounger and lamp models.
        LoadSampleLibrary();
        TestScene.Reload(() =>
        {
            BuildMontageScene(); BuildObjectMenus(); RegisterLoungerModel(); RegisterLampModel();
            // When asked, the library menus from AppShellTests are added, which the replace test
            // needs.
            if (libraryMenus) AppShellTests.AddLibraryMenus(UnityEngine.Object.FindObjectOfType<CanvasMontage>());
            // The optional scene action runs last in the reload, as AddPoolDesigner does.
            scene?.Invoke();
        });
        GameObject.Find("backgroundImage").GetComponent<RawImage>().raycastTarget = false;
        PC.objSceneControl.SetTiltAbsolute(60f);
        PC.objObjInstanciation.AddObject(GameManager.Instance.ObjLibManager.objDictionary[name]);
        EngineHost.RunFrames(30);
        // The object just placed is the last one in the instantiated list, and it is left
        // selected.
        return PC.objObjInstanciation.GetInstantiatedObjects().Last();
    }

    /// <summary>Clicks the configuration menu's button whose function name starts with privateName.</summary>
    private static void ClickConfigButton(string privateName)
    {
        var config = MontageManager.Instance.CanvasMontage.ConfigurationMenu;
        // Column is applied first so each configuration button has its own position for the click.
        // First throws when no button's private name starts with the prefix.
        Column(config.transform);
        var item = config.GetComponentsInChildren<ConfigurationButton>().First(b => b.privateName.StartsWith(privateName));
        TestScene.Click(item.Button.gameObject);
    }

    [Fact]
    public void Lamp_ConfigurationMenu_SwitchesItsLightOn_ThenSetsItsPowerAndColour()
    {
        var lamp = PlacedWithMenus("lamp");
        var config = MontageManager.Instance.CanvasMontage.ConfigurationMenu;
        var light = lamp.transform.Find("light").GetComponent<Light>();
        // Placing the lamp opens the configuration menu, and the lamp's light starts off.
        Assert.True(config.IsOpened());
        Assert.False(light.enabled);

        ClickConfigButton("Function.Light.SwitchOn");
        EngineHost.RunFrames(1);
        Assert.True(light.enabled);
        Assert.True(lamp.GetComponent<Function_SwitchLight>().Switch);
        // Switching the light on also turns the montage to Night.
        Assert.Equal(DayNightModeEnum.Night, PC.objMontage.GetSM().DayNightMode);

        ClickConfigButton("Function.Light.AdjustRangeAndColor");
        EngineHost.RunFrames(2);
        var lightUi = MontageManager.Instance.CanvasMontage.AdjustingLightUI;
        Assert.True(lightUi.IsOpened());
        // Opening range and colour replaces the configuration menu with the light panel.
        Assert.False(config.IsOpened());

        lightUi.SliderControllerLightPower.SetValueFromRange(100f);
        lightUi.ColorPickerSlider.SliderValue = 0.5f;
        EngineHost.RunFrames(1);
        // A power of 100 is expected to give a range of 100/500 × 254.9 = 50.98, and the child
        // light's range is that times the lamp's x scale.
        Assert.Equal(100f / 500f * 254.9f, lamp.GetComponent<Function_SwitchLight>().RangeLight, 3);
        Assert.Equal(100f / 500f * 254.9f * lamp.transform.localScale.x, light.range, 3);
        // The picker's midpoint is expected to give pixel 50 of the strip.
        Color purple = HueTexture().GetPixel(50, 1);
        Assert.Equal(purple, light.color);

        // OK closes the light panel, reopens the configuration menu and keeps the colour.
        TestScene.Click(lightUi.transform.Find("okButton").gameObject);
        EngineHost.RunFrames(1);
        Assert.False(lightUi.IsOpened());
        Assert.True(config.IsOpened());
        Assert.Equal(purple, light.color);
    }

    [Fact]
    public void Lamp_ColourPickerAtItsRightEnd_GivesTheLastColourOfTheStrip()
    {
        var lamp = PlacedWithMenus("lamp");
        var light = lamp.transform.Find("light").GetComponent<Light>();
        ClickConfigButton("Function.Light.SwitchOn");
        EngineHost.RunFrames(1);
        ClickConfigButton("Function.Light.AdjustRangeAndColor");
        EngineHost.RunFrames(2);

        // At the slider's right end, the colour must be the strip's last pixel, 99.
        MontageManager.Instance.CanvasMontage.AdjustingLightUI.ColorPickerSlider.SliderValue = 1f;
        EngineHost.RunFrames(1);
        Assert.Equal(HueTexture().GetPixel(99, 1), light.color);
    }

    /// <summary>The modals manager with its confirm/cancel box (buttons first = confirm, second = cancel).</summary>
    private static RentaRa.UI.ConfirmCancelModal AddConfirmModal()
    {
        // The confirm box from AppShellTests is placed under Canvas; its first button confirms and
        // its second cancels.
        var modal = AppShellTests.BuildConfirmCancelModal(GameObject.Find("Canvas").transform);
        var managerGo = new GameObject("ModalsManager");
        // The manager is inactive while its confirmCancelModal field is set, so its Awake sees the
        // modal.
        managerGo.SetActive(false);
        TestScene.Set(managerGo.AddComponent<RentaRa.UI.ModalsManager>(), "confirmCancelModal", modal);
        managerGo.SetActive(true);
        return modal;
    }

    private static void PressKey(KeyCode key)
    {
        // The key is held for one frame and released in the next.
        EngineHost.SetKey(key, true);
        EngineHost.RunFrames(1);
        EngineHost.SetKey(key, false);
        EngineHost.RunFrames(1);
    }

    [Fact]
    public void ContextMenu_ClonesTheObject_DeleteKeyRemovesItOnceConfirmed_EscapeUnselects()
    {
        var lounger = PlacedWithMenus("lounger");
        var modal = AddConfirmModal();
        var menu = MontageManager.Instance.CanvasMontage.InteractionMenu;
        Assert.True(menu.IsOpened());

        TestScene.Click(menu.GetCloneButton());
        EngineHost.RunFrames(2);
        // The clone becomes the selection; it shares the original's library model and sits at
        // another position, and the count reaches 2.
        var clone = PC.objObjInteraction.SelectedObject;
        Assert.NotSame(lounger, clone);
        Assert.Same(lounger.GetComponent<ObjData>().ObjectModel, clone.GetComponent<ObjData>().ObjectModel);
        Assert.Equal(2, PC.objObjInstanciation.GetInstantiatedObjects().Count);
        Assert.NotEqual(lounger.transform.position, clone.transform.position);

        // Delete only asks; the object is destroyed after the confirm button is pressed.
        PressKey(KeyCode.Delete);
        Assert.True(modal.gameObject.activeSelf);
        TestScene.Click(modal.transform.Find("first").gameObject);
        EngineHost.RunFrames(3);
        // A destroyed Unity object compares equal to null, so this checks that the clone has gone.
        Assert.True(clone == null);
        Assert.Null(PC.objObjInteraction.SelectedObject);
        Assert.Same(lounger, PC.objObjInstanciation.GetInstantiatedObjects().Single());

        ClickAt(OnScreen(lounger));
        Assert.Same(lounger, PC.objObjInteraction.SelectedObject);
        PressKey(KeyCode.Escape);
        Assert.Null(PC.objObjInteraction.SelectedObject);
        // Escape only clears the selection; the lounger itself stays.
        Assert.True(lounger != null);
    }

    [Fact]
    public void VariantSwapper_ConfigurationButtonGivesTheNextVariant_AndBack()
    {
        // The language is set to en so the buttons show the English variant labels; the key is
        // removed at the end of the test.
        PlayerPrefs.SetString("language", "en");
        var lounger = PlacedWithMenus("lounger");
        var backrest = lounger.transform.Find("backrest");
        Assert.True(MontageManager.Instance.CanvasMontage.ConfigurationMenu.IsOpened());

        // The first press swaps the backrest to Flat (8 vertices, 80°), and the second back to
        // Upright (4 vertices, 0°); the button's text follows.
        ClickConfigButton("Switch.backrest");
        Assert.Equal(8, backrest.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Assert.Equal(80f, backrest.localEulerAngles.x, 1);
        var button = MontageManager.Instance.CanvasMontage.ConfigurationMenu.GetComponentsInChildren<ConfigurationButton>().Single(b => b.privateName.StartsWith("Switch."));
        Assert.Equal("Flat", button.Text.text);

        ClickConfigButton("Switch.backrest");
        Assert.Equal(4, backrest.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Assert.Equal(0f, backrest.localEulerAngles.x, 1);
        Assert.Equal("Upright", button.Text.text);
        PlayerPrefs.DeleteKey("language");
    }

    [Fact]
    public void ShowHideButton_CoversTheObjectsWithThePhoto_AndBlocksTheirSelection_UntilPressedAgain()
    {
        var lounger = PlacedWithMenus("lounger");
        lounger.transform.position = new Vector3(-3f, 0f, 8.66f);
        var showHide = MontageManager.Instance.CanvasMontage.ShowHideObjects;
        var photo = showHide.transform.Find("imageBackground").GetComponent<Image>();
        var blocker = showHide.transform.Find("imageBlokcer").GetComponent<Image>();
        // Neither image catches the pointer at first; the full-screen blocker is expected to gain
        // raycastTarget once the photo covers the objects.
        photo.raycastTarget = blocker.raycastTarget = false;
        Place(blocker.transform, 0f, 0f, 1920f, 1080f);
        // The button is moved to last sibling so it draws above the blocker and still receives
        // clicks when the blocker is active.
        showHide.GetShowHideButton().transform.SetAsLastSibling();
        // Escape clears the selection that placing left, so the later clicks start with nothing
        // selected.
        PressKey(KeyCode.Escape);
        Assert.Null(PC.objObjInteraction.SelectedObject);

        TestScene.Click(showHide.GetShowHideButton().gameObject);
        // Over 90 frames the photo's fill goes to 1, and a click on the lounger then selects
        // nothing.
        EngineHost.RunFrames(90);
        Assert.Equal(1f, photo.fillAmount, 3);
        Assert.True(blocker.raycastTarget);
        ClickAt(OnScreen(lounger));
        Assert.Null(PC.objObjInteraction.SelectedObject);

        // A second press takes the fill back to 0, turns off the blocker, and lets the lounger be
        // selected again.
        TestScene.Click(showHide.GetShowHideButton().gameObject);
        EngineHost.RunFrames(90);
        Assert.Equal(0f, photo.fillAmount, 3);
        Assert.False(blocker.raycastTarget);
        ClickAt(OnScreen(lounger));
        Assert.Same(lounger, PC.objObjInteraction.SelectedObject);
    }

    [Fact]
    public void DeleteCancelled_KeepsTheObject_AndALockedObjectIsNotDragged()
    {
        var lounger = PlacedWithMenus("lounger");
        lounger.transform.position = new Vector3(-3f, 0f, 8.66f);
        var modal = AddConfirmModal();

        PressKey(KeyCode.Delete);
        // The cancel button leaves the lounger in place and still selected.
        TestScene.Click(modal.transform.Find("second").gameObject);
        EngineHost.RunFrames(3);
        Assert.True(lounger != null);
        Assert.Same(lounger, PC.objObjInteraction.SelectedObject);

        // A locked object must stay at x = -3 through a 150-pixel drag.
        PC.objObjInteraction.LockObject(true);
        Vector2 start = OnScreen(lounger);
        Drag(start, start + new Vector2(150f, 0f));
        Assert.Equal(-3f, lounger.transform.position.x, 3);
    }

    [Fact]
    public void MaterialModule_ConfigurationButtonShowsItsColours_AndTheOnePickedPaintsThePart()
    {
        var lounger = PlacedWithMenus("lounger");
        var cushion = lounger.transform.Find("cushion").GetComponent<MeshRenderer>();
        Assert.Equal(Color.white, cushion.sharedMaterial.color);

        // The material entry opens the objects menu in colour selection, with one thumbnail per
        // colour: White, then Blue.
        ClickConfigButton("Level3_matiere");
        EngineHost.RunFrames(30);
        var menu = MontageManager.Instance.CanvasMontage.ObjectsMenuMontage;
        Assert.True(menu.IsOpened() && menu.ColorSelectionIsOpen);
        var thumbnails = menu.GetObjectsParent().GetComponentsInChildren<ObjectHolder>();
        Assert.Equal(new[] { "White", "Blue" }, thumbnails.Select(h => h.GetComponentInChildren<TMP_Text>().text));
        for (int i = 0; i < thumbnails.Length; i++)
            thumbnails[i].RectTransform.anchoredPosition = new Vector2(-600f + 120f * i, 0f);

        TestScene.Click(thumbnails[1].GetComponentInChildren<Button>().gameObject);
        // Picking the second thumbnail paints the cushion with that colour and records index 1 for
        // cushion in the object's configuration.
        Assert.Equal((Color)new Color32(51, 102, 153, 255), cushion.sharedMaterial.color);
        Assert.Equal(1, lounger.GetComponent<ObjData>().GetCurrentConfiguration()["cushion"]);
    }

    [Fact]
    public void HideCheckbox_HidesThePart_AndDisablesItsMaterialButton_UntilTickedAgain()
    {
        var lounger = PlacedWithMenus("lounger");
        var cushion = lounger.transform.Find("cushion").gameObject;
        var config = MontageManager.Instance.CanvasMontage.ConfigurationMenu;
        // There is one hide checkbox and one material button; the checkbox starts ticked because
        // the cushion is shown.
        var checkbox = config.GetComponentsInChildren<ConfigurationButton>().Single(b => b.isHideObject);
        var material = config.GetComponentsInChildren<ConfigurationButton>().Single(b => b.privateName == "Level3_matiere");
        Assert.True(checkbox.CheckboxValue);

        // Unticking hides the cushion and makes its material button non-interactable; ticking
        // restores both.
        ClickConfigButton("Function.Hide.cushion");
        Assert.False(cushion.activeSelf);
        Assert.False(checkbox.CheckboxValue);
        Assert.False(material.Button.interactable);

        ClickConfigButton("Function.Hide.cushion");
        Assert.True(cushion.activeSelf);
        Assert.True(checkbox.CheckboxValue);
        Assert.True(material.Button.interactable);
    }

    [Fact]
    public void Replace_ChosenLibraryObjectTakesThePlaceOfTheSelectedOne()
    {
        var lounger = PlacedWithMenus("lounger", true);
        var place = lounger.transform.position;
        var cm = MontageManager.Instance.CanvasMontage;
        // replaceButton is not public, so it is read by reflection; after the click the
        // interaction is in swapping mode.
        TestScene.Click(((Button)typeof(InteractionMenu).GetField("replaceButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cm.InteractionMenu)).gameObject);
        EngineHost.RunFrames(30);
        Assert.True(PC.objObjInteraction.IsSwapping);

        // the left menu's categories (in a column, as its layout group places them), then the lighting
        Column(cm.LeftMenuHolderMontage.transform);
        TestScene.Click(cm.LeftMenuHolderMontage.GetButtonWithText("Lighting").Button.gameObject);
        EngineHost.RunFrames(30);
        // its side menu (the open one below the categories; closed ones have no height): the lighting objects,
        // whose thumbnails the objects menu shows
        var opened = cm.LeftMenuHolderMontage.GetComponentsInChildren<RentaRa.UI.Montage.LibrarySideMenu>().Single(m => m.MenuOpened);
        ((RectTransform)opened.transform).anchoredPosition = new Vector2(0f, -100f);
        // The click is on the side menu's own Lighting entry, the one under an object named
        // Buttons, not the category button of the same text.
        TestScene.Click(cm.LeftMenuHolderMontage.GetComponentsInChildren<RentaRa.UI.ButtonInfo>().Single(b => b.GetText() == "Lighting" && b.transform.parent.name == "Buttons").Button.gameObject);
        EngineHost.RunFrames(30);
        // The first thumbnail shown is the lamp.
        TestScene.Click(cm.ObjectsMenuMontage.GetObjectHolderWithIndex(0).gameObject);
        EngineHost.RunFrames(60);

        var lamp = PC.objObjInstanciation.GetInstantiatedObjects().Single();
        // The lamp replaces the lounger: the lounger is destroyed, and the lamp takes its position
        // and the selection.
        Assert.True(lounger == null);
        Assert.Equal("lamp", lamp.GetComponent<ObjData>().ObjectModel.GetModel().GetPath());
        Assert.Equal(place, lamp.transform.position);
        Assert.Same(lamp, PC.objObjInteraction.SelectedObject);
    }

    /// <summary>The pool designer's part of the Montage scene: the sample free-shape pool as its bundle holds it (water, the
    /// designer function with an 8 x 4 m outline), the designer and its resize panel (left strip: the save action and
    /// back; top strip: length and width sliders), the objects menu's custom pool holder and the browser.</summary>
    private static void AddPoolDesigner()
    {
        var pool = BundledModel("dp005Ref", new Vector3(8f, 1f, 4f));
        new GameObject("water", typeof(MeshFilter), typeof(MeshRenderer)).transform.SetParent(pool.transform, false);
        // The outline is 800 x 400 in points; the test reads it back as 8 x 4 m, so 100 units make
        // 1 m here.
        TestScene.Set(pool.AddComponent<Function_PoolDesigner>(), "points", new[] { new Vector2(0, 0), new Vector2(800, 0), new Vector2(800, 400), new Vector2(0, 400) }
            .Select(p => new Point2Data { position = p }).ToArray());
        EngineHost.RegisterAsset("sample/dp005Ref", pool);

        var cm = UnityEngine.Object.FindObjectOfType<CanvasMontage>();
        // The resize panel covers the whole montage UI and is built inactive; its left strip is
        // docked like the other side menus, and its top strip holds the sliders.
        var go = TestScene.UI("PoolResizeUIPanel", cm.transform, 0, 0, 1920, 1080);
        go.SetActive(false);
        var panel = go.AddComponent<PoolResizeUIPanel>();
        var left = TestScene.UI("Left", go.transform, 0, 0, 200, 600, typeof(CanvasGroup));
        Dock(left.transform, 0f, 200f, 600f);
        var top = TestScene.UI("Top", go.transform, 0, 0, 1300, 100, typeof(CanvasGroup));
        TestScene.Set(panel, "canvasGroupLeft", left.GetComponent<CanvasGroup>());
        TestScene.Set(panel, "rectTransformLeft", left.transform);
        TestScene.Set(panel, "canvasGroupTop", top.GetComponent<CanvasGroup>());
        TestScene.Set(panel, "rectTransformTop", top.transform);
        var save = TestScene.UI("saveButton", left.transform, 0, 100, 40, 40, typeof(Image), typeof(Button));
        panel.actionButtons = new List<Button> { save.GetComponent<Button>() };
        panel.backButton = TestScene.UI("backButton", left.transform, 0, -100, 40, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
        // The save button's selected marker starts hidden; the pool test expects it to show after
        // the save action is pressed.
        var marker = TestScene.UI("selected", save.transform);
        marker.SetActive(false);
        TestScene.Set(panel, "selectedMarkers", new List<GameObject> { marker });
        // The Length slider is at x = -320 and the Width slider at 320, both in the top strip.
        panel.sliderControllerLeft = AddSlider("Length", top.transform, -320, 0);
        panel.sliderControllerRight = AddSlider("Width", top.transform, 320, 0);
        Fill(panel);
        // Both strips start inactive, so the panel opens only from the configuration button.
        left.SetActive(false);
        top.SetActive(false);
        go.SetActive(true);
        TestScene.Set(cm, "poolResizeUIPanel", panel);
        TestScene.Set(cm, "poolDesignerUI", new GameObject("PoolDesignerUI").AddComponent<PoolDesignerUI>());

        var prefabs = new GameObject("PoolPrefabs");
        prefabs.SetActive(false);
        // The custom-pool holder prefab is what the objects menu uses to list saved pools such as
        // Lagoon.
        var holder = TestScene.UI("CustomPoolObjectHolder", prefabs.transform, 0, 0, 100, 100, typeof(RawImage)).AddComponent<CustomPoolObjectHolder>();
        TestScene.Set(holder, "itemImage", holder.GetComponent<RawImage>());
        Fill(holder);
        TestScene.Set(cm.ObjectsMenuMontage, "customPoolObjectHolderPrefab", holder);

        // The explorer window under Canvas gives the save name field and button that the pool test
        // types into and clicks.
        AppShellTests.AddExplorerWindow(new GameObject("ModalsManager").AddComponent<RentaRa.UI.ModalsManager>(), GameObject.Find("Canvas").transform);
    }

    [Fact]
    public void PoolDesigner_FromTheConfigurationButton_ResizesTheOutline_SavesItAsACustomPool_AndBackCloses()
    {
        var pool = PlacedWithMenus("dp005Ref", scene: AddPoolDesigner).GetComponent<Function_PoolDesigner>();
        var cm = MontageManager.Instance.CanvasMontage;
        var panel = cm.PoolResizeUIPanel;
        var buttons = cm.transform.Find("ButtonsHolder").GetComponent<CanvasGroup>();
        Assert.Equal(new Vector2(8f, 4f), pool.GetSizeInMeter());

        // The click on the pool selects it before the configuration button opens the designer.
        ClickAt(OnScreen(pool.gameObject));
        ClickConfigButton("Function.PoolDesigner");
        EngineHost.RunFrames(30);
        Assert.True(panel.IsOpened() && PC.DesigningPool);
        Assert.Equal("Free shape", panel.nameText.text);
        // While the pool is being designed, the montage's main buttons are not interactable.
        Assert.False(buttons.interactable);

        // A length of 10 makes the outline 10 x 4 m, and the water mesh is rebuilt 10 wide.
        panel.sliderControllerLeft.SetValueFromRange(10f);
        EngineHost.RunFrames(1);
        Assert.Equal(10f, pool.GetSizeInMeter().x, 3);
        Assert.Equal(4f, pool.GetSizeInMeter().y, 3);
        Assert.Equal(10f, pool.transform.Find("water").GetComponent<MeshFilter>().sharedMesh.bounds.size.x, 3);

        TestScene.Click(panel.actionButtons[0].gameObject);
        EngineHost.RunFrames(30);
        Assert.True(panel.actionButtons[0].transform.Find("selected").gameObject.activeSelf);
        var explorer = RentaRa.UI.ModalsManager.Instance.ExplorerWindow;
        // The name is typed into the explorer's input, and saving writes Lagoon.bin into the
        // custom pool folder.
        explorer.transform.Find("saveNameInput").GetComponent<TMP_InputField>().TypeText("Lagoon");
        TestScene.Click(explorer.GetSaveButton().gameObject);
        EngineHost.RunFrames(30);
        Assert.True(File.Exists(StaticStrings.customPoolSaveFilePath + "Lagoon.bin"));
        // The objects menu is filled again with the pool's model so its list includes the saved
        // custom pool named Lagoon.
        cm.ObjectsMenuMontage.SetUp(new List<OSLibObject> { pool.GetComponent<ObjData>().ObjectModel }, new List<int> { 2, 0, -1, -1 });
        EngineHost.RunFrames(30);
        Assert.Contains("Lagoon", cm.ObjectsMenuMontage.GetComponentsInChildren<CustomPoolObjectHolder>().Select(h => h.GetComponentInChildren<TMP_Text>().text));

        // Back closes the panel, ends pool design and makes the main buttons interactable again.
        TestScene.Click(panel.backButton.gameObject);
        EngineHost.RunFrames(30);
        Assert.False(panel.IsOpened() || PC.DesigningPool);
        Assert.True(buttons.interactable);
    }
}
