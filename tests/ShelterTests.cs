/*
 * Drives the shelter designer in a headless engine host. Each test builds a scene from bare
 * GameObjects, lets the designer generate its modules from the library configuration, then checks
 * the generated children, a save/load round trip, or the IMGUI menus through simulated clicks.
 * BuildShelterScene and PlaceShelter make a minimal scene. BuildDesignerScene and
 * OpenDesignerScene add the Montage scene, the menus and the canvas panels, and OpenDesigner
 * clicks a configuration button. The static shelter and menu fields are set by the builders and
 * read by the tests and helpers, so a builder must run before any helper that uses them.
 * Generation spans frames, so WaitGenerated follows each change to the modules.
 */
using System.IO;
using System.Linq;
using RentaRa.Managers;
using RentaRa.Scriptables;
using RentaRa.UI.Montage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalnorel.Global;

public class ShelterTests
{
    /// <summary>
    /// Set by PlaceShelter each time a scene is built, and read by every helper and assertion, so
    /// it refers only to the shelter of the latest built scene.
    /// </summary>
    static Function_ShelterDesigner shelter;

    /// <summary>The montage objects the shelter needs: "MainScene" with the designer UI, the designer menus' holder,
    /// and a shelter placed from the library (ObjData with its model, Function_ShelterDesigner set as in its prefab).</summary>
    static void BuildShelterScene() => BuildShelterScene("Abri");

    /// <summary>
    /// The configuration name goes to the placed shelter. One test passes "Pergola" to get a
    /// shelter with no library configuration. The overload without arguments uses "Abri".
    /// </summary>
    static void BuildShelterScene(string configuration)
    {
        new GameObject("MainScene").AddComponent<NewShelterDesignerUI>();
        var mainWithLibs = new GameObject("MainWithLibs");
        var menus = new GameObject("NewGUIMenus");
        menus.transform.SetParent(mainWithLibs.transform);
        new GameObject("ShelterDesigner").transform.SetParent(menus.transform);
        PlaceShelter(configuration);
    }

    /// <summary>A shelter placed from the library: ObjData with its model, Function_ShelterDesigner set as in its prefab.</summary>
    static void PlaceShelter(string configuration)
    {
        // The library's folder is built under Application.streamingAssetsPath. The model that
        // holds the library is what ObjData exposes to the shelter's components.
        var library = new OSLib(7, "1", "1", "Shelters", Path.Combine(Application.streamingAssetsPath, "os3d_shelter_designer"));
        var model = new OSLibObject(70, "dynamicShelter", "Valsara", "", library, null, new OSLibModules("Valsara"),
            new OSLibCategory(1, null, true, 1, ""), false);
        // Limit is created inactive. It is then given, with the configuration name and Id, to the
        // designer's members of those names through TestScene.Set after AddComponent, the same way
        // the prefab sets them.
        var limit = new GameObject("Limit");
        limit.SetActive(false);
        var go = new GameObject("Abri");
        go.AddComponent<ObjData>().ObjectModel = model;
        shelter = go.AddComponent<Function_ShelterDesigner>();
        go.AddComponent<Function_NewMenuAnimation>();
        TestScene.Set(shelter, "ConfigurationName", configuration);
        TestScene.Set(shelter, "Limit", limit);
        TestScene.Set(shelter, "Id", 3);
    }

    /// <summary>
    /// Polls, with a limit of 200, until no object is initialising, the designer is not generating,
    /// and every module has its 3D object. The two extra frames let anything that follows
    /// generation settle before assertions read the scene.
    /// </summary>
    static void WaitGenerated()
    {
        EngineHost.RunUntil(() => UsefullData.k_InitializingObject == 0 && !shelter.IsGenerating
            && shelter.Shelter.Count > 0 && shelter.Shelter.All(se => se.go3D != null), 200);
        EngineHost.RunFrames(2);
    }

