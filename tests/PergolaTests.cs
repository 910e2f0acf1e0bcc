/*
 * Exercises the pergola configurator in Unity scenes driven by xUnit. Helpers build pergolas from
 * small mesh parts, equip them with accessory components, and assemble the montage scene with a
 * designer window whose fields are filled by reflection. Each test then either drives the model
 * directly or clicks designer buttons, and asserts on the generated transforms, lights and saved
 * data. Model-driven tests create bays, set side data and call GenerateCR. The static fields
 * first, second and designer are shared by helpers and tests, so every test rebuilds its scene
 * through TestScene.Load or TestScene.Reload before reading them. Generated geometry is only
 * checked after EngineHost.RunFrames has let the engine run.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using RentaRa.Managers;
using RentaRa.UI.Montage;
using RentaRa.UI.Montage.Pergola;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalnorel.Global;

public class PergolaTests
{
    // A part of the pergola prefab (beam, corner, foot, gizmo): a mesh of 0.1 m.
    static GameObject Part(string name, float size = 0.1f)
    {
        // Creating the object with MeshFilter and MeshRenderer up front means the GetComponent
        // calls below find both components.
        var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        // The mesh holds only two vertices, the opposite corners of a box that is size long on x
        // and 0.1 on y and z. For the default size of 0.1 it spans -0.05 to 0.05 on every axis;
        // for size 1 it spans -0.5 to 0.5 on x. There are no triangles, so only the bounds carry
        // meaning.
        go.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-size / 2, -0.05f, -0.05f), new Vector3(size / 2, 0.05f, 0.05f) } };
        // Bounds are recomputed from the two vertices just assigned so the mesh reports the box
        // they describe.
        go.GetComponent<MeshFilter>().sharedMesh.RecalculateBounds();
        // Parts start inactive, and callers that need an active reference, such as the accessory
        // meshes in Equip, activate them themselves.
        go.SetActive(false);
        return go;
    }

    // The pergola as the library prefab holds it: the configurator and its "Frame" colour function.
    static FunctionConf_PergolaAutoFeet Pergola(string name)
    {
        var go = new GameObject(name);
        // The configurator is returned, while its GameObject also carries the ObjData and the
        // designer function added further down.
        var paf = go.AddComponent<FunctionConf_PergolaAutoFeet>();
        paf.MeshBeam = Part("beam");
        paf.MeshCorner = Part("corner");
        paf.MeshFeet = Part("feet");
        paf.MeshGizmo = Part("gizmo");
        // The material name is what AssertSameConfig compares when a configuration holds a
        // Material.
        paf.MatFrame = new Material(Shader.Find("Standard")) { name = "matFrame" };
        // Limits keep widths between 1 and 10 m and heights between 1 and 3 m, with a minimum
        // depth of 1 m. The widths the tests use (3.55, 4.2, 5.5, 7) all fall inside this range.
        paf.WidthMin = 1; paf.WidthMax = 10; paf.DepthMin = 1; paf.HeightMin = 1; paf.HeightMax = 3;
        // The tests' expected values are built from these sizes. The beam x scale is (width - 2 *
        // beamSizeW) * 10, so a 5.5 m bay gives (5.5 - 0.2) * 10 = 53. The gap between corner feet
        // is width - feetSize, so 5.5 - 0.1 = 5.4.
        paf.beamSizeW = 0.1f; paf.beamSizeH = 0.2f; paf.feetSize = 0.1f;
        go.AddComponent<ObjData>();
        var pd = go.AddComponent<Function_PergolaDesigner>();
        // The function is named "Frame", the name ColorCharts_AreReadFromTheLibraryConfiguration
        // passes to GetFuncPD.
        pd.FunctionName = "Frame";
        return paf;
    }

    // The frame's part prefabs as the library prefab holds them: active, with their colliders, under an inactive holder.
    static void LibraryParts(FunctionConf_PergolaAutoFeet p)
    {
        // Because the holder is inactive, each part under it stays inactive in the hierarchy even
        // after SetActive(true), so none of them shows in the scene.
        var holder = new GameObject("parts");
        holder.SetActive(false);
        foreach (var part in new[] { p.MeshBeam, p.MeshCorner, p.MeshFeet, p.MeshGizmo })
        {
            // The MeshCollider is what the feet test reads bounds from to aim its click at a foot,
            // which is why it opens its panel with libraryParts set.
            part.AddComponent<MeshCollider>();
            part.transform.SetParent(holder.transform);
            part.SetActive(true);
        }
    }

    /// <summary>
    /// These are the pergolas of the current scene. BuildScene sets both, but BuildDesignerScene
    /// only replaces first. second receives the saved or copied configuration in the save, blind
    /// and copy tests.
    /// </summary>
    static FunctionConf_PergolaAutoFeet first, second;

    // The designer window of the montage canvas (CanvasMontage > PergolaDesigner) with its panels, as the prefab holds it.
    static PergolaDesigner Designer(Transform canvasMontage)
    {
        var ui = TestScene.UI("PergolaDesigner", canvasMontage, 0, 0, 1600, 800);
        // The window stays inactive while its fields are filled. Unity defers Awake and OnEnable
        // of components on an inactive object, so the designer only wakes once everything is set
        // at the end.
        ui.SetActive(false);
        var designer = ui.AddComponent<PergolaDesigner>();
        // The field name is given as the designer declares it, because TestScene.Set assigns the
        // value by name.
        TestScene.Set(designer, "rectExpandlable", TestScene.UI("Expandable", ui.transform, 0, -380, 1600, 88).transform);
        TestScene.Set(designer, "buttonAction", TestScene.UI("buttonAction", ui.transform, 700, -350, 80, 40, typeof(Image), typeof(Button)).GetComponent<Button>());
        // n counts the buttons laid out so far. It is passed by reference through the whole
        // recursive fill so every button gets its own grid slot.
        int n = 0;
        FillUI(designer, designer, ref n);
        ui.SetActive(true);
        return designer;
    }

    // Gives each empty inspector field of a designer part its object: panels and buttons of the project's types
    // get their own child (filled the same way), the rest as MontageTests.Fill does; buttons are laid out apart.
    static void FillUI(Component c, PergolaDesigner designer, ref int n)
    {
        // The loop walks the component's class and then each base class up to MonoBehaviour. It
        // reads only the fields each level declares, which lets it reach private fields of base
        // classes too.
        for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Fields that already hold a live object are left alone. Unity's overloaded !=
                // treats a destroyed object as null, so such a field is filled again.
                if (f.GetValue(c) is UnityEngine.Object o && o != null) continue;
                var ft = f.FieldType;
                // A reference back to the designer receives the window being built rather than a
                // new component.
                if (ft == typeof(PergolaDesigner)) { f.SetValue(c, designer); continue; }
                // Only MonoBehaviour types from the designer's own assembly, RawImage and
                // Transform get a child object here. Every other field is skipped by this loop.
                if (!(ft.Assembly == typeof(PergolaDesigner).Assembly && typeof(MonoBehaviour).IsAssignableFrom(ft)) && ft != typeof(RawImage) && ft != typeof(Transform)) continue;
                bool panel = typeof(PergolaUIFunctionsBase).IsAssignableFrom(ft);
                // Panels get a full 1600 by 800 child. Other objects sit on a grid of 16 per row,
                // 100 apart in x from -750 and 60 apart in y from 350. For example, n = 4 lands at
                // (-350, 350) and n = 16 starts a second row at (-750, 290); n is only incremented
                // in the y term, after both terms have read it.
                var go = panel ? TestScene.UI(f.Name, c.transform, 0, 0, 1600, 800)
                    : TestScene.UI(f.Name, c.transform, -750 + 100 * (n % 16), 350 - 60 * (n++ / 16), 80, 40);
                // The child is kept inactive while its component is added and filled, so it too
                // wakes with its fields already set.
                go.SetActive(false);
                // A Transform field takes the child's transform, and every other type is added to
                // the child as a component.
                var value = ft == typeof(Transform) ? go.transform : go.AddComponent(ft);
                if (value is MonoBehaviour child)
                {
                    // The new component is filled recursively with the same designer and counter
                    // before it is activated.
                    FillUI(child, designer, ref n);
                    // Panels are then made invisible and let clicks through, so only a panel the
                    // designer opens later is seen and clicked.
                    if (panel) { var g = go.GetComponent<CanvasGroup>(); g.alpha = 0; g.blocksRaycasts = false; }
                }
                go.SetActive(true);
                f.SetValue(c, value);
            }
        MontageTests.Fill(c);
        // Each arrow button of a slider gets an ArrowSliderButton. The cast expects the fill above
        // to have put a Button in leftButton and rightButton.
        if (c is SliderController)
            foreach (var arrow in new[] { "leftButton", "rightButton" })
                ((Button)typeof(SliderController).GetField(arrow, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c)).gameObject.AddComponent<ArrowSliderButton>();
        // Moving the item's button to the last sibling draws it over the item's other children, so
        // a click on it reaches the button.
        if (c is PergolaItemButton item)
            item.Button.transform.SetAsLastSibling();
        // Every panel asks its layout for a height of 300.
        if (c is PergolaUIFunctionsBase p)
            p.LayoutElement.preferredHeight = 300;
    }

    // A spot or LED prefab: a "LED" plane and a light.
    static GameObject Lamp(string name, string plane)
    {
        var go = new GameObject(name);
        // The emissive plane is a 1 m part with its own matLED material, activated so it is copied
        // visible.
        var led = Part(plane, 1f);
        led.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "matLED" };
        led.transform.SetParent(go.transform);
        led.SetActive(true);
        // The Light sits on a separate child, so tests can find the plane by name and the light
        // with GetComponentInChildren.
        new GameObject("light", typeof(Light)).transform.SetParent(go.transform);
        return go;
    }

    // Every option of the pergola library model (blades, blind, glass, trellis, fanlight, window box, tube spots,
    // peripheral spots, strip LED) with its prefabs, as the library prefab holds them.
    static void Equip(FunctionConf_PergolaAutoFeet p)
    {
        var go = p.gameObject;
        var blades = go.AddComponent<Blade_PAF>();
        blades.meshRefS = Part("bladeS"); blades.meshRefP = Part("bladeP");
        blades.refMat = new Material(Shader.Find("Standard")) { name = "matBlade" };
        // With blades 0.2 apart, a 3.55 m bay holds floor((3.55 - 0.1) / 0.2) = 17 blades, the
        // count the blade tests expect.
        blades.bladeS = 4.5f; blades.bladeP = 4.5f; blades.bladeW = 0.2f; blades.angleOpenMax = 120;
        // Each option that the designer opens gets its own Function_PergolaDesigner, told apart by
        // its FunctionName.
        go.AddComponent<Function_PergolaDesigner>().FunctionName = "Blade";
        var blind = go.AddComponent<Blind_PAF>();
        blind.meshRef = Part("blind", 1f); blind.extensionRef = Part("box"); blind.ballastRef = Part("ballast");
        blind.trackIntRef = Part("trackInt"); blind.trackExtRef = Part("trackExt");
        // Only the blind cloth is activated; the box, ballast and tracks stay inactive.
        blind.meshRef.SetActive(true);
        blind.MatBlind = new Material(Shader.Find("Standard")) { name = "matBlind" };
        // The blind width is capped at 6 m and its height at 3 m.
        blind.unwinderH = 0.2f; blind.widthMax = 6; blind.widthMinT = 0.5f; blind.widthMinC = 0.5f; blind.heightMax = 3;
        go.AddComponent<Function_PergolaDesigner>().FunctionName = "Blind";
        var glass = go.AddComponent<Glass_PAF>();
        glass.MeshGlass = Part("glassDoor", 1f); glass.MeshHandle = Part("handle");
        glass.MeshTrack3SwingDoorsUp = Part("trackUp", 1f); glass.MeshTrack3SwingDoorsDown = Part("trackDown", 1f);
        // The 2.6 m cap is why the accessories test sees every door removed once the height
        // reaches 2.8 m.
        glass.MaxHeight = 2.6f;
        var trellis = go.AddComponent<Trellised_PAF>();
        trellis.meshRef = Part("claustra", 1f); trellis.mountingRef = Part("mounting", 1f);
        var fanlight = go.AddComponent<Fanlight_PAF>();
        fanlight.meshRef = Part("fanlight", 1f);
        var box = go.AddComponent<WindowBox_PAF>();
        // The window box reference is an active holder with a pot and a flower under it. The
        // flower is left inactive, and the accessories test expects it to stay hidden when
        // ShowFlowers is not set.
        box.meshRef = new GameObject("windowbox");
        Part("pot", 0.8f).transform.SetParent(box.meshRef.transform);
        Part("flower").transform.SetParent(box.meshRef.transform);
        // These references are activated so that the copies built from them are visible, unlike
        // the frame parts, which stay inactive.
        foreach (var o in new[] { glass.MeshGlass, glass.MeshHandle, glass.MeshTrack3SwingDoorsUp, glass.MeshTrack3SwingDoorsDown, trellis.meshRef, trellis.mountingRef, fanlight.meshRef, box.meshRef.transform.Find("pot").gameObject })
            o.SetActive(true);
        var spots = go.AddComponent<TubeSpot_PAF>();
        spots.MeshBeam = Part("tube");
        // Tube spots and peripheral spots both use a lamp whose plane is named "LED".
        spots.MeshSpot = Lamp("spot", "LED");
        go.AddComponent<Peripheral_PAF>().meshRef = Lamp("peripheral", "LED");
        var strip = go.AddComponent<StripLed_PAF>();
        // The strip light's plane is named "Plane", the name the strip LED test looks up.
        strip.fakeLightRef = Lamp("stripLight", "Plane");
        strip.fakeLightMat = new Material(Shader.Find("Standard")) { name = "matStripLed" };
    }

    // Two configurations are the same: values equal, option lists alike, materials of the same name.
    static void AssertSameConfig(ArrayList expected, ArrayList actual)
    {
        // Counts are compared first, so indexing actual can never run past its end.
        Assert.Equal(expected.Count, actual.Count);
        for (int i = 0; i < expected.Count; i++)
        {
            // Nested lists are compared recursively, and materials only by name, so two different
            // Material objects with the same name pass. Every other value goes through
            // Assert.Equal.
            if (expected[i] is ArrayList list) AssertSameConfig(list, (ArrayList)actual[i]);
            else if (expected[i] is Material m) Assert.Equal(m.name, ((Material)actual[i]).name);
            else Assert.Equal(expected[i], actual[i]);
        }
    }

    /// <summary>
    /// This is the designer window of the last BuildDesignerScene, read by OpenPanel, Press and the
    /// designer tests.
    /// </summary>
    static PergolaDesigner designer;

    // The Montage scene with the pergola designer, and a pergola of the pergola library placed and selected.
    static void BuildDesignerScene()
    {
        // The montage scene has to exist first, because MainScene, MainNode and the CanvasMontage
        // are looked up right after this call.
        MontageTests.BuildMontageScene();
        GameObject.Find("MainScene").AddComponent<NewPergolaDesignerUI>();
        var cm = UnityEngine.Object.FindObjectOfType<CanvasMontage>();
        designer = Designer(cm.transform);
        // The designer built under the canvas is stored in the canvas's pergolaDesigner field.
        TestScene.Set(cm, "pergolaDesigner", designer);
        first = Pergola("Pergola(Clone)");
        first.transform.SetParent(GameObject.Find("MainNode").transform);
        // ObjBehav is added only here, so only the designer scene's pergola has it.
        first.gameObject.AddComponent<ObjBehav>();
        // The library points at os3d_pergola under StreamingAssets, and the object names
        // Pergola_conf as its configuration. The colour-chart test builds the same pair and
        // expects its charts to be read from there.
        var library = new OSLib(1, "1", "", "pergolas", Path.Combine(TestScene.DataPath, "StreamingAssets", "os3d_pergola"));
        first.GetComponent<ObjData>().ObjectModel = new OSLibObject(7, "pergola", "", "", library, null, null, null, false);
        first.GetComponent<Function_PergolaDesigner>().ConfigurationName = "Pergola_conf";
    }

    // Clicks a button of the designer's open panel.
    static void Press(Component panel, string field)
    {
        // The panel's class is searched first, then each base class, stopping at the first level
        // whose field holds a value.
        object v = null;
        for (var t = panel.GetType(); v == null && t != null; t = t.BaseType)
            v = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.GetValue(panel);
        // A PergolaItemButton is clicked through its inner Button's object; any other value is
        // cast to Component and its own object is clicked.
        TestScene.Click(v is PergolaItemButton b ? b.Button.gameObject : ((Component)v).gameObject);
        // Two frames run so the click is handled before the caller asserts.
        EngineHost.RunFrames(2);
    }

    /// <summary>
    /// This is the minimal scene without montage UI: a MainScene object, an ObjInteraction
    /// component and two bare pergolas with the same name.
    /// </summary>
    static void BuildScene()
    {
        new GameObject("MainScene");
        new GameObject("ObjInteraction", typeof(ObjInteraction));
        first = Pergola("Pergola(Clone)");
        second = Pergola("Pergola(Clone)");
    }

    /// <summary>
    /// This test walks the full designer flow: opening on the default controls, switching to modify
    /// mode on the frame panel, turning the single bay into a 5.5 by 5.5 double bay, switching
    /// back, then closing with DoValidate.
    /// </summary>
    [Fact]
    public void Designer_OpensOnThePergola_ModifyGivesTheFramePanel_OkAndValidateCloseIt()
    {
        TestScene.Load(() => MontageTests.BuildGameManager());
        TestScene.Reload(BuildDesignerScene);
        // Three frames let the newly loaded objects start before the pergola is selected.
        EngineHost.RunFrames(3);
        PC.objObjInteraction.SetSelected(first.gameObject);
        var function = first.GetComponent<Function_PergolaDesigner>();

        // The null is cast to ConfigurationButton to pick that DoAction overload.
        Assert.True(function.DoAction((ConfigurationButton)null));
        // Thirty frames run after each opening or mode change before the window's state is
        // checked.
        EngineHost.RunFrames(30);
        Assert.True(designer.IsOpened());
        Assert.IsType<PergolaDefaultMainControlsUI>(designer.OpenedFunction);

        Press(designer, "buttonAction");
        EngineHost.RunFrames(30);
        Assert.True(designer.ModifyMode);
        var frame = designer.PergolaStructureFrameUI;
        Assert.Same(frame, designer.OpenedFunction);

        Press(frame, "doubleBayButton");
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        Assert.Equal(FunctionConf_PergolaAutoFeet.PergolaMode.DoubleBay, first.Mode);
        Assert.Equal(5.5f, bay.Width);
        Assert.Equal(5.5f, bay.Depth);
        // With beamSizeW 0.1 the north beam's x scale must be (5.5 - 0.2) * 10 = 53, checked to
        // one decimal place.
        Assert.Equal((5.5f - 2 * first.beamSizeW) * 10, first.RootFrame.Find(bay.Name + "_beam_N").localScale.x, 1);
        // The double bay keeps eight feet entries, but only four are shown.
        Assert.Equal(8, first.FeetsDict.Count);
        Assert.Equal(4, first.FeetsDict.Values.Count(f => !f.Hidden));
        var nw = first.GetFeetBySide(bay, FunctionConf_PergolaAutoFeet.NorthWestSide).go3D.transform;
        var ne = first.GetFeetBySide(bay, FunctionConf_PergolaAutoFeet.NorthEastSide).go3D.transform;
        // The corner feet must stand 5.5 - 0.1 = 5.4 apart, checked to two decimal places.
        Assert.Equal(5.5f - first.feetSize, ne.localPosition.x - nw.localPosition.x, 2);

        Press(designer, "buttonAction");
        EngineHost.RunFrames(30);
        Assert.False(designer.ModifyMode);
        Assert.IsType<PergolaDefaultMainControlsUI>(designer.OpenedFunction);

        Assert.True(function.DoValidate());
        EngineHost.RunFrames(30);
        Assert.False(designer.IsOpened());
    }

    /// <summary>
    /// Glass, trellis and window box are built on a single bay, and the test checks that glass is
    /// removed and trellis follows when the height changes.
    /// </summary>
    [Fact]
    public void Accessories_GlassTrellisAndWindowBoxBuiltOnTheirSideOrCorner()
    {
        Glass_PAF glass = null; Trellised_PAF trellis = null; WindowBox_PAF box = null;
        TestScene.Load(() =>
        {
            BuildScene();
            glass = first.gameObject.AddComponent<Glass_PAF>();
            glass.MeshGlass = Part("glassDoor", 1f); glass.MeshHandle = Part("handle");
            glass.MeshTrack3SwingDoorsUp = Part("trackUp", 1f); glass.MeshTrack3SwingDoorsDown = Part("trackDown", 1f);
            glass.MaxHeight = 2.6f;
            trellis = first.gameObject.AddComponent<Trellised_PAF>();
            trellis.meshRef = Part("claustra", 1f); trellis.mountingRef = Part("mounting", 1f);
            box = first.gameObject.AddComponent<WindowBox_PAF>();
            box.meshRef = new GameObject("windowbox");
            Part("pot", 0.8f).transform.SetParent(box.meshRef.transform);
            Part("flower").transform.SetParent(box.meshRef.transform);
            foreach (var o in new[] { glass.MeshGlass, glass.MeshHandle, glass.MeshTrack3SwingDoorsUp, glass.MeshTrack3SwingDoorsDown, trellis.meshRef, trellis.mountingRef, box.meshRef.transform.Find("pot").gameObject })
                o.SetActive(true);
        });
        // Three frames let the pergola generate its first bay before accessory data is set on it.
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        glass.SetGlassData(bay, FunctionConf_PergolaAutoFeet.NorthSide, new Glass_PAF.PergolaGlassData { Active = true, Opening = 0.5f });
        trellis.SetTrellisedData(bay, FunctionConf_PergolaAutoFeet.SouthSide, new Trellised_PAF.PergolaTrellisedData { Active = true, Width = 1f, Position = 0f });
        box.SetWindowBoxData(bay, "_NE", new WindowBox_PAF.PergolaWindowboxData { Active = true });
        // All three accessories are set before one GenerateCR builds them together.
        first.GenerateCR(true);
        EngineHost.RunFrames(3);
        var glassRoot = first.RootPivot.Find("glass");
        // This is the glass run between the corner feet: 3.55 - 2 * 0.1 = 3.35 m, so the upper
        // track's z scale is 33.5.
        float side = 3.55f - 2 * first.feetSize;
        Assert.Equal(side * 10, glassRoot.Find(bay.Name + "_N_upperTrack").localScale.z, 3);
        for (int i = 1; i <= 3; i++)
        {
            var door = glassRoot.Find(bay.Name + "_N_glass" + i);
            // Three doors share that run, each 3.35 / 3 ≈ 1.117 m wide and as tall as the pergola.
            Assert.Equal(side / 3, door.localScale.x, 3);
            Assert.Equal(first.Height, door.localScale.y, 3);
        }
        var trellisRoot = first.RootPivot.Find("trellised");
        Assert.Equal(side, trellisRoot.Find(bay.Name + "_S").localScale.x, 3);
        // A 1 m trellis on the south side is expected to get three mountings.
        Assert.Equal(3, trellisRoot.Cast<Transform>().Count(t => t.name.StartsWith(bay.Name + "_S_mounting")));
        var windowBox = first.RootPivot.Find("windowbox").Find(bay.Name + "_NE");
        // The north-east box must sit beyond the bay's 3.55 by 3.25 footprint on both x and z.
        Assert.True(windowBox.localPosition.x > 3.55f && windowBox.localPosition.z > 3.25f);
        Assert.False(windowBox.Find("flower").gameObject.activeSelf);

        // 2.8 m exceeds the glass MaxHeight of 2.6, so after rebuilding no door is left, while the
        // trellis stretches to the new height.
        first.Height = 2.8f;
        first.GenerateCR(true);
        EngineHost.RunFrames(3);
        Assert.Equal(0, glassRoot.childCount);
        Assert.Equal(2.8f, trellisRoot.Find(bay.Name + "_S").localScale.y, 3);
    }

    /// <summary>
    /// One side button toggles the trellis. The reflected field names, including selctedMark, are
    /// written as the panel and the button declare them.
    /// </summary>
    [Fact]
    public void Trellis_SideClickedTwiceInItsPanel_IsAddedThenRemovedAndLosesItsSelectedMark()
    {
        var panel = OpenPanel(RentaRa.StaticStrings.PergolaTrellised);
        var north = (PergolaSideButton)typeof(PergolaAccessoryTrellised).GetField("ItemActionButtonSelectN", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        var mark = (GameObject)typeof(PergolaItemButton).GetField("selctedMark", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(north);
        var trellis = first.GetComponent<Trellised_PAF>();

        Press(panel, "ItemActionButtonSelectN");
        // Press already runs two frames, so the trellis data and the mark are checked straight
        // after each click.
        Assert.True(trellis.GetTrellisedData(first.GetBayByIndex(0), "_N").Active);
        Assert.True(mark.activeSelf);

        Press(panel, "ItemActionButtonSelectN");
        Assert.False(trellis.GetTrellisedData(first.GetBayByIndex(0), "_N").Active);
        Assert.False(mark.activeSelf);
    }

    /// <summary>The equipped pergola (its frame parts as the library holds them, if asked) selected, its designer opened and the given panel shown.</summary>
    PergolaUIFunctionsBase OpenPanel(string function, bool libraryParts = false)
    {
        // The game manager is loaded first. Reload then builds the designer scene, equips first
        // and, when asked, gives its frame parts colliders.
        TestScene.Load(() => MontageTests.BuildGameManager());
        TestScene.Reload(() => { BuildDesignerScene(); Equip(first); if (libraryParts) LibraryParts(first); });
        EngineHost.RunFrames(3);
        PC.objObjInteraction.SetSelected(first.gameObject);
        // The designer is opened through the pergola's own function before the named panel is
        // shown on it.
        first.GetComponent<Function_PergolaDesigner>().DoAction((ConfigurationButton)null);
        EngineHost.RunFrames(30);
        designer.OpenFunction(function);
        EngineHost.RunFrames(30);
        return designer.OpenedFunction;
    }

    [Fact]
    public void StripLed_AddedFromItsPanelInTheChosenHueOnAtNightOffByDay()
    {
        var panel = OpenPanel(RentaRa.StaticStrings.PergolaStripLed);
        Assert.IsType<PergolaLightingStripLed>(panel);
        var picker = (ColorPickerSlider)typeof(PergolaLightingStripLed).GetField("colorPickerSlider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        // The picker is given the pergola's hue chart as its colour texture, so slider positions
        // pick colours from that chart.
        TestScene.Set(picker, "colorTexture", first.TexHueChart);

        Press(panel, "addButton");
        EngineHost.RunFrames(3);
        // The test expects a slider value of 0.5 to give cyan: the plane's colour with alpha 0.75
        // and the light's with alpha 1.
        picker.SliderValue = 0.5f;
        EngineHost.RunFrames(2);
        var bay = first.GetBayByIndex(0);
        var led = first.GetComponent<StripLed_PAF>().RootStripLed.Find(bay.Name + "_stripled");
        var plane = led.Find("Plane").GetComponent<MeshRenderer>();
        var light = led.GetComponentInChildren<Light>();
        // The strip spans the bay inside one foot on each axis: (3.55 - 0.1, 1, 3.25 - 0.1) =
        // (3.45, 1, 3.15).
        Assert.Equal(new Vector3(3.55f - first.feetSize, 1, 3.25f - first.feetSize), led.localScale);
        Assert.True(plane.enabled);
        Assert.True(light.enabled);
        Assert.Equal(new Color(0, 1, 1, 0.75f), plane.material.color);
        Assert.Equal(new Color(0, 1, 1, 1), light.color);

        // The day and night buttons switch both the plane's renderer and the light together.
        Press(panel, "dayModeButton");
        Assert.False(plane.enabled);
        Assert.False(light.enabled);
        Press(panel, "nightModeButton");
        Assert.True(plane.enabled);
        Assert.True(light.enabled);
    }

    [Fact]
    public void PeripheralSpots_AddedFromTheirPanelLitAtNightWithThePowerAndOffByDay()
    {
        var panel = OpenPanel(RentaRa.StaticStrings.PergolaPeripheral);
        Assert.IsType<PergolaLightingPeripheral>(panel);
        // The test relies on the montage already being in night mode, so new spots must come on
        // lit.
        Assert.True(PC.objMontage.GetSM().NightMode);

        Press(panel, "addButton");
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        var root = first.GetComponent<Peripheral_PAF>().RootPeripheral;
        // Adding spots to a bay gives eight children, two per side, named with the bay,
        // _peripheral, the side and an underscore.
        Assert.Equal(8, root.childCount);
        foreach (var side in new[] { "_N", "_S", "_E", "_W" })
            Assert.Equal(2, root.Cast<Transform>().Count(t => t.name.StartsWith(bay.Name + "_peripheral" + side + "_")));
        var lights = root.GetComponentsInChildren<Light>();
        Assert.Equal(8, lights.Length);
        Assert.All(lights, l => Assert.True(l.enabled));

        var power = (SliderController)typeof(PergolaLightingPeripheral).GetField("powerSlider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        // A power slider value of 1 is expected to set LightRange to 80, and every light's range
        // follows it.
        power.SliderValue = 1f;
        EngineHost.RunFrames(2);
        Assert.Equal(80f, first.LightRange, 3);
        Assert.All(lights, l => Assert.Equal(80f, l.range, 3));

        // Switching to day mode turns the montage's night mode off and every peripheral light with
        // it.
        Press(panel, "dayModeButton");
        Assert.False(PC.objMontage.GetSM().NightMode);
        Assert.All(lights, l => Assert.False(l.enabled));
    }

    [Fact]
    public void Feet_AHiddenFootClickedInTheFeetPanelIsShownAndChosen()
    {
        var panel = OpenPanel(RentaRa.StaticStrings.PergolaFeet, true);
        Assert.IsType<PergolaStructureFeetUI>(panel);
        // The background image stops catching raycasts, so the click reaches the foot in the 3D
        // scene rather than the UI.
        GameObject.Find("backgroundImage").GetComponent<RawImage>().raycastTarget = false;
        var north = first.GetFeetBySide(first.GetBayByIndex(0), FunctionConf_PergolaAutoFeet.NorthSide);
        Assert.True(north.Hidden);

        // The cursor is aimed at the centre of the foot's collider. The button is held for one
        // frame and released, and three more frames let the click be handled.
        EngineHost.SetMousePosition(Camera.main.WorldToScreenPoint(north.go3D.GetComponent<Collider>().bounds.center));
        EngineHost.SetMouseButton(0, true);
        EngineHost.RunFrames(1);
        EngineHost.SetMouseButton(0, false);
        EngineHost.RunFrames(3);

        Assert.False(north.Hidden);
        // Clicking a hidden middle foot both shows it and makes it the selected foot.
        Assert.Equal(north.Name, first.SelectedFeet);
        Assert.True(north.go3D.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void FrameColour_ChosenFromTheShippedChart_TheFrameTakesItAndStillRebuilds()
    {
        var frame = OpenPanel(RentaRa.StaticStrings.PergolaFrame, true);
        // The matt button shows the chart grid that holds the ID 2 button clicked next.
        Press(frame, "mattColorButton");
        var grid = (Component)typeof(PergolaStructureFrameUI).GetField("pergolaGridColorChart", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(frame);
        var grey = grid.GetComponentsInChildren<PergolaItemButton>().Single(b => b.GetID() == 2);
        TestScene.Click(grey.Button.gameObject);
        EngineHost.RunFrames(3);
        var name = first.GetBayByIndex(0).Name + "_beam_N";
        // The beam must take the colour of chart entry 2, the same colour the colour-chart test
        // reads from the library.
        Assert.Equal(new Color32(56, 62, 66, 255), (Color32)first.RootFrame.Find(name).GetComponent<Renderer>().material.color);

        Press(frame, "doubleBayButton");
        EngineHost.RunFrames(3);
        var beam = first.RootFrame.Find(name);
        Assert.NotNull(beam);
        // After the colour change, switching to double bay must still rebuild the north beam, at
        // the expected scale of 53.
        Assert.Equal((5.5f - 2 * first.beamSizeW) * 10, beam.localScale.x, 1);
    }

    /// <summary>
    /// A 4.2 m side is expected to take four doors with no centre opening, and a shown south foot
    /// removes the south glass.
    /// </summary>
    [Fact]
    public void Glass_TooWideForThreeDoorsTakesFourAndNoneBesideAShownFoot()
    {
        TestScene.Load(() =>
        {
            BuildScene();
            Equip(first);
            var glass = first.GetComponent<Glass_PAF>();
            // Four-door tracks are only added in this test, after Equip has set the three-door
            // ones.
            glass.MeshTrack4SwingDoorsUp = Part("trackUp4", 1f); glass.MeshTrack4SwingDoorsDown = Part("trackDown4", 1f);
            glass.MeshTrack4SwingDoorsUp.SetActive(true); glass.MeshTrack4SwingDoorsDown.SetActive(true);
        });
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        first.ResizeWidthInDepth(bay.PosW, 4.2f);
        var north = new Glass_PAF.PergolaGlassData { Active = true };
        var south = new Glass_PAF.PergolaGlassData { Active = true };
        first.GetComponent<Glass_PAF>().SetGlassData(bay, FunctionConf_PergolaAutoFeet.NorthSide, north);
        first.GetComponent<Glass_PAF>().SetGlassData(bay, FunctionConf_PergolaAutoFeet.SouthSide, south);
        // Showing the south middle foot is what keeps glass off the south side.
        first.GetFeetBySide(bay, FunctionConf_PergolaAutoFeet.SouthSide).Hidden = false;
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        var root = first.RootPivot.Find("glass");
        Assert.Equal(4, north.NbSwingDoors);
        Assert.False(north.CenterOpening);
        // Each of the four doors is (4.2 - 0.2) / 4 = 1.0 m wide.
        Assert.Equal((4.2f - 2 * first.feetSize) / 4, root.Find(bay.Name + "_N_glass4").localScale.x, 3);
        Assert.DoesNotContain(root.Cast<Transform>(), t => t.name.StartsWith(bay.Name + "_S"));
    }

    /// <summary>
    /// On an east bay beside another bay, a fully opened north glass stacks its three doors at one
    /// x position.
    /// </summary>
    [Fact]
    public void Glass_FullyOpenedBesideAWestBayStacksItsDoors()
    {
        TestScene.Load(() =>
        {
            BuildScene();
            Equip(first);
        });
        EngineHost.RunFrames(3);
        // Bays are only created after switching to Expert mode, as in every test here that adds
        // one.
        first.Mode = FunctionConf_PergolaAutoFeet.PergolaMode.Expert;
        var east = first.CreateEastBay(first.GetBayByIndex(0));
        first.GetComponent<Glass_PAF>().SetGlassData(east, FunctionConf_PergolaAutoFeet.NorthSide, new Glass_PAF.PergolaGlassData { Active = true, Opening = 1f });
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        var root = first.RootPivot.Find("glass");
        float x = root.Find(east.Name + "_N_glass1").localPosition.x;
        Assert.Equal(x, root.Find(east.Name + "_N_glass2").localPosition.x, 3);
        Assert.Equal(x, root.Find(east.Name + "_N_glass3").localPosition.x, 3);
    }

    /// <summary>
    /// A pergola with every option set is saved to memory and loaded into the second pergola, which
    /// must come back with the same configuration and generated children.
    /// </summary>
    [Fact]
    public void SaveLoad_PergolaComesBackFromTheProjectFileWithItsAccessoriesAndLights()
    {
        TestScene.Load(() =>
        {
            BuildScene();
            // Both the save/load test and the tube spot test create a Montage object with a
            // MontageController and a SceneControl before their pergolas start.
            new GameObject("Montage", typeof(MontageController), typeof(SceneControl));
            Equip(first);
            // The second pergola is equipped too, so it has every component the loaded data refers
            // to.
            Equip(second);
        });
        EngineHost.RunFrames(3);
        Assert.Single(first.BaysDict);
        var bay = first.GetBayByIndex(0);
        Assert.NotNull(first.RootFrame.Find(bay.Name + "_beam_N"));

        first.Mode = FunctionConf_PergolaAutoFeet.PergolaMode.Expert;
        var east = first.CreateEastBay(bay);
        first.Height = 2.4f;
        first.GetComponent<Blade_PAF>().BladesOpening = 30;
        first.GetComponent<Glass_PAF>().SetGlassData(bay, FunctionConf_PergolaAutoFeet.NorthSide, new Glass_PAF.PergolaGlassData { Active = true, Opening = 0.5f });
        first.GetComponent<Trellised_PAF>().SetTrellisedData(bay, FunctionConf_PergolaAutoFeet.SouthSide, new Trellised_PAF.PergolaTrellisedData { Active = true, Width = 1f });
        first.GetComponent<Blind_PAF>().SetBlindData(east, FunctionConf_PergolaAutoFeet.SouthSide, new Blind_PAF.PergolaBlindData { Active = true, Opening = 0.5f });
        first.GetComponent<Fanlight_PAF>().SetFanlightData(east, FunctionConf_PergolaAutoFeet.NorthSide, new Fanlight_PAF.PergolaFanlightData { Active = true });
        first.GetComponent<WindowBox_PAF>().SetWindowBoxData(bay, "_SW", new WindowBox_PAF.PergolaWindowboxData { Active = true, ShowFlowers = true });
        first.GetComponent<TubeSpot_PAF>().SetTubeSpotData(east, new TubeSpot_PAF.PergolaTubeSpotData { Active = true, TwoRows = true, PosTube1 = 0.3f, PosTube2 = 0.7f });
        first.GetComponent<Peripheral_PAF>().SetPeripheralData(bay, new Peripheral_PAF.PeripheralData { Active = true });
        first.GetComponent<StripLed_PAF>().HasStripLed = true;
        first.GetComponent<StripLed_PAF>().StripLedHueIndex = 0.25f;
        first.LightRange = 60;
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        var stream = new MemoryStream();
        first.Save(new BinaryWriter(stream));
        // The stream is rewound to the start so Load reads from the first byte Save wrote.
        stream.Position = 0;
        second.Load(new BinaryReader(stream));
        EngineHost.RunFrames(3);

        // Configurations are compared deeply, then the feet keys, and then for each generated root
        // its children's names and scales, sorted so their order does not matter.
        AssertSameConfig(first.GetConfig(), second.GetConfig());
        Assert.Equal(first.FeetsDict.Keys, second.FeetsDict.Keys);
        Assert.True(second.GetComponent<StripLed_PAF>().HasStripLed);
        foreach (Transform root in first.RootPivot)
        {
            var other = second.RootPivot.Find(root.name);
            Assert.Equal(root.Cast<Transform>().Select(t => t.name + t.localScale).OrderBy(n => n), other.Cast<Transform>().Select(t => t.name + t.localScale).OrderBy(n => n));
        }
    }

    /// <summary>
    /// Copying the functions configuration to another pergola must carry over the mode, height,
    /// bays and each foot's hidden state and elevation.
    /// </summary>
    [Fact]
    public void CopyConfiguration_OtherPergolaTakesBaysFeetAndHeight()
    {
        TestScene.Load(BuildScene);
        EngineHost.RunFrames(3);
        first.Mode = FunctionConf_PergolaAutoFeet.PergolaMode.Expert;
        first.CreateNorthBay(first.GetBayByIndex(0));
        first.Height = 2.2f;
        first.GenerateCR(true);
        EngineHost.RunFrames(3);
        var foot = first.FeetsDict.Values.First();
        // These foot changes come after GenerateCR, so the test expects the configuration to read
        // them from the foot data itself.
        foot.Hidden = true;
        foot.Elevation = 0.3f;

        var config = first.GetComponent<ObjData>().GetFunctionsConfiguration();
        second.GetComponent<ObjData>().ApplyFunctionsConfiguration(config);
        EngineHost.RunFrames(3);

        Assert.Equal(FunctionConf_PergolaAutoFeet.PergolaMode.Expert, second.Mode);
        Assert.Equal(2.2f, second.Height);
        Assert.Equal(first.BaysDict.Keys.OrderBy(k => k), second.BaysDict.Keys.OrderBy(k => k));
        Assert.True(second.FeetsDict[foot.Name].Hidden);
        Assert.Equal(0.3f, second.FeetsDict[foot.Name].Elevation);
        // The test expects the copy to share first's frame material instance, not keep its own.
        Assert.Same(first.MatFrame, second.MatFrame);
    }

    /// <summary>
    /// Resizing a column to 4.2 m must widen its bay and place the east bay 4.2 m further along x.
    /// </summary>
    [Fact]
    public void Frame_WidthOfAColumnSizesItsBaysAndPlacesTheNextColumn()
    {
        TestScene.Load(BuildScene);
        EngineHost.RunFrames(3);
        first.Mode = FunctionConf_PergolaAutoFeet.PergolaMode.Expert;
        var bay = first.GetBayByIndex(0);
        var east = first.CreateEastBay(bay);
        first.ResizeWidthInDepth(bay.PosW, 4.2f);
        first.ResizeDepthInWidth(bay.PosD, 3.0f);
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        Assert.Equal(4.2f, bay.Width);
        Assert.Equal(3.0f, east.Depth);
        Assert.Equal(4.2f, east.Pos3D.x - bay.Pos3D.x, 3);
        var beam = first.RootFrame.Find(bay.Name + "_beam_N");
        // The beam scale is (4.2 - 0.2) * 10 = 40.
        Assert.Equal((4.2f - 2 * first.beamSizeW) * 10, beam.localScale.x, 1);
        // Two bays side by side are expected to hold thirteen feet entries.
        Assert.Equal(13, first.FeetsDict.Count);
    }

    /// <summary>
    /// A bay added east of the north bay must take the 4.2 m width of the column it joins.
    /// </summary>
    [Fact]
    public void Frame_EastBayAddedBesideAWiderColumnTakesThatColumnsWidth()
    {
        TestScene.Load(BuildScene);
        EngineHost.RunFrames(3);
        first.Mode = FunctionConf_PergolaAutoFeet.PergolaMode.Expert;
        var bay = first.GetBayByIndex(0);
        var north = first.CreateNorthBay(bay);
        first.ResizeWidthInDepth(first.CreateEastBay(bay).PosW, 4.2f);
        var northEast = first.CreateEastBay(north);
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        Assert.Equal(4.2f, northEast.Width);
        Assert.Equal((4.2f - 2 * first.beamSizeW) * 10, first.RootFrame.Find(northEast.Name + "_beam_N").localScale.x, 1);
    }

    /// <summary>
    /// The frame function's colour charts are loaded from Pergola_conf of the os3d_pergola library.
    /// </summary>
    [Fact]
    public void ColorCharts_AreReadFromTheLibraryConfiguration()
    {
        TestScene.Load(() =>
        {
            BuildScene();
            var library = new OSLib(1, "1", "", "pergolas", Path.Combine(TestScene.DataPath, "StreamingAssets", "os3d_pergola"));
            first.GetComponent<ObjData>().ObjectModel = new OSLibObject(7, "pergola", "", "", library, null, null, null, false);
            first.GetComponent<Function_PergolaDesigner>().ConfigurationName = "Pergola_conf";
        });
        var frame = first.GetFuncPD("Frame");
        // Loading is awaited with RunUntil, which is bounded by its second argument, until the
        // chart is set.
        EngineHost.RunUntil(() => frame.ColorChart != null, 20);

        Assert.Equal(3, frame.ColorChartNbColors);
        Assert.Equal(1, frame.ColorChartNbMaterials);
        var frostmatt = frame.GetColorChart("frostmatt");
        // The frostmatt chart holds IDs 1 and 2, and the whole chart is indexed by ID, so entry 10
        // is Corten in the architectural chart.
        Assert.Equal(new[] { 1, 2 }, frostmatt.Select(c => c.ID));
        Assert.Equal("Gris anthracite 7016", frostmatt[1].Title);
        Assert.Equal(new Color32(56, 62, 66, 255), (Color32)frame.ColorChart[2].Color);
        Assert.Equal("Corten", frame.GetColorChart("architectural").Single().Title);
        Assert.Equal("matCorten", frame.ColorChart[10].FileName);
    }

    /// <summary>
    /// A stream whose leading float is 2.0 is refused: Load reads only those four bytes and leaves
    /// the pergola in single-bay mode with one bay.
    /// </summary>
    [Fact]
    public void Load_RefusesANewerSaveVersionAndKeepsThePergola()
    {
        TestScene.Load(BuildScene);
        EngineHost.RunFrames(3);
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        // The version is written as a four-byte float, followed by a mode that Load must never
        // reach.
        writer.Write(2.0f);
        writer.Write((int)FunctionConf_PergolaAutoFeet.PergolaMode.Expert);
        stream.Position = 0;

        first.Load(new BinaryReader(stream));

        Assert.Equal(FunctionConf_PergolaAutoFeet.PergolaMode.SingleBay, first.Mode);
        Assert.Single(first.BaysDict);
        // A position of 4 shows that only the float was consumed.
        Assert.Equal(4, stream.Position);
    }

    /// <summary>
    /// Flipping the blade orientation makes the blades run along the depth, and the opening sets
    /// their angle.
    /// </summary>
    [Fact]
    public void Blades_TurnWithThe90ButtonAndTakeTheOpening()
    {
        Blade_PAF blades = null;
        TestScene.Load(() =>
        {
            BuildScene();
            blades = first.gameObject.AddComponent<Blade_PAF>();
            blades.meshRefS = Part("bladeS");
            blades.meshRefP = Part("bladeP");
            blades.refMat = new Material(Shader.Find("Standard")) { name = "matBlade" };
            blades.bladeS = 4.5f; blades.bladeP = 4.5f; blades.bladeW = 0.2f;
            blades.angleOpenMin = 0; blades.angleOpenMax = 120;
            first.gameObject.AddComponent<Function_PergolaDesigner>().FunctionName = "Blade";
        });
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        var root = first.RootPivot.Find("blade");
        // With blades along the width, the bay holds floor((3.55 - 0.1) / 0.2) = 17 blades.
        Assert.Equal(Mathf.FloorToInt((3.55f - 0.1f) / 0.2f), root.childCount);

        blades.BladesOrientation = !blades.BladesOrientation;
        // The orientation is flipped on the component and the change event is fired with the new
        // value.
        PergolaAutoFeetEvents.FireBladesDirChange(blades.BladesOrientation);
        blades.BladesOpening = 45;
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        // After turning, the count is taken from the depth instead: floor((3.25 - 0.1) / 0.2) =
        // 15.
        Assert.Equal(Mathf.FloorToInt((3.25f - 0.1f) / 0.2f), root.childCount);
        var blade = root.Find(bay.Name + "_blade_00");
        Assert.Equal(45, blade.localEulerAngles.x, 2);
        // The first blade is tilted to 45 degrees, and its x scale is the width less one foot:
        // 3.55 - 0.1 = 3.45.
        Assert.Equal(3.45f, blade.localScale.x, 3);
    }

    /// <summary>
    /// Blade_PAF2 builds under a "blade2" root and must space its seventeen blades exactly 0.2
    /// apart.
    /// </summary>
    [Fact]
    public void Blades2_NotRetractedStayEvenlySpaced()
    {
        TestScene.Load(() =>
        {
            BuildScene();
            var blades = first.gameObject.AddComponent<Blade_PAF2>();
            blades.meshRefS = Part("bladeS");
            blades.meshRefP = Part("bladeP");
            blades.refMat = new Material(Shader.Find("Standard")) { name = "matBlade" };
            blades.bladeS = 4.5f; blades.bladeP = 4.5f; blades.bladeW = 0.2f;
            first.gameObject.AddComponent<Function_PergolaDesigner>().FunctionName = "Blade";
        });
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        var root = first.RootPivot.Find("blade2");
        int count = Mathf.FloorToInt((3.55f - 0.1f) / 0.2f);
        Assert.Equal(count, root.childCount);

        float x0 = root.Find(bay.Name + "_blade_00").localPosition.x;
        // The last blade is named with a two-digit index, 16, and must sit at x0 + 16 * 0.2 = x0 +
        // 3.2.
        Assert.Equal(x0 + (count - 1) * 0.2f, root.Find(bay.Name + "_blade_" + (count - 1).ToString("00")).localPosition.x, 3);
    }

    /// <summary>
    /// A hidden middle foot on the north side is shown, raised and moved along its side, then its
    /// renderer, height and position are checked.
    /// </summary>
    [Fact]
    public void Feet_MiddleFootShownRaisedAndMovedAlongItsSide()
    {
        TestScene.Load(BuildScene);
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        var north = first.GetFeetBySide(bay, FunctionConf_PergolaAutoFeet.NorthSide);
        var nw = first.GetFeetBySide(bay, FunctionConf_PergolaAutoFeet.NorthWestSide);
        var ne = first.GetFeetBySide(bay, FunctionConf_PergolaAutoFeet.NorthEastSide);
        Assert.True(north.Hidden);
        Assert.False(north.go3D.GetComponent<Renderer>().enabled);

        north.Hidden = false;
        north.Elevation = 0.5f;
        north.DeltaPosition = 0.25f;
        // These rebuilds pass false to GenerateCR, unlike the accessory tests, which pass true.
        first.GenerateCR(false);
        EngineHost.RunFrames(3);
        float x25 = north.go3D.transform.localPosition.x;
        north.DeltaPosition = 0.75f;
        first.GenerateCR(false);
        EngineHost.RunFrames(3);

        Assert.True(north.go3D.GetComponent<Renderer>().enabled);
        // A 0.5 m elevation shortens the foot, so its y scale is (Height - 0.5) * 10.
        Assert.Equal((first.Height - 0.5f) * 10, north.go3D.transform.localScale.y, 3);
        float span = ne.go3D.transform.localPosition.x - nw.go3D.transform.localPosition.x - 2 * first.feetSize;
        // Moving DeltaPosition from 0.25 to 0.75 shifts the foot by half the free span between the
        // corner feet, which is measured between their centres less two foot widths.
        Assert.Equal(span * 0.5f, north.go3D.transform.localPosition.x - x25, 3);
    }

    /// <summary>
    /// A fanlight on a free 3.55 m side is built as four segments, and it is removed and
    /// deactivated once the side grows to 7 m.
    /// </summary>
    [Fact]
    public void Fanlight_BuiltInSegmentsOnAFreeSideAndDroppedWhenTheSideIsTooLong()
    {
        Fanlight_PAF fanlight = null;
        TestScene.Load(() =>
        {
            BuildScene();
            fanlight = first.gameObject.AddComponent<Fanlight_PAF>();
            fanlight.meshRef = Part("fanlight", 1f);
            fanlight.meshRef.SetActive(true);
        });
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        Assert.True(fanlight.TestFanlightSide(bay, FunctionConf_PergolaAutoFeet.NorthSide));

        fanlight.SetFanlightData(bay, FunctionConf_PergolaAutoFeet.NorthSide, new Fanlight_PAF.PergolaFanlightData { Active = true });
        first.GenerateCR(true);
        EngineHost.RunFrames(3);
        var root = first.RootPivot.Find("fanlight");
        Assert.Equal(4, root.childCount);
        // Each segment is (3.55 - 0.2) / 4 = 0.8375 m wide.
        Assert.Equal((3.55f - 2 * first.feetSize) / 4, root.Find(bay.Name + "_N0").localScale.x, 3);

        first.ResizeWidthInDepth(bay.PosW, 7f);
        first.GenerateCR(true);
        EngineHost.RunFrames(3);
        Assert.Equal(0, root.childCount);
        // The rebuild also switches the side's fanlight data off, not just the segments in the
        // scene.
        Assert.False(fanlight.GetFanlightData(bay, FunctionConf_PergolaAutoFeet.NorthSide).Active);
    }

    /// <summary>
    /// A half-opened south blind is built, then saved and loaded into the second pergola.
    /// </summary>
    [Fact]
    public void Blind_OnOneSideBuiltAndSavedWithThePergola()
    {
        Blind_PAF blind = null;
        TestScene.Load(() =>
        {
            BuildScene();
            // Both pergolas get an identical blind so the loaded one can rebuild it.
            foreach (var p in new[] { first, second })
            {
                var b = p.gameObject.AddComponent<Blind_PAF>();
                b.meshRef = Part("blind", 1f); b.extensionRef = Part("box"); b.ballastRef = Part("ballast");
                b.trackIntRef = Part("trackInt"); b.trackExtRef = Part("trackExt");
                b.meshRef.SetActive(true);
                b.MatBlind = new Material(Shader.Find("Standard")) { name = "matBlind" };
                b.unwinderH = 0.2f; b.widthMax = 6; b.widthMinT = 0.5f; b.widthMinC = 0.5f; b.heightMax = 3;
                p.gameObject.AddComponent<Function_PergolaDesigner>().FunctionName = "Blind";
                if (p == first) blind = b;
            }
        });
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        blind.SetBlindData(bay, FunctionConf_PergolaAutoFeet.SouthSide, new Blind_PAF.PergolaBlindData { Active = true, Opening = 0.5f });
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        var panel = first.RootPivot.Find("blind").Find(bay.Name + "_S");
        Assert.NotNull(panel);
        // The cloth height is (Height - unwinderH) * Opening, here (Height - 0.2) * 0.5.
        Assert.Equal((first.Height - 0.2f) * 0.5f, panel.localScale.y, 3);

        var stream = new MemoryStream();
        first.Save(new BinaryWriter(stream));
        stream.Position = 0;
        second.Load(new BinaryReader(stream));
        EngineHost.RunFrames(3);
        var bay2 = second.GetBayByIndex(0);
        Assert.True(second.GetComponent<Blind_PAF>().GetBlindData(bay2, FunctionConf_PergolaAutoFeet.SouthSide).Active);
        Assert.NotNull(second.RootPivot.Find("blind").Find(bay2.Name + "_S"));
    }

    /// <summary>
    /// Tube spots stay off after they are built and come on when night mode is fired.
    /// </summary>
    [Fact]
    public void TubeSpots_SwitchedOnWithTheNightMode()
    {
        TubeSpot_PAF spots = null;
        TestScene.Load(() =>
        {
            BuildScene();
            new GameObject("Montage", typeof(MontageController), typeof(SceneControl));
            var blades = first.gameObject.AddComponent<Blade_PAF>();
            blades.meshRefS = Part("bladeS");
            blades.meshRefP = Part("bladeP");
            blades.bladeS = 4.5f; blades.bladeP = 4.5f; blades.bladeW = 0.2f;
            blades.refMat = new Material(Shader.Find("Standard")) { name = "matBlade" };
            first.gameObject.AddComponent<Function_PergolaDesigner>().FunctionName = "Blade";
            spots = first.gameObject.AddComponent<TubeSpot_PAF>();
            spots.MeshBeam = Part("tube");
            // Here the spot is a bare part with a Light child rather than a Lamp.
            spots.MeshSpot = Part("spot");
            spots.MeshSpot.SetActive(true);
            new GameObject("light", typeof(Light)).transform.parent = spots.MeshSpot.transform;
        });
        EngineHost.RunFrames(3);
        var bay = first.GetBayByIndex(0);
        spots.SetTubeSpotData(bay, new TubeSpot_PAF.PergolaTubeSpotData { Active = true });
        first.GenerateCR(true);
        EngineHost.RunFrames(3);

        var lights = spots.RootTubeSpot.GetComponentsInChildren<Light>(true);
        // The inactive lights are included in the search, and a bay with tube spots is expected to
        // hold three.
        Assert.Equal(3, lights.Length);
        Assert.All(lights, l => Assert.False(l.enabled));

        // Firing night mode is expected to switch the lights on at once, without running any
        // frame.
        UsefullEvents.FireNightMode(true);
        Assert.All(lights, l => Assert.True(l.enabled));
    }
}
