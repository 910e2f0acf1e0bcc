/*
 * Exercises the surface designer. Tests build scenes from plain GameObjects, add surfaces to the
 * designer's first level, then drive it with simulated mouse input, panel button clicks or
 * undo/redo commands, and check the points, the generated mesh, layers and the undo stack.
 * BuildMontageRoots gives a light scene for the mesh, save/load and command tests.
 * BuildDesignerScene adds the Montage canvas and the designer panel for the input tests, and
 * PlaceTheLibraryTerrace goes through the sample library and object instantiation. Points are in
 * centimetres and meshes in metres, so a point at x = 200 ends at 2 m. The designer reacts over
 * frames, so most actions are followed by RunFrames before they are checked.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using RentaRa.Managers;
using RentaRa.UI.Montage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SurfaceTests
{
    /// <summary>The montage scene's roots the surfaces need (MainWithLibs/MainScene with the designer UI, closed,
    /// the undo stack and the object interaction; MainNode; the camera) and the flag prefab.</summary>
    static SurfaceDesignerUI BuildMontageRoots()
    {
        // Builds MainWithLibs/MainScene/lightEffects. The designer UI starts disabled, as it does
        // when closed, and it shares MainScene with UndoRedo and ObjInteraction.
        var mainWithLibs = new GameObject("MainWithLibs");
        var mainScene = new GameObject("MainScene");
        mainScene.transform.SetParent(mainWithLibs.transform, false);
        new GameObject("lightEffects").transform.SetParent(mainScene.transform, false);
        var ui = mainScene.AddComponent<SurfaceDesignerUI>();
        ui.enabled = false;
        mainScene.AddComponent<UndoRedo>();
        mainScene.AddComponent<ObjInteraction>();
        new GameObject("MainNode");
        // Tagged MainCamera so Camera.main returns it. Mouse and Drag project world points to the
        // screen through this camera.
        var camera = new GameObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(1, 5, -5);
        camera.transform.rotation = Quaternion.Euler(45, 0, 0);

        // The flag prefab is an inactive object with a pole mesh, registered under
        // SurfaceDesigner/FLAG_VERTEX. Being inactive, the prefab itself is never rendered.
        var flag = new GameObject("FLAG_VERTEX");
        var pole = new GameObject("pole", typeof(MeshFilter), typeof(MeshRenderer));
        pole.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        pole.transform.SetParent(flag.transform, false);
        flag.SetActive(false);
        EngineHost.RegisterAsset("SurfaceDesigner/FLAG_VERTEX", flag);
        // Statics outlive a scene load, so the designer UI reference is cleared and cannot point
        // into a previous test's scene.
        Zalnorel.Global.PC.ObjSurfaceDesignerUI = null;
        SurfaceDesignerUI.IsRebuilding = false; // a static of the fresh application
        return ui;
    }

    /// <summary>A surface object as its prefab holds it: a "surface" child with its mesh (and CSG component), the
    /// function's points (cm).</summary>
    internal static GameObject BuildSurface(string name, params Vector2[] points)
    {
        var go = new GameObject(name);
        // Each point starts as a broken junction. Calling the method with no points leaves
        // PointsData as an empty array, the case SurfaceWithoutPoints checks.
        go.AddComponent<ObjBehav>();
        var surface = new GameObject("surface", typeof(MeshFilter), typeof(MeshRenderer), typeof(CSGObject));
        surface.transform.SetParent(go.transform, false);
        surface.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Zalnorel/Fullmaterial v2"));
        var fsd = go.AddComponent<Function_SurfaceDesigner>();
        fsd.PointsData = points.Select(p => new Point2Data { position = p, junctionType = JunctionType.Broken }).ToArray();
        return go;
    }

    /// <summary>
    /// Corners in cm, in order. The edge from index 1 to index 2 lies at x = 2 m, and the flag
    /// tests click on it.
    /// </summary>
    static readonly Vector2[] Square = { new Vector2(0, 0), new Vector2(200, 0), new Vector2(200, 100), new Vector2(0, 100) };

    /// <summary>The Montage scene's objects (as MontageTests builds them), with the canvas's surface designer panel and
    /// objects menu, and the flag prefab.</summary>
    static void BuildDesignerScene()
    {
        MontageTests.BuildMontageScene();
        // The objects menu is built inactive, filled, then activated, so its fields are set before
        // its Awake and OnEnable run.
        var cm = Object.FindObjectOfType<CanvasMontage>();
        AddDesignerPanelAndFlag(cm);
        var menu = TestScene.UI("ObjectsMenu", cm.transform, 500, 0, 300, 600);
        menu.SetActive(false);
        var omm = menu.AddComponent<ObjectsMenuMontage>();
        MontageTests.Fill(omm);
        menu.SetActive(true);
        TestScene.Set(cm, "objectsMenuMontage", omm);
    }

    /// <summary>The canvas's surface designer panel and the flag prefab.</summary>
    internal static void AddDesignerPanelAndFlag(CanvasMontage cm)
    {
        // The six 60 px buttons stand in a row: x starts at -350 and grows by 70 before each use,
        // giving -280, -210, -140, -70, 0 and 70. Each button is stored in the panel field of the
        // same name, which is how Button(panel, name) finds it later.
        var panel = TestScene.UI("SurfaceDesignerPanel", cm.transform, 0, -400, 800, 200);
        panel.SetActive(false);
        var sdp = panel.AddComponent<SurfaceDesignerPanel>();
        TestScene.Set(sdp, "sliderControllerRotation", AddSlider(panel.transform));
        var x = -350;
        foreach (var button in new[] { "confirmButton", "undoButton", "redoButton", "lockUnlockButton", "deleteButton", "newButton" })
            TestScene.Set(sdp, button, TestScene.UI(button, panel.transform, x += 70, 60, 60, 60, typeof(Image), typeof(Button)).GetComponent<Button>());
        MontageTests.Fill(sdp);
        TestScene.Set(cm, "surfaceDesignerPanel", sdp);

        // This path does not go through BuildMontageRoots, so the same flag prefab is registered
        // here and IsRebuilding is reset.
        var flag = new GameObject("FLAG_VERTEX");
        var pole = new GameObject("pole", typeof(MeshFilter), typeof(MeshRenderer));
        pole.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        pole.transform.SetParent(flag.transform, false);
        flag.SetActive(false);
        EngineHost.RegisterAsset("SurfaceDesigner/FLAG_VERTEX", flag);
        SurfaceDesignerUI.IsRebuilding = false;
    }

    static SliderController AddSlider(Transform parent)
    {
        // The Slider, its arrow buttons and the drag handlers are non-public members, reached by
        // reflection.
        var sc = TestScene.UI("SliderRotation", parent, 0, 0, 600, 40).AddComponent<SliderController>();
        MontageTests.Fill(sc);
        var slider = ((Slider)typeof(SliderController).GetField("slider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sc)).gameObject;
        slider.AddComponent<Image>(); // its background, which takes the pointer
        // BeginDrag and EndDrag reach the controller only through this EventTrigger. Each arrow
        // button also gets an ArrowSliderButton.
        var trigger = slider.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        foreach (var (id, call) in new (UnityEngine.EventSystems.EventTriggerType, UnityEngine.Events.UnityAction<UnityEngine.EventSystems.BaseEventData>)[]
            { (UnityEngine.EventSystems.EventTriggerType.BeginDrag, sc.OnBeginDragSlider), (UnityEngine.EventSystems.EventTriggerType.EndDrag, sc.OnEndDragSlider) })
        {
            var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = id };
            entry.callback.AddListener(call);
            trigger.triggers.Add(entry);
        }
        foreach (var arrow in new[] { "leftButton", "rightButton" })
            ((Button)typeof(SliderController).GetField(arrow, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sc)).gameObject.AddComponent<ArrowSliderButton>();
        return sc;
    }

    [Fact]
    public void Designer_DoActionOpensThePanelWithFlags_ConfirmLeavesIt()
    {
        GameObject go = null;
        TestScene.Load(() => { BuildDesignerScene(); go = BuildSurface("Terrasse", Square); });
        var fsd = go.GetComponent<Function_SurfaceDesigner>();
        var ui = Zalnorel.Global.PC.ObjSurfaceDesignerUI;
        ui.GetLevel(0).AddSurface(fsd); // as ObjInstanciation does for a new surface
        EngineHost.RunFrames(2);
        var panel = MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel;

        Assert.True(fsd.DoAction(null));
        EngineHost.RunFrames(30); // the panel's fade-in
        Assert.True(ui.enabled);
        Assert.True(panel.IsOpened());
        Assert.NotNull(ui.GetComponent<GMD_Surface>());
        Assert.Equal(go, ui.SurfaceToConfigure);
        // In the designer the surface shows one flag per point (4 for Square), its surface child
        // moves to layer 27, and object interaction is off. Confirm reverses all three, returns
        // the child to layer 9 and locks the object.
        Assert.Equal(4, go.transform.Find("flags").childCount);
        Assert.Equal(27, go.transform.Find("surface").gameObject.layer);
        Assert.False(Zalnorel.Global.PC.objObjInteraction.Active);

        TestScene.Click(panel.ConfirmButton.gameObject);
        EngineHost.RunFrames(2);
        Assert.False(ui.enabled);
        Assert.False(panel.IsOpened());
        Assert.Null(ui.GetComponent<GMD_Surface>());
        Assert.Null(go.transform.Find("flags"));
        Assert.Equal(9, go.transform.Find("surface").gameObject.layer);
        Assert.True(go.GetComponent<ObjBehav>().Lock);
        Assert.True(Zalnorel.Global.PC.objObjInteraction.Active);
    }

    /// <summary>
    /// Projects a world point to the screen, sets one button's state and runs a frame. Tests call
    /// it released, pressed, released at one point, so the designer sees the click across separate
    /// frames.
    /// </summary>
    internal static void Mouse(Vector3 world, int button, bool pressed)
    {
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(world));
        EngineHost.SetMouseButton(button, pressed);
        EngineHost.RunFrames(1);
    }

    /// <summary>Drags with the left button from one ground point to another, in steps; with grabFlag, by the flag's
    /// picture, drawn 75 px above its point.</summary>
    internal static void Drag(Vector3 from, Vector3 to, bool grabFlag)
    {
        var lift = new Vector3(0, grabFlag ? 75 : 0);
        Vector3 a = Camera.main.WorldToScreenPoint(from) + lift, b = Camera.main.WorldToScreenPoint(to) + lift;
        // The pointer first moves with the button up so the hover state is current. The drag then
        // passes through six positions from a to b (i = 0 to 5), one frame each, rather than
        // jumping.
        EngineHost.SetMousePosition(a);
        EngineHost.RunFrames(1);
        EngineHost.SetMouseButton(0, true);
        for (int i = 0; i <= 5; i++) { EngineHost.SetMousePosition(a + (b - a) * (i / 5f)); EngineHost.RunFrames(1); }
        EngineHost.SetMouseButton(0, false);
        EngineHost.RunFrames(1);
    }

    /// <summary>A 2 x 1 m terrace in the designer, seen by a camera 60 degrees down from above its near edge.</summary>
    static Function_SurfaceDesigner OpenDesignerOnATerrace()
    {
        GameObject go = null;
        TestScene.Load(() => { BuildDesignerScene(); go = BuildSurface("Terrasse", Square); });
        var fsd = go.GetComponent<Function_SurfaceDesigner>();
        Zalnorel.Global.PC.ObjSurfaceDesignerUI.GetLevel(0).AddSurface(fsd); // as ObjInstanciation does for a new surface
        // The camera is moved after loading but before DoAction, so flags and clicks are projected
        // through this view. Two frames let the level take the surface in first, and 30 more let
        // the panel fade in.
        Camera.main.transform.position = new Vector3(1, 5, -4);
        Camera.main.transform.rotation = Quaternion.Euler(60, 0, 0);
        EngineHost.RunFrames(2);
        fsd.DoAction(null);
        EngineHost.RunFrames(30);
        return fsd;
    }

    [Fact]
    public void Designer_MouseAddsAndDragsAFlag_PanelUndoRedo()
    {
        var fsd = OpenDesignerOnATerrace();
        var go = fsd.gameObject;

        // A click just inside the far edge, between points 1 and 2 (x = 2 m), adds a flag on it.
        Mouse(new Vector3(1.98f, 0, 0.5f), 0, false);
        Mouse(new Vector3(1.98f, 0, 0.5f), 0, true);
        Mouse(new Vector3(1.98f, 0, 0.5f), 0, false);
        // The new point is inserted at index 2, after point 1, giving five points. It lies on the
        // edge at x = 200, not at the click's 198, since precision 0 would reject 198.
        Assert.Equal(5, fsd.PointsData.Length);
        Assert.Equal(200, fsd.PointsData[2].position.x, 0);
        Assert.Equal(50, fsd.PointsData[2].position.y, 0);

        // Dragged by the mouse 50 cm outwards.
        Drag(new Vector3(2, 0, 0.5f), new Vector3(2.5f, 0, 0.5f), true);
        Assert.Equal(5, fsd.PointsData.Length);
        Assert.Equal(250, fsd.PointsData[2].position.x, 0);
        // The mesh follows the point: 250 cm ends at a maximum x of 2.5 m.
        Assert.Equal(2.5f, SurfaceMesh(go).bounds.max.x, 2);

        var panel = MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel;
        // Undo and redo are panel button clicks, and each one reverses or reapplies the whole drag
        // as a single step.
        TestScene.Click(Button(panel, "undoButton"));
        EngineHost.RunFrames(2);
        Assert.Equal(200, fsd.PointsData[2].position.x, 0);
        TestScene.Click(Button(panel, "redoButton"));
        EngineHost.RunFrames(2);
        Assert.Equal(250, fsd.PointsData[2].position.x, 0);

        // A right drag turns the surface about its flags' centre; undone from the panel.
        var start = Camera.main.WorldToScreenPoint(new Vector3(1, 0, 0.5f));
        EngineHost.SetMousePosition(start);
        EngineHost.SetMouseButton(1, true);
        for (int i = 1; i <= 4; i++) { EngineHost.SetMousePosition(start + new Vector3(50 * i, 0)); EngineHost.RunFrames(1); }
        EngineHost.SetMouseButton(1, false);
        EngineHost.RunFrames(1);
        var turned = go.transform.eulerAngles.y;
        // Precision 1 only requires the angle to differ from 0 after rounding. Undo and redo are
        // checked here without extra frames, so they apply the transform immediately.
        Assert.NotEqual(0f, turned, 1);
        TestScene.Click(Button(panel, "undoButton"));
        Assert.Equal(0f, go.transform.eulerAngles.y, 1);
        TestScene.Click(Button(panel, "redoButton"));
        Assert.Equal(turned, go.transform.eulerAngles.y, 1);

        // The wheel scales the points about their centre.
        EngineHost.SetScroll(new Vector2(0, 1));
        EngineHost.RunFrames(1);
        EngineHost.SetScroll(Vector2.zero);
        EngineHost.RunFrames(1);
        // One wheel step up scales the points by 5 %, so 1 becomes 1.05.
        Assert.Equal(1.05f, fsd.Scale, 3);
    }

    [Fact]
    public void Designer_RightDragTurn_UndoneFromThePanel_PutsTheSurfaceBackInPlace()
    {
        var fsd = OpenDesignerOnATerrace();
        var go = fsd.gameObject;
        var panel = MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel;

        // Turned about its flags' centre (1, 0.5 m), which moves its origin.
        var start = Camera.main.WorldToScreenPoint(new Vector3(1, 0, 0.5f));
        EngineHost.SetMousePosition(start);
        EngineHost.SetMouseButton(1, true);
        for (int i = 1; i <= 8; i++) { EngineHost.SetMousePosition(start + new Vector3(50 * i, 0)); EngineHost.RunFrames(1); }
        EngineHost.SetMouseButton(1, false);
        EngineHost.RunFrames(1);
        // Turning about (1, 0.5) rather than the origin moves the object's position, so undo must
        // restore the position as well as the angle.
        Assert.NotEqual(0f, go.transform.position.magnitude, 2);

        TestScene.Click(Button(panel, "undoButton"));
        Assert.Equal(0f, go.transform.eulerAngles.y, 1);
        Assert.Equal(0f, go.transform.position.magnitude, 3);
    }

    [Fact]
    public void Panel_LockKeepsTheSurfaceInPlace_DeleteRemovesTheFlag_SliderTurnsTheTexture()
    {
        var fsd = OpenDesignerOnATerrace();
        var go = fsd.gameObject;
        var panel = MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel;

        // Locked, a drag on the surface does not move it; a flag still moves, and the lock stays shown.
        TestScene.Click(Button(panel, "lockUnlockButton"));
        // Locked, the body drag leaves the position at zero. The flag drag from (2, 0, 1), point
        // 2's corner, still moves that point from x 200 to 230 without adding a point.
        Assert.True(go.GetComponent<ObjBehav>().LockInDesignerMode);
        Drag(new Vector3(1, 0, 0.5f), new Vector3(1, 0, 1), false);
        Assert.Equal(Vector3.zero, go.transform.position);
        Drag(new Vector3(2, 0, 1), new Vector3(2.3f, 0, 1), true);
        Assert.Equal(4, fsd.PointsData.Length);
        Assert.Equal(230, fsd.PointsData[2].position.x, 0);
        Assert.True(panel.GetLockState());

        // The selected flag is deleted from the panel.
        TestScene.Click(Button(panel, "deleteButton"));
        // The last dragged flag is still selected, so point 2 is deleted. The old point 3 at (0,
        // 100) moves down to index 2.
        Assert.Equal(3, fsd.PointsData.Length);
        Assert.Equal(new Vector2(0, 100), fsd.PointsData[2].position);

        // The rotation slider (0..180 degrees) dragged to near its middle turns the texture; undone from the panel.
        var slider = Button(panel.SliderControllerRotation, "slider");
        var corners = new Vector3[4];
        ((RectTransform)slider.transform).GetWorldCorners(corners);
        EngineHost.SetMousePosition(corners[0] + new Vector3(0, 10)); // the handle, at 0
        EngineHost.SetMouseButton(0, true);
        EngineHost.RunFrames(1);
        // Steps the pointer along the diagonal from the bottom-left to the top-right corner at t =
        // 0.1 to 0.5, ending near the middle. The 60 to 100 range allows for where the handle is
        // grabbed.
        for (float t = 0.1f; t < 0.55f; t += 0.1f) { EngineHost.SetMousePosition(corners[0] + (corners[2] - corners[0]) * t); EngineHost.RunFrames(1); }
        EngineHost.SetMouseButton(0, false);
        EngineHost.RunFrames(2);
        // The test shader has no _UVRotation: the angle goes to the other rotations, times 57.3.
        var material = go.transform.Find("surface").GetComponent<MeshRenderer>().material;
        var degrees = panel.SliderControllerRotation.CurrentValue;
        Assert.InRange(degrees, 60f, 100f);
        // Worked: 90 degrees is 1.5708 radians, and times 57.3 that is about 90.01.
        Assert.Equal(degrees * Mathf.PI / 180 * 57.3f, material.GetFloat("_Diffuserotation"), 2);
        TestScene.Click(Button(panel, "undoButton"));
        Assert.Equal(0f, material.GetFloat("_Diffuserotation"), 2);
    }

    /// <summary>The sample library's terrace (a brand's paving) placed in the montage, which opens the designer on it.</summary>
    static SurfaceDesignerUI PlaceTheLibraryTerrace()
    {
        TestScene.Load(() => MontageTests.BuildGameManager());
        TestScene.Reload(() =>
        {
            BuildDesignerScene();
            // The terrace model sits under an inactive bundle object, and its child is registered
            // at sample/terrace. The model itself takes no part in the scene.
            var bundle = new GameObject("sampleBundle"); // the library's terrace model, as its bundle holds it
            bundle.SetActive(false);
            BuildSurface("terrace", Square).transform.SetParent(bundle.transform, false);
            EngineHost.RegisterAsset("sample/terrace", bundle.transform.GetChild(0).gameObject);
        });
        MontageTests.LoadSampleLibrary();
        // Adding the library's terrace entry places a copy under MainNode. The 30 frames let the
        // designer open on it.
        Zalnorel.Global.PC.objObjInstanciation.AddObject(GameManager.Instance.ObjLibManager.objDictionary["terrace"]);
        EngineHost.RunFrames(30);
        return Zalnorel.Global.PC.ObjSurfaceDesignerUI;
    }

    [Fact]
    public void NewSurface_FromThePanel_PlacesAnotherTerraceFromTheLibrary_UndoRemovesIt()
    {
        var ui = PlaceTheLibraryTerrace();
        Assert.True(ui.enabled); // a surface placed opens the designer on it
        var first = ui.SurfaceToConfigure;
        Assert.NotNull(first);

        var panel = MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel;
        TestScene.Click(Button(panel, "newButton"));
        EngineHost.RunFrames(30);
        // New adds a second terrace to the current level and switches to it. Undo removes that
        // object from MainNode and returns to the first, leaving one child.
        Assert.Equal(2, ui.CurrentLevel.StackFunctions.Count);
        Assert.NotSame(first, ui.SurfaceToConfigure);
        Assert.Equal(4, ui.FunctionToConfigure.PointsData.Length);

        TestScene.Click(Button(panel, "undoButton"));
        EngineHost.RunFrames(30);
        Assert.Equal(1, ui.CurrentLevel.StackFunctions.Count);
        Assert.Same(first, ui.SurfaceToConfigure);
        Assert.Equal(1, GameObject.Find("MainNode").transform.childCount);
    }

    [Fact]
    public void LibraryTerrace_TheMouseAddsAFlagAndSwitchesSurface_ConfirmLeavesThemOnTheObjectsLayer()
    {
        var ui = PlaceTheLibraryTerrace();
        var first = ui.SurfaceToConfigure;
        Camera.main.transform.position = new Vector3(0, 5, -2); // the terraces below the designer panel
        Camera.main.transform.rotation = Quaternion.Euler(60, 0, 0);
        // Converts a point in the first terrace's local space to world space, so the click hits it
        // wherever it was placed. It then sends release, press, release there.
        void Click(Vector3 local)
        {
            var p = first.transform.TransformPoint(local);
            Mouse(p, 0, false); Mouse(p, 0, true); Mouse(p, 0, false);
        }

        // A click just inside its edge between points 1 and 2 adds a flag there.
        Click(new Vector3(1.98f, 0, 0.5f));
        Assert.Equal(5, ui.FunctionToConfigure.PointsData.Length);

        // With a new terrace placed beside it, a click on the first switches back to it.
        var panel = MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel;
        TestScene.Click(Button(panel, "newButton"));
        EngineHost.RunFrames(30);
        var second = ui.SurfaceToConfigure;
        Assert.NotSame(first, second);
        // A click in the middle of the first terrace (local 1, 0.5) makes it the configured
        // surface again.
        Click(new Vector3(1, 0, 0.5f));
        Assert.Same(first, ui.SurfaceToConfigure);

        TestScene.Click(panel.ConfirmButton.gameObject);
        EngineHost.RunFrames(2);
        // Confirm puts both surfaces back on layer 9, not only the one being configured.
        Assert.Equal(9, first.transform.Find("surface").gameObject.layer);
        Assert.Equal(9, second.transform.Find("surface").gameObject.layer);
    }

    [Fact]
    public void NewThenDelete_BothUndoneAndRedoneFromThePanel_KeepTheCount()
    {
        var ui = PlaceTheLibraryTerrace();
        var panel = MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel;
        var mainNode = GameObject.Find("MainNode").transform;
        // Each step pairs a button with the expected surface count, checked both in the level's
        // stack and under MainNode: new gives 2, delete 1, then undo 2 and 1, then redo 2 and 1.
        foreach (var (button, surfaces) in new[] { ("newButton", 2), ("deleteButton", 1), ("undoButton", 2), ("undoButton", 1), ("redoButton", 2), ("redoButton", 1) })
        {
            TestScene.Click(Button(panel, button));
            EngineHost.RunFrames(30);
            Assert.Equal(surfaces, ui.CurrentLevel.StackFunctions.Count);
            Assert.Equal(surfaces, mainNode.childCount);
        }
        // Each deletion ran the callback its undo or redo waited for.
        Assert.Null(typeof(UsefullEvents).GetField("OnDeleteObjectCB", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
    }

    /// <summary>
    /// Reads a non-public instance field by name and returns its component's GameObject. It throws
    /// if the field does not exist or holds null.
    /// </summary>
    static GameObject Button(Component c, string field) =>
        ((Component)c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c)).gameObject;

    [Fact]
    public void Regenerate_BuildsTheSurfaceMeshWithPlanarUVsAndACollider()
    {
        GameObject go = null;
        TestScene.Load(() => { BuildMontageRoots(); go = BuildSurface("Terrasse", Square); });
        var fsd = go.GetComponent<Function_SurfaceDesigner>();

        fsd.ReGenerate();

        // ReGenerate also moves the object under MainNode, even with the designer closed.
        Assert.Equal(GameObject.Find("MainNode").transform, go.transform.parent);
        var mesh = go.transform.Find("surface").GetComponent<MeshFilter>().mesh;
        Assert.True(mesh.triangles.Length > 0);
        // The mesh spans the 2 x 1 m square and reaches 1.5 cm below y = 0.
        Assert.Equal(new Vector3(0, -0.015f, 0), mesh.bounds.min);
        Assert.Equal(new Vector3(2, 0, 1), mesh.bounds.max);
        // Upper face (its vertices come last): planar projection of x/z halved.
        var vertices = mesh.vertices;
        var uv = mesh.uv;
        int corner = System.Array.FindLastIndex(vertices, v => v == new Vector3(2, 0, 1));
        // Worked: the corner (2, 0, 1) halved gives UV (1, 0.5).
        Assert.Equal(new Vector2(1, 0.5f), uv[corner]);
        var collider = go.GetComponent<MeshCollider>();
        // The collider uses its own mesh, named collision, reaching 6 cm down.
        Assert.Equal("collision", collider.sharedMesh.name);
        Assert.Equal(-0.06f, collider.sharedMesh.bounds.min.y, 4);
        Assert.Equal(-0.33f, collider.sharedMesh.bounds.min.x, 4);  // the collider is the outline 0.33 m outside the surface
        Assert.Equal(2.33f, collider.sharedMesh.bounds.max.x, 4);
    }

    [Fact]
    public void Regenerate_CurvedCornerIsRoundedInsideTheSquare()
    {
        GameObject go = null;
        TestScene.Load(() => { BuildMontageRoots(); go = BuildSurface("Terrasse", Square); });
        var fsd = go.GetComponent<Function_SurfaceDesigner>();
        // Point 2, the (200, 100) corner, becomes curved with a 50 cm radius. The corner vertex
        // disappears, and the arc meets the edges 0.5 m from it, at (1.5, 1) and (2, 0.5).
        fsd.PointsData[2].junctionType = JunctionType.Curved;
        fsd.PointsData[2].radius = 50;

        fsd.ReGenerate();

        var vertices = go.transform.Find("surface").GetComponent<MeshFilter>().mesh.vertices;
        Assert.DoesNotContain(vertices, v => v == new Vector3(2, 0, 1));
        Assert.Contains(vertices, v => Mathf.Abs(v.x - 1.5f) < 1e-3f && Mathf.Abs(v.z - 1) < 1e-3f);
        Assert.Contains(vertices, v => Mathf.Abs(v.x - 2) < 1e-3f && Mathf.Abs(v.z - 0.5f) < 1e-3f);
    }

    [Fact]
    public void SaveLoad_RoundTripKeepsPointsLevelOrderRotationAndScale()
    {
        GameObject a = null, b = null;
        TestScene.Load(() =>
        {
            BuildMontageRoots();
            a = BuildSurface("A", Square);
            // B starts as a different, three-point surface, so everything checked after Load must
            // have come from the stream.
            b = BuildSurface("B", new Vector2(0, 0), new Vector2(10, 0), new Vector2(0, 10));
        });
        var source = a.GetComponent<Function_SurfaceDesigner>();
        source.PointsData[1].junctionType = JunctionType.Curved;
        source.PointsData[1].radius = 20;
        source.Level = 1.5f;
        source.Order = 3;
        source.UVRotation = 0.5f;
        source.Scale = 1.25f;

        var stream = new MemoryStream();
        source.Save(new BinaryWriter(stream));
        stream.Position = 0;
        var target = b.GetComponent<Function_SurfaceDesigner>();
        target.Load(new BinaryReader(stream));

        // Load read exactly the bytes Save wrote, no more and no fewer.
        Assert.Equal(stream.Length, stream.Position);
        Assert.Equal(4, target.PointsData.Length);
        Assert.Equal(new Vector2(200, 100), target.PointsData[2].position);
        Assert.Equal(JunctionType.Curved, target.PointsData[1].junctionType);
        Assert.Equal(20f, target.PointsData[1].radius);
        Assert.Equal(1.5f, target.Level);
        Assert.Equal(3, target.Order);
        Assert.Equal(source.UVRotation, target.UVRotation, 3);
        Assert.Equal(1.25f, target.Scale);
        var material = b.transform.Find("surface").GetComponent<MeshRenderer>().material;
        Assert.Equal(0.5f * 57.3f, material.GetFloat("_Diffuserotation"), 3);
        // Load also rebuilt the mesh: B's 10 cm triangle now reaches x = 2 m.
        Assert.Equal(2f, b.transform.Find("surface").GetComponent<MeshFilter>().mesh.bounds.max.x, 3);
    }

    [Fact]
    public void SaveLoad_UVRotationOfAMaterialWithItsOwnProperty_IsKept()
    {
        GameObject a = null, b = null;
        TestScene.Load(() =>
        {
            BuildMontageRoots();
            a = BuildSurface("A", Square);
            b = BuildSurface("B", Square);
            // Both materials are given a _UVRotation property, so the rotation is stored in that
            // property and read back from it.
            foreach (var go in new[] { a, b })
                go.transform.Find("surface").GetComponent<MeshRenderer>().sharedMaterial.SetFloat("_UVRotation", 0f);
        });
        var source = a.GetComponent<Function_SurfaceDesigner>();
        source.UVRotation = 0.5f;

        var stream = new MemoryStream();
        source.Save(new BinaryWriter(stream));
        stream.Position = 0;
        var target = b.GetComponent<Function_SurfaceDesigner>();
        target.Load(new BinaryReader(stream));

        Assert.Equal(0.5f, target.UVRotation, 3);
        Assert.Equal(0.5f, b.transform.Find("surface").GetComponent<MeshRenderer>().material.GetFloat("_UVRotation"), 3);
    }

    [Fact]
    public void CatalogueBuilders_ReadModulesAndStairsFromTheXml()
    {
        const string xml = @"<?xml version=""1.0""?>
<bibliotheque id=""7"" nom=""Sols"" version=""3"">
  <modules marque=""Acme"">
    <module type=""mod.surface"" nom=""surface"" subindex=""0"">
      <couleurs><couleur id=""1"" R=""255"" G=""0"" B=""0""><nom><text lang=""fr"" defaut=""true"">Rouge</text></nom></couleur></couleurs>
    </module>
    <module type=""mod.margelle"" nom=""margelle"" />
  </modules>
  <accessoires>
    <categorie id=""12"" dependance=""4"">
      <nom><text lang=""fr"" defaut=""true"">Escaliers</text><text lang=""en"">Stairs</text></nom>
      <objet id=""5"" type=""roman"" marque=""Acme""><thumbnail fichier=""thumbs/roman.png"" /><nom><text lang=""en"">Roman stair</text></nom></objet>
      <objet id=""x"" type=""droit"" />
    </categorie>
  </accessoires>
</bibliotheque>";
        // The library is read from the first bibliotheque node, with bundles/sols as the bundle
        // path.
        XMLNode document = new XMLParser().Parse(xml);
        OSLib library = new OSLibBuilder(document.GetNode("bibliotheque>0"), "bundles/sols").GetLibModel();

        var modules = library.GetModulesList().Single();
        Assert.Equal("Acme", modules.GetBrand());
        Assert.Equal(new[] { "mod.surface", "mod.margelle" }, modules.GetStandardModuleList().Select(m => m.GetModuleType()));
        var surface = modules.FindModule("mod.surface");
        Assert.Equal("Acme", surface.GetBrand());
        Assert.Equal(new Color(1, 0, 0, 1), surface.GetColorsList().Single().GetColor());
        // The colour's only name is the default French one, and asking for English returns it.
        Assert.Equal("Rouge", surface.GetColorsList()[0].GetText("en"));

        var stairs = library.GetStairsList().Single();
        Assert.Equal(12, stairs.GetId());
        Assert.Equal(4, stairs.GetDependance());
        Assert.Equal("Stairs", stairs.GetText("en"));
        // A language with no text (de) returns the category's default French name. The roman
        // stair's only text, English, is returned for French.
        Assert.Equal("Escaliers", stairs.GetText("de"));
        var roman = stairs.GetStairs()[0];
        Assert.Equal(5, roman.GetId());
        Assert.Equal("roman", roman.GetStairType());
        Assert.Equal("Acme", roman.GetBrand());
        Assert.Equal("thumbs/roman.png", roman.GetThumbnailPath());
        Assert.Equal("Roman stair", roman.GetText("fr"));
        // An unreadable id becomes 0; a missing thumbnail an empty path.
        Assert.Equal(0, stairs.GetStairs()[1].GetId());
        Assert.Equal("", stairs.GetStairs()[1].GetThumbnailPath());
    }

    /// <summary>The montage's roots with a square terrace added to the designer's first level.</summary>
    static Function_SurfaceDesigner TerraceInTheMontage(out SurfaceDesignerUI ui)
    {
        // The lambda passed to TestScene.Load cannot capture an out parameter, so the UI is held
        // in a local and copied to ui afterwards.
        SurfaceDesignerUI built = null;
        GameObject go = null;
        TestScene.Load(() => { built = BuildMontageRoots(); go = BuildSurface("Terrasse", Square); });
        ui = built;
        var fsd = go.GetComponent<Function_SurfaceDesigner>();
        ui.GetLevel(0).AddSurface(fsd); // as ObjInstanciation does for a new surface
        EngineHost.RunFrames(2);
        return fsd;
    }

    /// <summary>
    /// Mesh bounds here are in metres and mirror the points in cm.
    /// </summary>
    static Mesh SurfaceMesh(GameObject go) => go.transform.Find("surface").GetComponent<MeshFilter>().mesh;

    [Fact]
    public void Flags_AddMoveUndoRedo_EditThePointsAndTheMesh()
    {
        var fsd = TerraceInTheMontage(out var ui);
        var go = fsd.gameObject;
        ui.SetSelectedSurface(go);
        // Selecting the surface creates a flags child with one flag per point.
        Assert.Equal(4, go.transform.Find("flags").childCount);

        // A flag added on the edge between points 1 and 2, as the designer records it.
        var undo = Zalnorel.Global.PC.objUndoRedo;
        // IndexFlag 1 inserts after point 1, so the new point sits at index 2, and its flag, named
        // groundFlag 002, becomes the selected one.
        undo.AddCommand(new Zalnorel.UR_CreateFlag { SurfaceToConfigure = go, IndexFlag = 1, CurrentPosition = new Vector2(200, 50) });
        undo.Do();
        EngineHost.RunFrames(2);
        Assert.Equal(5, fsd.PointsData.Length);
        Assert.Equal(new Vector2(200, 50), fsd.PointsData[2].position);
        Assert.Equal("groundFlag 002", ui.FlagToConfigure.name);
        Assert.Equal(2, ui.FlagToConfigureIndex);

        // Dragged outwards by 50 cm.
        var flag = go.transform.Find("flags").Find("groundFlag 002");
        // OldPosition is the flag's current world position, kept for undo. NewPosition (2.5, 0,
        // 0.5) m becomes (250, 50) cm.
        undo.AddCommand(new Zalnorel.UR_MoveFlag { SurfaceToConfigure = go, IndexFlag = 2, OldPosition = flag.position, NewPosition = new Vector3(2.5f, 0, 0.5f) });
        undo.Do();
        EngineHost.RunFrames(2);
        Assert.Equal(new Vector2(250, 50), fsd.PointsData[2].position);
        Assert.Equal(2.5f, SurfaceMesh(go).bounds.max.x, 3);

        // The first undo moves the point back to x 2. The second removes the flag and clears the
        // selection. Two Do calls then replay both and leave nothing more to do.
        undo.Undo();
        EngineHost.RunFrames(2);
        Assert.Equal(new Vector2(200, 50), fsd.PointsData[2].position);
        Assert.Equal(2f, SurfaceMesh(go).bounds.max.x, 3);
        undo.Undo();
        EngineHost.RunFrames(2);
        Assert.Equal(4, fsd.PointsData.Length);
        Assert.Null(ui.FlagToConfigure);
        undo.Do();
        undo.Do();
        EngineHost.RunFrames(2);
        Assert.Equal(new Vector2(250, 50), fsd.PointsData[2].position);
        Assert.False(undo.HasDoable());
    }

    [Fact]
    public void ScaleAndMoveSurface_AreAppliedAndUndone()
    {
        var fsd = TerraceInTheMontage(out var ui);
        var go = fsd.gameObject;

        // The scale slider asks for an absolute scale of 1.5, about the points' centre (100, 50).
        fsd.ScalePointsDataAbsolute(1.5f);
        EngineHost.RunFrames(2);
        Assert.Equal(1.5f, fsd.Scale, 4);
        // Worked, about (100, 50): point 0's x becomes 100 + 1.5 × (0 − 100) = −50, point 2's y
        // becomes 50 + 1.5 × 50 = 125, and the mesh's maximum x becomes 2.5 m.
        Assert.Equal(-50f, fsd.PointsData[0].position.x, 3);
        Assert.Equal(125f, fsd.PointsData[2].position.y, 3);
        Assert.Equal(2.5f, SurfaceMesh(go).bounds.max.x, 3);

        var undo = Zalnorel.Global.PC.objUndoRedo;
        // Moves the object to (3, 0, 1) and turns it 90 degrees. The two undos then reverse this
        // move and the earlier scale, in reverse order.
        undo.AddCommand(new Zalnorel.UR_MoveSurface { SurfaceToConfigure = go, OldPosition = go.transform.position, NewPosition = new Vector3(3, 0, 1), NewRotation = new Vector3(0, 90, 0) });
        undo.Do();
        EngineHost.RunFrames(2);
        Assert.Equal(new Vector3(3, 0, 1), go.transform.position);
        Assert.Equal(90f, go.transform.eulerAngles.y, 3);

        undo.Undo();
        undo.Undo();
        EngineHost.RunFrames(2);
        Assert.Equal(Vector3.zero, go.transform.position);
        Assert.Equal(1f, fsd.Scale, 4);
        Assert.Equal(new Vector2(0, 0), fsd.PointsData[0].position);
        Assert.Equal(new Vector2(200, 100), fsd.PointsData[2].position);
    }

    [Fact]
    public void CsgRebuild_EachSurfaceIsCutByTheSurfacesAboveAndTheCutters()
    {
        SurfaceDesignerUI ui = null;
        GameObject lower = null, upper = null, cutter = null;
        TestScene.Load(() =>
        {
            ui = BuildMontageRoots();
            lower = BuildSurface("Gazon", Square);
            upper = BuildSurface("Dallage", new Vector2(50, 20), new Vector2(150, 20), new Vector2(100, 80));
            // Only the cutter with an enabled renderer under the TagCSG object is expected among
            // the operands; the child whose renderer is disabled is left out.
            var pool = new GameObject("Abri", typeof(Zalnorel.TagCSG));
            cutter = new GameObject("bool", typeof(MeshFilter), typeof(MeshRenderer), typeof(CSGObject));
            cutter.transform.SetParent(pool.transform, false);
            var hidden = new GameObject("hidden", typeof(MeshFilter), typeof(MeshRenderer), typeof(CSGObject));
            hidden.GetComponent<MeshRenderer>().enabled = false;
            hidden.transform.SetParent(pool.transform, false);
        });
        var level = ui.GetLevel(0);
        level.AddSurface(lower.GetComponent<Function_SurfaceDesigner>());
        level.AddSurface(upper.GetComponent<Function_SurfaceDesigner>());
        EngineHost.RunFrames(3);

        var lowerCsg = lower.transform.Find("surface").GetComponent<CSGObject>();
        // Surfaces are added lower then upper, and the upper ends with Order 1. The lower surface
        // subtracts the upper one and the cutter; the upper is cut by the cutter alone.
        Assert.Equal(CsgOperation.ECsgOperation.CsgOper_Subtractive, lowerCsg.LastOperation);
        Assert.Equal(new[] { upper.transform.Find("surface").gameObject, cutter }, lowerCsg.Operands);
        Assert.Equal(new[] { cutter }, upper.transform.Find("surface").GetComponent<CSGObject>().Operands);
        Assert.Equal(1, upper.GetComponent<Function_SurfaceDesigner>().Order);
        Assert.True(SurfaceMesh(upper).triangles.Length > 0);
    }

    [Fact]
    public void ChangeMaterial_ColourOfTheSurfaceModuleIsAppliedAndUndone()
    {
        SurfaceDesignerUI ui = null;
        GameObject go = null, border = null;
        TestScene.Load(() =>
        {
            ui = BuildMontageRoots();
            go = BuildSurface("Terrasse", Square);
            border = new GameObject("bordure", typeof(MeshFilter), typeof(MeshRenderer));
            border.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            border.transform.SetParent(go.transform.Find("surface"), false);
            const string xml = @"<modules marque=""Acme""><module type=""mod.surface"" nom=""surface""><couleurs>
                <couleur id=""1"" R=""255"" G=""255"" B=""255"" />
                <couleur id=""2"" R=""0"" G=""0"" B=""255"" type2=""bordure"" R2=""255"" G2=""0"" B2=""0"" />
              </couleurs></module></modules>";
            var modules = new OSLibModulesBuilder(new XMLParser().Parse(xml).GetNode("modules>0")).GetLibModel();
            // The model's modules hold the mod.surface colours parsed above; its library argument
            // is null here.
            go.AddComponent<ObjData>().ObjectModel = new OSLibObject(1, "sol", "Acme", "", null, null, modules, null, false);
        });
        var fsd = go.GetComponent<Function_SurfaceDesigner>();
        ui.GetLevel(0).AddSurface(fsd);
        EngineHost.RunFrames(2);

        var undo = Zalnorel.Global.PC.objUndoRedo;
        // The indexes point into the colour list. The second colour is blue for the surface and
        // carries a red second colour, which goes to the child named bordure.
        undo.AddCommand(new Zalnorel.UR_ChangeMaterialSurface { CurrentFunction = fsd, OldIndex = 0, NewIndex = 1 });
        undo.Do();
        var surfaceMaterial = go.transform.Find("surface").GetComponent<MeshRenderer>().material;
        Assert.Equal(new Color(0, 0, 1, 1), surfaceMaterial.color);
        Assert.Equal(new Color(1, 0, 0, 1), border.GetComponent<MeshRenderer>().material.color);
        Assert.Equal(go, ui.SurfaceToConfigure);

        undo.Undo();
        Assert.Equal(new Color(1, 1, 1, 1), surfaceMaterial.color);
    }

    [Fact]
    public void SurfaceWithoutPoints_LosesItsFunction()
    {
        GameObject go = null;
        TestScene.Load(() => { BuildMontageRoots(); go = BuildSurface("Vide"); });
        EngineHost.RunFrames(1);

        // After a single frame the function is gone from an object built with no points, and its
        // surface child holds a DynamicMapper.
        Assert.Null(go.GetComponent<Function_SurfaceDesigner>());
        Assert.NotNull(go.transform.Find("surface").GetComponent<DynamicMapper>());
    }
}