    /// <summary>
    /// Joins each module's Type, Size, "." and Style with spaces. For example, a module of type
    /// "f", size 1 and style 2 gives "f1.2". Tests compare the whole string, so both the order and
    /// the count of modules matter.
    /// </summary>
    static string Modules(Function_ShelterDesigner f) => string.Join(" ", f.Shelter.Select(se => se.Type + se.Size + "." + se.Style));

    [Fact]
    public void Start_ReadsTheLibraryConfigurationAndBuildsTheModules()
    {
        TestScene.Load(BuildShelterScene);
        WaitGenerated();

        // The "Abri" configuration yields four modules, and each module's 3D object is a direct
        // child of the shelter. The title and file-name tables are filled from the same
        // configuration.
        Assert.Equal("f1.1 b1.1 b1.1 f1.2", Modules(shelter));
        Assert.All(shelter.Shelter, se => Assert.Equal(shelter.transform, se.go3D.transform.parent));
        Assert.Equal("f_01_01_Valsara", shelter.Shelter[0].go3D.name.Replace("(Clone)", ""));
        Assert.Equal("Door", shelter.ThumbnailsFrontsTitles["f_xx_02_Valsara"]);
        Assert.Equal("Classic", shelter.ThumbnailsElementsTitles["b_xx_01_Valsara"]);
        Assert.Equal(new[] { "01_01_Valsara", "01_02_Valsara" }, shelter.FacadesFileNames[1]);
        Assert.Equal(new[] { "02", "02" }, shelter.BlocsTitles[2]);
        // The right limit is turned 180 degrees about y relative to the shelter. The left limit is
        // reparented under the shelter.
        Assert.Equal(180f, shelter.SELimitRight.go3D.transform.localEulerAngles.y, 3);
        Assert.Equal(shelter.transform, shelter.SELimitLeft.go3D.transform.parent);
        Assert.Equal(0, UsefullData.k_InitializingObject);
    }

    [Fact]
    public void SaveThenLoad_RestoresTheModulesAndTheAnimation()
    {
        TestScene.Load(BuildShelterScene);
        WaitGenerated();
        // A fifth module is added, and module 3 is locked to the one before it, before saving. The
        // round trip therefore has to carry an added module, the lock flag and the animation
        // position.
        shelter.AddShelterElement(1, "Valsara", "b", 2, 2);
        WaitGenerated();
        shelter.Shelter[3].LockedToPrevious = true;
        shelter.PosAnimation = 0.25f;
        var stream = new MemoryStream();
        shelter.Save(new BinaryWriter(stream));

        // Reload builds a fresh scene, which regenerates the library's four modules. Load must
        // then replace them: five modules are expected, not the nine that appending would give.
        TestScene.Reload(BuildShelterScene);
        WaitGenerated();
        Assert.Equal("f1.1 b1.1 b1.1 f1.2", Modules(shelter));
        // Rewinds the stream that Save left at its end, so Load reads from the first byte.
        stream.Position = 0;
        shelter.Load(new BinaryReader(stream));
        WaitGenerated();

        Assert.Equal("f1.1 b1.1 b1.1 f1.2 b2.2", Modules(shelter));
        Assert.True(shelter.Shelter[3].LockedToPrevious);
        Assert.Equal(0.25f, shelter.PosAnimation);
        Assert.Equal("b_02_02_Valsara", shelter.Shelter[4].go3D.name.Replace("(Clone)", ""));
        // Five children with "_Valsara" in their names shows that no 3D object of the regenerated
        // modules was left beside the loaded ones.
        Assert.Equal(5, shelter.transform.Cast<Transform>().Count(t => t.name.Contains("_Valsara")));
        Assert.Equal("LeftLimit", shelter.SELimitLeft.Type);
        Assert.NotNull(shelter.SELimitLeft.go3D);
    }

    [Fact]
    public void Start_WithoutConfigurationInTheLibrary_LeavesAnEmptyShelterAndEndsTheInitialisation()
    {
        TestScene.Load(() => BuildShelterScene("Pergola"));
        // Plain frames are used instead of WaitGenerated. With no configuration the shelter stays
        // empty, so WaitGenerated's Count > 0 condition could never hold.
        EngineHost.RunFrames(20);

        Assert.Empty(shelter.Shelter);
        Assert.Empty(shelter.ThumbnailsFrontsTitles);
        Assert.Equal(0, UsefullData.k_InitializingObject);
        Assert.Equal(shelter.transform, shelter.SELimitRight.go3D.transform.parent);
    }

    /// <summary>
    /// Set by BuildDesignerScene and read by the UI tests and helpers. Like shelter, these fields
    /// refer only to the latest built designer scene.
    /// </summary>
    static NewShelterDesignerUI designerUI;
    static NewGUIMenuShelterDefault menuDefault;
    static NewGUIMenuShelterDesigner menuStrip;
    static NewGUIMenuShelterGridFront menuFront;
    static NewGUIMenuShelterFunctions menuFunctions;

    /// <summary>The Montage scene with what the shelter designer adds to it: the designer UI on "MainScene",
    /// the IMGUI menus under "MainWithLibs/NewGUIMenus" (disabled until the designer opens them), the selection
    /// manager on the main camera, the canvas's interaction and configuration menus, and a shelter placed from
    /// the library under "MainNode".</summary>
    static void BuildDesignerScene()
    {
        MontageTests.BuildMontageScene();
        // DestroyImmediate, not Destroy, so the old Interaction object is gone at once, before
        // ObjInteraction is added to the main camera in the same frame.
        Object.DestroyImmediate(GameObject.Find("Interaction"));
        Camera.main.gameObject.AddComponent<ObjInteraction>();
        designerUI = GameObject.Find("MainScene").AddComponent<NewShelterDesignerUI>();

        // The menus' holder is built inactive, and each NewGUIMenuBase is disabled before the
        // holder is activated. Unity runs Awake and OnEnable only on activation, and OnEnable only
        // for enabled components, so no menu starts drawing or animating until the designer opens
        // it.
        var menus = new GameObject("NewGUIMenus");
        menus.SetActive(false);
        menus.transform.SetParent(GameObject.Find("MainWithLibs").transform);
        menus.AddComponent<GUIMenu>();
        menus.AddComponent<NewGUIMenuGrid>().enabled = false;
        var shelterMenus = new GameObject("ShelterDesigner");
        shelterMenus.transform.SetParent(menus.transform);
        menuDefault = shelterMenus.AddComponent<NewGUIMenuShelterDefault>();
        menuStrip = shelterMenus.AddComponent<NewGUIMenuShelterDesigner>();
        menuFront = shelterMenus.AddComponent<NewGUIMenuShelterGridFront>();
        menuFunctions = shelterMenus.AddComponent<NewGUIMenuShelterFunctions>();
        foreach (var m in shelterMenus.GetComponents<NewGUIMenuBase>()) m.enabled = false;
        menus.SetActive(true);

        var cm = Object.FindObjectOfType<CanvasMontage>();
        // The canvas gets a CanvasScaler. The interaction, objects and configuration panels are
        // stored on CanvasMontage under those field names.
        cm.GetComponentInParent<Canvas>().gameObject.AddComponent<CanvasScaler>();
        TestScene.Set(cm, "interactionMenu", Panel<InteractionMenu>(cm.transform, "InteractionMenu"));
        TestScene.Set(cm, "objectsMenuMontage", Panel<ObjectsMenuMontage>(cm.transform, "ObjectsMenuMontage"));
        // The ConfigurationButton template sits under an inactive "Prefabs" object.
        // FindObjectsOfType in OpenDesigner skips inactive objects, so the template is never among
        // the buttons it finds.
        var prefabs = TestScene.UI("Prefabs", cm.transform);
        prefabs.SetActive(false);
        var button = TestScene.UI("ConfigurationButton", prefabs.transform, 0, 0, 200, 40);
        MontageTests.Fill(button.AddComponent<ConfigurationButton>());
        // ConfigurationMenu receives the button template and an IconsData holding a single default
        // label icon, through the setter Panel runs before activation.
        var icons = new IconsData();
        icons.labelIcons = new System.Collections.Generic.List<IconsData.LabelIcons> { new IconsData.LabelIcons() };
        var configuration = Panel<RentaRa.UI.Montage.ConfigurationMenu>(cm.transform, "ConfigurationMenu", c =>
        {
            TestScene.Set(c, "configurationButtonPrefab", button.GetComponent<ConfigurationButton>());
            TestScene.Set(c, "iconsData", icons);
        });
        TestScene.Set(cm, "configurationMenu", configuration);

        // The shelter is built after the menus, then moved under MainNode with an ObjBehav, the
        // same way montage objects are.
        PlaceShelter("Abri");
        shelter.transform.SetParent(GameObject.Find("MainNode").transform);
        shelter.gameObject.AddComponent<ObjBehav>();
    }

    /// <summary>
    /// Adds T to an inactive 400 x 600 UI object, then applies the optional setter and Fill, and
    /// only then activates the object. This way the component's Awake and OnEnable see its fields
    /// already set.
    /// </summary>
    static T Panel<T>(Transform parent, string name, System.Action<T> set = null) where T : Component
    {
        var go = TestScene.UI(name, parent, 0, 0, 400, 600);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        set?.Invoke(c);
        MontageTests.Fill(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>The designer scene, with the shelter built and selected.</summary>
    static void OpenDesignerScene()
    {
        // The game manager scene is loaded first, and the designer scene is built on a reload
        // after it. Selecting the shelter and waiting 30 frames lets the configuration menu open
        // before OpenDesigner looks for its buttons.
        TestScene.Load(() => MontageTests.BuildGameManager());
        TestScene.Reload(BuildDesignerScene);
        WaitGenerated();
        PC.objObjInteraction.SetSelected(shelter.gameObject);
        EngineHost.RunFrames(30);
    }

    /// <summary>Clicks a function's button in the configuration menu (the shelter designer's by default) and lets its menu slide in.</summary>
    static void OpenDesigner() => OpenDesigner("ShelterDesigner.FunctionName", menuStrip);

    /// <summary>
    /// Places the buttons 45 px apart from y = 250 down, so button 2 sits at 160. It then clicks
    /// the one whose privateName matches and waits, with a limit of 200, until the given menu's
    /// slide animation is idle.
    /// </summary>
    static void OpenDesigner(string function, NewGUIMenuBase menu)
    {
        var buttons = Object.FindObjectsOfType<ConfigurationButton>();
        for (int i = 0; i < buttons.Length; i++)   // stacked as the menu's layout group does
            ((RectTransform)buttons[i].transform).anchoredPosition = new Vector2(0f, 250f - 45f * i);
        var button = buttons.First(b => b.privateName == function);
        TestScene.Click(button.Button.gameObject);
        EngineHost.RunUntil(() => menu.MenuAnimation.Status == MenuAnimationMode.Idle, 200);
    }

    [Fact]
    public void ConfigurationButton_OpensTheShelterDesignerStrip_ItsOkButtonClosesIt()
    {
        OpenDesignerScene();
        OpenDesigner();

        Assert.True(designerUI.enabled);
        Assert.Same(shelter, designerUI.FunctionToConfigure);
        Assert.Same(menuDefault, designerUI.MenuBase);
        Assert.Same(menuStrip, menuDefault.LowerMenu);
        Assert.True(menuStrip.DisplayGUI);
        Assert.Equal(1f, menuStrip.MenuAnimation.Offset);
        Assert.Same(shelter, menuStrip.FunctionToConfigure);

        // Clicks the centre of the strip's lower buttons area. One frame starts the closing, the
        // wait lets its animation finish, and a last frame passes before the strip's state is
        // read.
        EngineHost.ClickGUI(menuStrip.RectLowerButtons.center);
        EngineHost.RunFrames(1);
        EngineHost.RunUntil(() => menuStrip.MenuAnimation.Status == MenuAnimationMode.Idle, 200);
        EngineHost.RunFrames(1);

        Assert.False(menuStrip.DisplayGUI);
        Assert.False(menuStrip.enabled);
        Assert.True(menuDefault.DisplayGUI);
    }

    [Fact]
    public void Designer_LeftByTheDefaultMenuOkOrByUnselecting_IsValidatedAndOpensAgain()
    {
        OpenDesignerScene();
        // Background raycasting is switched off so the later press on empty ground reaches the
        // scene rather than the image.
        GameObject.Find("backgroundImage").GetComponent<RawImage>().raycastTarget = false;
        OpenDesigner();
        EngineHost.ClickGUI(menuStrip.RectLowerButtons.center);
        EngineHost.RunFrames(1);
        EngineHost.RunUntil(() => menuDefault.MenuAnimation.Status == MenuAnimationMode.Idle, 200);

        // The default menu's OK validates the designer: the designer UI turns off and the
        // selection is cleared.
        EngineHost.ClickGUI(menuDefault.RectLowerButtons.center);
        EngineHost.RunFrames(3);
        Assert.False(designerUI.enabled);
        Assert.Null(PC.objObjInteraction.SelectedObject);

        // Selecting the shelter again reopens the configuration menu, so the designer can be
        // opened a second time after validation.
        PC.objObjInteraction.SetSelected(shelter.gameObject);
        EngineHost.RunFrames(30);
        Assert.True(MontageManager.Instance.CanvasMontage.ConfigurationMenu.IsOpened());
        OpenDesigner();
        Assert.True(designerUI.enabled && menuStrip.DisplayGUI);

        // A press away from the menus clears the selection, which also closes the designer without
        // its OK button.
        Press(100, 900);   // a click on empty ground, away from the menus
        Assert.Null(PC.objObjInteraction.SelectedObject);
        Assert.False(designerUI.enabled);
    }

    /// <summary>A left click through the pointer at a place of the IMGUI menus (GUI pixels, top-left origin).</summary>
    static void Press(float x, float y)
    {
        // Converts GUI y (top-left origin) to screen y, so y = 900 on a 1080 px screen becomes
        // 180. The button is held for one frame, then released, with two frames for the release to
        // be handled.
        EngineHost.SetMousePosition(new Vector2(x, Screen.height - y));
        EngineHost.SetMouseButton(0, true);
        EngineHost.RunFrames(1);
        EngineHost.SetMouseButton(0, false);
        EngineHost.RunFrames(2);
    }

    /// <summary>
    /// The strip's shelter view. Press uses its rects and the modules' PosZ2D and WidthZ2D directly
    /// as GUI pixels.
    /// </summary>
    static NewGUIItemShelterView View => menuStrip.ItemActionShelterView;

    /// <summary>The top of a module's box in the strip (100 px high plus 10 a size, standing 20 px above the view's bottom).</summary>
    static float Top(ShelterElement se) => View.RectView.yMax - 20 - (100 + se.Size * 10);

    /// <summary>
    /// Presses at the module's horizontal centre, 50 px below its top. A size-1 box is 110 px high
    /// and ends 20 px above the view's bottom, so the press lands inside it.
    /// </summary>
    static void PressModule(int index)
    {
        var se = shelter.Shelter[index];
        Press(se.PosZ2D + se.WidthZ2D / 2f, Top(se) + 50);
    }

    [Fact]
    public void Strip_SelectTheEndFrontRemoveItThenAddABlockOfTheSameSize_RebuildsTheModules()
    {
        OpenDesignerScene();
        OpenDesigner();

        // Module 3 is the end front. Its remove button is treated as a 32 px square centred over
        // the box, a third of its size above the top, and the +16 on each axis aims at its centre.
        PressModule(3);
        Assert.Equal(3, View.ShelterElementSelectedIndex);
        var front = shelter.Shelter[3];
        Press(front.PosZ2D + (front.WidthZ2D - 32) / 2f + 16, Top(front) - 32 / 3f + 16);   // the remove button above it
        WaitGenerated();
        Assert.Equal("f1.1 b1.1 b1.1", Modules(shelter));
        // After removal the selection moves to the module that is now last, index 2.
        Assert.Equal(2, View.ShelterElementSelectedIndex);

        PressModule(2);
        Assert.Equal(2, View.ShelterElementSelectedIndex);
        var block = shelter.Shelter[2];
        // The add button is taken to start 10 px inside the block's right edge. Its top lies (110
        // + 32) / 2 = 71 px above the level 20 px over the view's bottom, and +16 on each axis
        // aims at its centre.
        Press(block.PosZ2D + block.WidthZ2D - 10 + 16, View.RectView.yMax - 20 - (110 + 32) / 2f + 16);   // add a block of the same size
        WaitGenerated();

        Assert.Equal("f1.1 b1.1 b1.1 b1.1", Modules(shelter));
        Assert.Equal(3, View.ShelterElementSelectedIndex);
        Assert.Equal("b_01_01_Valsara", shelter.Shelter[3].go3D.name.Replace("(Clone)", ""));
        // Four children with "_Valsara" in their names means the removed front's 3D object is gone
        // from the shelter, not only from the list.
        Assert.Equal(4, shelter.transform.Cast<Transform>().Count(t => t.name.Contains("_Valsara")));
    }

    [Fact]
    public void FrontGrid_ChoosingTheSecondFront_SwapsTheSelectedFront()
    {
        OpenDesignerScene();
        OpenDesigner();

        // Pressing front 0 opens the front grid as the strip's lower menu, with the current
        // front's thumbnail selected.
        PressModule(0);
        EngineHost.RunUntil(() => menuFront.MenuAnimation.Status == MenuAnimationMode.Idle, 200);
        Assert.True(menuFront.DisplayGUI);
        Assert.Same(menuFront, menuStrip.LowerMenu);
        var grid = menuFront.ItemActionGrid;
        Assert.Equal(0, grid.SelectedIndex);

        // cadre is the width of one row of thumbnails without the trailing separator. For example,
        // 3 columns of 80 px with 10 px separators give 260. Left-justified grids start after the
        // button and a separator; other grids are centred in the view. The click aims at the
        // middle of the second thumbnail in the first row.
        float cadre = grid.NbColumnsOfThumbnailsWindow * (grid.SizeThumbnail + grid.SizeSeparator) - grid.SizeSeparator;
        float x = grid.JustifyH == NewGUIItemGrid.JustifyStyle.left ? grid.RectView.x + grid.SizeButtonX + grid.SizeSeparator
            : grid.RectView.x + (grid.RectView.width - cadre) / 2f;
        EngineHost.ClickGUI(new Vector2(x + grid.SizeThumbnail + grid.SizeSeparator + grid.SizeThumbnail / 2f,
            grid.RectView.y + grid.SizeSeparator + grid.SizeThumbnail / 2f));
        EngineHost.RunFrames(1);
        WaitGenerated();

        Assert.Equal(1, grid.SelectedIndex);
        // Only the first front's style changes, from 1 to 2; the other modules keep theirs.
        Assert.Equal("f1.2 b1.1 b1.1 f1.2", Modules(shelter));
        Assert.Equal("f_01_02_Valsara", shelter.Shelter[0].go3D.name.Replace("(Clone)", ""));
    }

    /// <summary>The middle of a horizontal slider's track (its title takes the first 100 px).</summary>
    static Vector2 SliderMiddle(NewGUIItemSliderHorizontal slider) =>
        new Vector2(slider.RectView.x + 100 + (slider.RectView.width - 110) / 2f, slider.RectView.y + slider.Height / 2f);

    [Fact]
    public void AnimationSlider_DraggedToTheMiddle_SetsTheShelterAnimationPosition()
    {
        OpenDesignerScene();
        OpenDesigner("NewGUIMenuShelterFunctions.ShelterAnim", menuFunctions);
        Assert.Same(menuFunctions, menuDefault.LowerMenu);
        Assert.True(menuFunctions.DisplayGUI);
        var slider = (NewGUIItemSliderHorizontal)typeof(NewGUIMenuShelterFunctions).GetField("ItemSliderAnimShelter",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(menuFunctions);

        var p = SliderMiddle(slider);
        // The mouse is placed in screen coordinates (GUI y flipped) and held down while ClickGUI
        // sends the IMGUI click at p. The slider therefore sees a pressed button for the two
        // frames before the release.
        EngineHost.SetMousePosition(new Vector2(p.x, Screen.height - p.y));
        EngineHost.SetMouseButton(0, true);
        EngineHost.ClickGUI(p);
        EngineHost.RunFrames(2);
        EngineHost.SetMouseButton(0, false);
        EngineHost.RunFrames(2);

        // Precision 1 accepts any value that rounds to 0.5, because SliderMiddle only approximates
        // the track from a 100 px title and a 110 px cut.
        Assert.Equal(0.5f, shelter.PosAnimation, 1);
        Assert.Equal("Opening", slider.Text);
        Assert.True(shelter.Shelter.Count == 4 && designerUI.enabled);
    }

    [Fact]
    public void DefaultMenu_RotationSliderClickedInTheMiddle_TurnsTheShelter()
    {
        OpenDesignerScene();
        OpenDesigner();
        // Closing the strip returns to the default menu, whose default mode shows the rotation
        // slider.
        EngineHost.ClickGUI(menuStrip.RectLowerButtons.center);
        EngineHost.RunFrames(1);
        EngineHost.RunUntil(() => menuDefault.MenuAnimation.Status == MenuAnimationMode.Idle, 200);
        Assert.True(menuDefault.DefaultMode);

        EngineHost.ClickGUI(SliderMiddle(menuDefault.ItemSliderMiddle));
        EngineHost.RunFrames(2);

        // Precision 0 accepts any angle that rounds to 180. The next assertion ties the exact
        // angle to the slider's Pos.
        Assert.Equal(180f, shelter.transform.eulerAngles.y, 0);
        Assert.Equal(menuDefault.ItemSliderMiddle.Pos, shelter.transform.eulerAngles.y, 3);
        Assert.Equal(0f, shelter.GetComponent<ObjBehav>().RealHeight, 3);
    }

    [Fact]
    public void Strip_PressingTheSelectedFrontAgain_UnselectsItAndClosesTheFrontGrid()
    {
        OpenDesignerScene();
        OpenDesigner();
        PressModule(0);
        Assert.Equal(0, View.ShelterElementSelectedIndex);
        Assert.True(menuFront.DisplayGUI);

        // A second press on the selected front unselects it and returns from the front grid to the
        // strip, without changing any module.
        PressModule(0);

        Assert.Equal(NewGUIItemShelterView.CELEM_NONE, View.ShelterElementSelectedIndex);
        Assert.False(menuFront.DisplayGUI);
        Assert.True(menuStrip.DisplayGUI);
        Assert.Equal("f1.1 b1.1 b1.1 f1.2", Modules(shelter));
    }

    [Fact]
    public void Strip_PressingTheLockBetweenTwoBlocks_LocksThemOnceWhileTheCursorStaysOnIt()
    {
        OpenDesignerScene();
        OpenDesigner();
        var block = shelter.Shelter[1];

        // Presses 3 px inside block 1's right edge, half its box height (55 px for size 1) above
        // the view's bottom. The extra frames with the cursor still there would toggle the lock
        // off again if it reacted to every frame.
        Press(block.PosZ2D + block.WidthZ2D - 3, View.RectView.yMax - (100 + block.Size * 10) / 2f);
        EngineHost.RunFrames(3);
        WaitGenerated();

        Assert.True(block.LockedToNext);
        Assert.True(shelter.Shelter[2].LockedToPrevious);
        Assert.False(shelter.Shelter[0].LockedToNext);
    }
}
