/*
 * Builds the 2D mode's DP plan pages in code (the DP1 situation plan, DP2 mass plan and DP3
 * section plan tabs with their palettes, shape prefabs and side panels) and drives them with
 * mouse, wheel and key input to check what the user sees. Each Build method wires components'
 * fields by name while their root is inactive and activates it last, so components wake with their
 * references set. Tests build inside TestScene.Load, run a few frames, then act through ClickAt,
 * DragThrough and AddOnPlan, which turn plan-local points into screen points through the
 * orthographic camera. Most asserts are numbers derived from the map scale, traced in the
 * comments.
 */
using System.Collections.Generic;
using RentaRa.Managers;
using RentaRa.Mode2d;
using RentaRa.Mode2d.GeoLocation;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Scene builders come first, then the input helpers, then the tests grouped by plan; the tests
/// move time on themselves with EngineHost.RunFrames after each action.
/// </summary>
public class DpPlanTests
{
    // ---------------------------------------------------------------- scene parts (as the 2D mode's scene holds them)

    /// <summary>The 2D mode's canvas, drawn by its orthographic camera (1 unit = 1 pixel, screen centre at world 0).</summary>
    static Transform Mode2DCanvas(out Camera camera)
    {
        // The camera sits at z -100, so the canvas at z 0 lies in front of it, and a plan-local
        // point maps to the same offset from the screen centre.
        camera = new GameObject("Mode2DCamera", typeof(Camera)).GetComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = Screen.height / 2f;
        camera.transform.position = new Vector3(0, 0, -100);
        var canvas = TestScene.Canvas();
        var c = canvas.GetComponent<Canvas>();
        // ScreenSpaceCamera renders the canvas through this camera, which is why ScreenPoint and
        // Click pass it to RectTransformUtility.
        c.renderMode = RenderMode.ScreenSpaceCamera;
        c.worldCamera = camera;
        return canvas;
    }

    /// <summary>
    /// Creates a UI object holding the listed component types and returns its T; T must be one of
    /// them or a base of one, as TMP_Text is of TextMeshProUGUI, or GetComponent finds nothing.
    /// </summary>
    static T Add<T>(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 40, params System.Type[] types) where T : Component
        => TestScene.UI(name, parent, x, y, w, h, types).GetComponent<T>();

    /// <summary>
    /// Anchors the object to its parent's corners with zero size delta and offset, so it covers the
    /// parent whatever size the parent is given.
    /// </summary>
    static void Stretch(GameObject go)
    {
        var rt = (RectTransform)go.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
    }

    static Button NewButton(string name, Transform parent, float x, float y)
        => Add<Button>(name, parent, x, y, 60, 30, typeof(Image), typeof(Button));

    /// <summary>
    /// The text component is a child of the same 80 x 30 size; tests fill the field with TypeText
    /// or by setting its text directly.
    /// </summary>
    static TMP_InputField InputField(string name, Transform parent, float x, float y)
    {
        var field = Add<TMP_InputField>(name, parent, x, y, 80, 30, typeof(Image), typeof(TMP_InputField));
        field.textComponent = Add<TMP_Text>("Text", field.transform, 0, 0, 80, 30, typeof(TextMeshProUGUI));
        return field;
    }

    /// <summary>
    /// The tests click these toggles, so a toggle built on turns off on its first click.
    /// </summary>
    static Toggle NewToggle(string name, Transform parent, float x, float y, bool on)
    {
        var toggle = Add<Toggle>(name, parent, x, y, 30, 30, typeof(Image), typeof(Toggle));
        toggle.isOn = on;
        return toggle;
    }

    /// <summary>The geolocation panel (DP0): the DP1/DP2 scales the plans are drawn at (1/10000 and 1/300 at start).</summary>
    static GeoLocationView GeoPanel(Transform canvas)
    {
        new GameObject("AppSettings", typeof(AppSettingsLoader));
        var panel = TestScene.UI("GeoLocation", canvas, -760, 380, 200, 150, typeof(GeoLocationView));
        var view = panel.GetComponent<GeoLocationView>();
        // Local helper: creates a child named after the field and sets the view's field of that
        // name to it, so the child's name is also the path a test finds it by, as with
        // Find("dp2ScaleDropdown").
        T Field<T>(string field, params System.Type[] types) where T : Component
        {
            var c = Add<T>(field, panel.transform, 0, 0, 40, 20, types);
            TestScene.Set(view, field, c);
            return c;
        }
        Field<TMP_Text>("headerText", typeof(TextMeshProUGUI));
        Field<RectTransform>("mapRect");
        Field<Button>("searchButton", typeof(Button));
        Field<TMP_InputField>("postalCodeInput", typeof(TMP_InputField));
        Field<TMP_Dropdown>("townDropDown", typeof(TMP_Dropdown));
        Field<TMP_InputField>("parcelSectionInput", typeof(TMP_InputField));
        Field<TMP_InputField>("parcelNumberInput", typeof(TMP_InputField));
        // The two main-menu maps and the two per-plan map controllers are each a 60 x 60 GeoMap of
        // their own.
        foreach (var field in new[] { "mainMenuGeoControllerDp1", "mainMenuGeoControllerDp2", "dp1GeoMapUiController", "dp2GeoMapUiController" })
            TestScene.Set(view, field, GeoMap(panel.transform, field, 60, 60));
        TestScene.Set(view, "loadingIndicator", TestScene.UI("Loading", panel.transform));
        Field<Slider>("loadingSlider", typeof(Slider));
        Field<TMP_Text>("loadingText", typeof(TextMeshProUGUI));
        Field<TMP_Dropdown>("dp1ScaleDropdown", typeof(TMP_Dropdown));
        Field<TMP_Dropdown>("dp1ViewDropdown", typeof(TMP_Dropdown));
        Field<Button>("seeDp1Button", typeof(Button));
        TestScene.Set(view, "selectedDp1Indicator", TestScene.UI("Dp1Selected", panel.transform));
        // No options are added here; the DP2 scale test sets index 10 on this dropdown and reads
        // 600 back through GetDp2DropDownValue.
        Field<TMP_Dropdown>("dp2ScaleDropdown", typeof(TMP_Dropdown));
        Field<TMP_Dropdown>("dp2ViewDropdown", typeof(TMP_Dropdown));
        Field<Button>("seeDp2Button", typeof(Button));
        TestScene.Set(view, "selectedDp2Indicator", TestScene.UI("Dp2Selected", panel.transform));
        return view;
    }

    static GeoMapUiController GeoMap(Transform parent, string name, float w, float h)
    {
        // mapContainer is the outer rect holding the controller and mapRect the child picture,
        // both w x h at start.
        var container = TestScene.UI(name, parent, 0, 0, w, h, typeof(GeoMapUiController));
        var image = TestScene.UI("Map", container.transform, 0, 0, w, h, typeof(RawImage));
        var map = container.GetComponent<GeoMapUiController>();
        TestScene.Set(map, "mapContainer", (RectTransform)container.transform);
        TestScene.Set(map, "mapRect", (RectTransform)image.transform);
        TestScene.Set(map, "rawImage", image.GetComponent<RawImage>());
        return map;
    }

    /// <summary>A rectangle or circle shape prefab: its picture, the four corner handles and the two size labels.</summary>
    static StandardShape StandardShapePrefab(Transform prefabs, string name, ShapeType type)
    {
        // The 100 x 100 root is what the plan resizes; the picture and handle layers are stretched
        // so they follow it.
        var go = TestScene.UI(name, prefabs, 0, 0, 100, 100);
        var shape = go.AddComponent<StandardShape>();
        shape.shapeType = type;
        TestScene.Set(shape, "rectTransform", (RectTransform)go.transform);
        var image = TestScene.UI("Image", go.transform, components: typeof(Image));
        Stretch(image);
        TestScene.Set(shape, "shapeImage", image.GetComponent<Image>());
        TestScene.Set(shape, "outlineImage", TestScene.UI("Outline", go.transform));
        var handles = TestScene.UI("Handles", go.transform);
        Stretch(handles);
        TestScene.Set(shape, "handlesHolders", handles);
        // The handles are all made at the shape's centre; the rectangle tests grab the
        // bottom-right one at the rectangle's corner, (-60, -40) + (40, -25) = (-20, -65) for an
        // 80 x 50 rectangle, so their placement is the shape's.
        foreach (var corner in new[] { "topLeft", "topRight", "bottomLeft", "bottomRight" })
            TestScene.Set(shape, corner, Add<EventTrigger>(corner, handles.transform, 0, 0, 12, 12, typeof(Image), typeof(EventTrigger)));
        // Creates lengthTextHolder/lengthText and widthTextHolder/widthText; the tests read the
        // width label by that path and expect text such as "8.0 m".
        foreach (var side in new[] { "length", "width" })
        {
            var holder = TestScene.UI(side + "TextHolder", go.transform, 0, 0, 40, 16);
            TestScene.Set(shape, side + "TextHolder", holder.transform);
            TestScene.Set(shape, side + "Text", Add<TMP_Text>(side + "Text", holder.transform, 0, 0, 40, 16, typeof(TextMeshProUGUI)));
        }
        TestScene.Set(shape, "deleteButton", NewButton("Delete", go.transform, 0, 60));
        return shape;
    }

    /// <summary>A measuring arrow prefab: the two arrow heads (draggable) 100 units apart, the body between them and its label.</summary>
    static MeasureArrowShape MeasureArrowPrefab(Transform prefabs)
    {
        // The root is only 10 x 10, and the heads, body and label are laid out by hand from its
        // centre.
        var go = TestScene.UI("MeasureArrow", prefabs, 0, 0, 10, 10);
        var arrow = go.AddComponent<MeasureArrowShape>();
        arrow.shapeType = ShapeType.MeasureArrow;
        TestScene.Set(arrow, "rectTransform", (RectTransform)go.transform);
        TestScene.Set(arrow, "arrowBody", (RectTransform)TestScene.UI("Body", go.transform, 0, 0, 100, 6, typeof(Image)).transform);
        // Heads at x -50 and 50, so the 100-unit body spans them; the arrow test leaves the left
        // head at -50 and reads the right one at 49 after the mouse moved it.
        foreach (var (side, x) in new[] { ("left", -50), ("right", 50) })
        {
            var head = TestScene.UI(side + "Arrow", go.transform, x, 0, 12, 12, typeof(Image), typeof(EventTrigger));
            TestScene.Set(arrow, side + "Arrow", (RectTransform)head.transform);
            TestScene.Set(arrow, side + "ArrowImage", head.GetComponent<Image>());
            TestScene.Set(arrow, side + "ArrowEventTrigger", head.GetComponent<EventTrigger>());
        }
        TestScene.Set(arrow, "measureText", Add<TMP_Text>("Label", go.transform, 0, 15, 60, 16, typeof(TextMeshProUGUI)));
        TestScene.Set(arrow, "deleteButton", NewButton("Delete", go.transform, 0, 48));
        TestScene.Set(arrow, "selectedColor", Color.white);
        TestScene.Set(arrow, "normalColor", Color.black);
        return arrow;
    }

    /// <summary>A free-form shape prefab: its outline (line renderer clipped to the map), its vertices' holder and the
    /// picture its filled polygon is drawn into.</summary>
    static FreeFormShape FreeFormPrefab(Transform prefabs)
    {
        // Vertex template, kept beside the shape under the Prefabs holder and handed over as
        // pointPrefab, with its Image ignoring raycasts.
        var point = TestScene.UI("FreeFormPoint", prefabs, 0, 0, 8, 8, typeof(Image));
        point.GetComponent<Image>().raycastTarget = false;
        TestScene.Set(point.AddComponent<FreeFormShapePoint>(), "rectTransform", (RectTransform)point.transform);
        // Stretched, so once spawned in a 500 x 600 layer centred on the plan it covers the plan
        // and shares its origin, and its points are plan-local points.
        var go = TestScene.UI("FreeForm", prefabs, 0, 0, 500, 600);
        Stretch(go);
        var shape = go.AddComponent<FreeFormShape>();
        shape.shapeType = ShapeType.FreeForm;
        TestScene.Set(shape, "rectTransform", (RectTransform)go.transform);
        TestScene.Set(shape, "pointPrefab", point.GetComponent<FreeFormShapePoint>());
        // The outline lives on a child named Line with local-space points; the free-form test
        // finds it by that name and expects loop on once the shape is closed.
        var line = new GameObject("Line", typeof(LineRenderer), typeof(LineRendererUIMaskClipper));
        line.transform.SetParent(go.transform, false);
        line.GetComponent<LineRenderer>().useWorldSpace = false;
        TestScene.Set(shape, "lineRenderer", line.GetComponent<LineRenderer>());
        shape.lineRendererUIMaskClipper = line.GetComponent<LineRendererUIMaskClipper>();
        // The fill picture starts hidden at 10 x 10; after closing, the free-form test expects a
        // 101 x 61 texture centred on the polygon, so the shape sizes and shows it itself.
        var image = Add<RawImage>("ShapeImage", go.transform, 0, 0, 10, 10, typeof(RawImage));
        image.gameObject.SetActive(false);
        TestScene.Set(shape, "shapeImage", image);
        TestScene.Set(shape, "pointsHolder", TestScene.UI("Points", go.transform, 0, 0, 500, 600).transform);
        TestScene.Set(shape, "deleteButton", NewButton("Delete", go.transform, 0, 0));
        return shape;
    }

    /// <summary>A line shape prefab: the line renderer, its hit band (PolygonCollider2D) and its vertices' holder.</summary>
    static LineShape LinePrefab(Transform prefabs)
    {
        var point = TestScene.UI("LinePoint", prefabs, 0, 0, 8, 8, typeof(Image));
        point.GetComponent<Image>().raycastTarget = false; // the vertices are grabbed by their rectangle, not by raycasts
        TestScene.Set(point.AddComponent<FreeFormShapePoint>(), "rectTransform", (RectTransform)point.transform);
        var go = TestScene.UI("Line", prefabs, 0, 0, 500, 600);
        Stretch(go);
        // Unlike the free form, the line renderer is on the shape object itself, which is why the
        // line test reads it with GetComponent.
        var renderer = go.AddComponent<LineRenderer>();
        renderer.useWorldSpace = false;
        var clipper = go.AddComponent<LineRendererUIMaskClipper>();
        var line = go.AddComponent<LineShape>();
        line.shapeType = ShapeType.Line;
        TestScene.Set(line, "rectTransform", (RectTransform)go.transform);
        TestScene.Set(line, "lineRenderer", renderer);
        line.lineRendererUIMaskClipper = clipper;
        // The PolygonCollider2D is the band clicks hit; the line test reselects the line with a
        // click 3 units off its first segment.
        TestScene.Set(line, "polygonCollider", go.AddComponent<PolygonCollider2D>());
        TestScene.Set(line, "pointPrefab", point.GetComponent<FreeFormShapePoint>());
        TestScene.Set(line, "pointsHolder", TestScene.UI("Points", go.transform, 0, 0, 500, 600).transform);
        TestScene.Set(line, "deleteButton", NewButton("Delete", go.transform, 0, 0));
        return line;
    }

    /// <summary>The point-of-view palette: add and delete buttons, label text, rotation slider and colour, for a tab.</summary>
    static PointOfViewSelectUI PovPalette(Transform side, PdfInnerRect inner, DpShapeSpawner spawner, out TMP_InputField text, out Slider rotation, float y = -200)
    {
        // Built inactive and activated at the end so PointOfViewSelectUI wakes with all its fields
        // set.
        var povGo = TestScene.UI("PointOfViewPalette", side, 0, y, 380, 120);
        povGo.SetActive(false);
        var ui = povGo.AddComponent<PointOfViewSelectUI>();
        ui.ShapeType = ShapeType.PointOfView;
        TestScene.Set(ui, "pdfInnerRect", inner);
        TestScene.Set(ui, "addButtonFlash", TestScene.UI("Flash", povGo.transform, -150, 40, 20, 20));
        TestScene.Set(ui, "addButton", NewButton("Add", povGo.transform, -150, 40));
        TestScene.Set(ui, "deleteButton", NewButton("Delete", povGo.transform, 150, 40));
        TestScene.Set(ui, "texIF", text = InputField("Text", povGo.transform, 0, 0));
        TestScene.Set(ui, "rotationSlider", rotation = Add<Slider>("Rotation", povGo.transform, 0, -20, 200, 20, typeof(Slider)));
        // From this 0.5 start the DP1 rotation test moves the slider to 0.75 and reads a 90-degree
        // turn.
        rotation.value = 0.5f;
        TestScene.Set(ui, "selectIndicator", TestScene.UI("Selected", povGo.transform, -180, 0, 10, 10));
        var colors = TestScene.UI("Colors", povGo.transform, 0, -50, 300, 30, typeof(ShapesColorInputs)).GetComponent<ShapesColorInputs>();
        var black = NewButton("Black", colors.transform, -100, 0);
        // A single black colour button, so a new point of view is black, as the DP1 tests assert.
        TestScene.Set(colors, "colorButtons", new List<ShapesColorInputs.ColorButton> { new ShapesColorInputs.ColorButton { button = black, color = Color.black, selectedIndicator = TestScene.UI("On", black.transform, 0, 0, 5, 5) } });
        TestScene.Set(ui, "colorInput", colors);
        // The spawner is the tab that owns the palette: Tab_DP1 for the DP1 palette, Tab_DP2 for
        // the one on the DP2 side panel.
        TestScene.Set(ui, "dpShapeSpawner", spawner);
        povGo.SetActive(true);
        return ui;
    }

    /// <summary>The shapes palette of one shape type: add and delete buttons, flash, selection mark and colour buttons.</summary>
    static T Palette<T>(Transform parent, string name, ShapeType type, float y, PdfInnerRect inner) where T : ShapeSelectUi
    {
        // Returned still inactive: callers wire their extra fields first and activate it
        // themselves, as BuildDp2 does for each palette.
        var go = TestScene.UI(name, parent, 0, y, 380, 120);
        go.SetActive(false);
        var ui = go.AddComponent<T>();
        ui.ShapeType = type;
        TestScene.Set(ui, "pdfInnerRect", inner);
        TestScene.Set(ui, "addButtonFlash", TestScene.UI("Flash", go.transform, -150, 40, 20, 20));
        TestScene.Set(ui, "addButton", NewButton("Add", go.transform, -150, 40));
        TestScene.Set(ui, "deleteButton", NewButton("Delete", go.transform, 150, 40));
        TestScene.Set(ui, "selectIndicator", TestScene.UI("Selected", go.transform, -180, 0, 10, 10));
        var colors = TestScene.UI("Colors", go.transform, 0, -40, 300, 30, typeof(ShapesColorInputs)).GetComponent<ShapesColorInputs>();
        var list = new List<ShapesColorInputs.ColorButton>();
        // Orange, red, white in that order; with the default index a new rectangle is orange at
        // alpha 0.7, and index 1 gives red, as the colour tests check.
        Color[] palette = { new Color(1f, 0.5f, 0f), new Color(1f, 0f, 0f), Color.white };
        for (int i = 0; i < palette.Length; i++)
        {
            // Buttons 70 units apart from x -100: at -100, -30 and 40.
            var button = NewButton("Color" + i, colors.transform, -100 + 70 * i, 0);
            list.Add(new ShapesColorInputs.ColorButton { button = button, color = palette[i], selectedIndicator = TestScene.UI("On", button.transform, 0, 0, 5, 5) });
        }
        TestScene.Set(colors, "colorButtons", list);
        TestScene.Set(ui, "colorInput", colors);
        return ui;
    }

    /// <summary>
    /// Handles a DP2 test needs once BuildDp2 returns: the tab, the plan's inner rect, each
    /// palette, the fields the tests type into, the pool, the compass parts and the camera that
    /// turns plan points into screen points.
    /// </summary>
    internal class Dp2Scene
    {
        public Tab_DP2 tab;
        public GeoLocationView geo;
        public PdfInnerRect inner;
        public RectangleShapeSelectUi rectangleUi;
        public MeasureArrowSelectUi arrowUi;
        public ShapeSelectUi freeFormUi;
        public LineShapeSelectUi lineUi;
        public TMP_InputField lineThickness;
        public TMP_InputField arrowSize;
        public TMP_InputField rectangleWidth, rectangleLength;
        public PoolRenderedShape pool;
        public Toggle compassToggle;
        public Slider compassSlider;
        public RectTransform compass;
        public Camera camera;
    }

    /// <summary>The DP2 mass-plan tab: the plan's inner rectangle (map, shapes), the pool footprint, the palettes and the
    /// geolocation panel that gives the scale.</summary>
    internal static Dp2Scene BuildDp2()
    {
        // Geolocation panel first: its 1/300 DP2 scale is the one the rectangle sizes in the tests
        // are derived from.
        var s = new Dp2Scene();
        var canvas = Mode2DCanvas(out s.camera);
        s.geo = GeoPanel(canvas);

        // Holder of the prefab templates, deactivated before anything is put under it so the
        // templates' scripts never start; it stays under the canvas, where BuildDp1 finds it by
        // name.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        prefabs.transform.SetParent(canvas, false);

        // The tab root stays inactive until the end of the method, so Tab_DP2 and the components
        // under it wake only after every field is wired.
        var root = TestScene.UI("TabDP2", canvas, 0, 0, 1920, 1080);
        root.SetActive(false);
        s.tab = root.AddComponent<Tab_DP2>();

        // the page and its inner rectangle: the map (pan/zoom), then the shape layers
        var pdf = TestScene.UI("PdfDP2", root.transform, -300, 0, 600, 800, typeof(RawImage));
        TestScene.Set(s.tab, "pdfImg", pdf.GetComponent<RawImage>());
        // The inner rect is 500 x 600 centred on the page, so plan-local x runs from -250 to 250
        // and y from -300 to 300.
        var innerGo = TestScene.UI("PdfInnerRect", pdf.transform, 0, 0, 500, 600);
        s.inner = innerGo.AddComponent<PdfInnerRect>();
        s.inner.rectTransform = (RectTransform)innerGo.transform;
        var mapHolder = TestScene.UI("MapHolder", innerGo.transform, 0, 0, 500, 600);
        TestScene.Set(s.inner, "mapHolder", (RectTransform)mapHolder.transform);
        var map = TestScene.UI("Map", mapHolder.transform, 0, 0, 552.7f, 596.5f, typeof(RawImage));
        TestScene.Set(s.tab, "mapRawImage", map.GetComponent<RawImage>());
        // The map controller sits on the holder and is given the tab, while the tab is given the
        // controller below, so each references the other.
        var mapController = mapHolder.AddComponent<DP2_MapController>();
        TestScene.Set(mapController, "tab_DP2", s.tab);
        TestScene.Set(mapController, "mapContainer", (RectTransform)mapHolder.transform);
        TestScene.Set(mapController, "mapRect", (RectTransform)map.transform);
        TestScene.Set(mapController, "rawImage", map.GetComponent<RawImage>());
        TestScene.Set(s.tab, "mapController", mapController);
        var custom = TestScene.UI("CustomImage", innerGo.transform, 0, 0, 500, 600, typeof(RawImage));
        custom.SetActive(false);
        TestScene.Set(s.tab, "customRawImage", custom.GetComponent<RawImage>());
        // The custom picture's rect and the clamp target are both the inner rect itself.
        TestScene.Set(s.tab, "customRawImageRect", (RectTransform)innerGo.transform);
        TestScene.Set(s.tab, "clampImage", innerGo);
        // The four spawn layers are public fields of PdfInnerRect, set through Type.GetField,
        // which finds public instance fields only; each layer covers the inner rect.
        foreach (var layer in new[] { "shapesSpawnParent", "arrowsSpawnParent", "pointOfViewSpawnParent", "textSpawnParent" })
        {
            var go = TestScene.UI(layer, innerGo.transform, 0, 0, 500, 600);
            typeof(PdfInnerRect).GetField(layer).SetValue(s.inner, go.transform);
        }
        TestScene.Set(s.tab, "pdfInnerRect", s.inner);
        // The canvas's own GraphicRaycaster is handed to the tab for hits on the page.
        TestScene.Set(s.tab, "pdfGraphicRayCaster", canvas.GetComponent<GraphicRaycaster>());

        // the pool footprint
        var poolGo = TestScene.UI("Pool", innerGo.transform, 0, 0, 100, 100);
        // Pool footprint, 100 x 100 at the plan centre; ClearDp2 leaves it selected, as the
        // compass test asserts.
        s.pool = poolGo.AddComponent<PoolRenderedShape>();
        s.pool.shapeType = ShapeType.Pool;
        TestScene.Set(s.pool, "rectTransform", (RectTransform)poolGo.transform);
        TestScene.Set(s.pool, "poolImage", Add<Image>("PoolImage", poolGo.transform, 0, 0, 100, 100, typeof(Image)));
        TestScene.Set(s.tab, "poolRenderedShape", s.pool);

        // the prefabs the plan spawns
        TestScene.Set(s.inner, "rectangleShape", StandardShapePrefab(prefabs.transform, "RectangleShape", ShapeType.Rectangle));
        // Each template is built under Prefabs and handed to the inner rect; the rectangle and
        // circle share the StandardShape builder and differ only in shapeType.
        TestScene.Set(s.inner, "circleShape", StandardShapePrefab(prefabs.transform, "CircleShape", ShapeType.Circle));
        TestScene.Set(s.inner, "measureArrowShapePrefab", MeasureArrowPrefab(prefabs.transform));
        TestScene.Set(s.inner, "freeFormShapePrefab", FreeFormPrefab(prefabs.transform));
        TestScene.Set(s.inner, "lineShape", LinePrefab(prefabs.transform));

        // the side panel: palettes, compass, texts
        var side = TestScene.UI("SidePanel", root.transform, 600, 0, 400, 1000);
        // Palettes stack down the side panel at y 400 (rectangle), 200 (arrow), 0 (free form),
        // -200 (line), -400 (text) and -520 (point of view).
        s.rectangleUi = Palette<RectangleShapeSelectUi>(side.transform, "RectanglePalette", ShapeType.Rectangle, 400, s.inner);
        // Width and length fields the rectangle is made from and written back to when a corner is
        // dragged: "10" and "6" after the drag test.
        TestScene.Set(s.rectangleUi, "widthIF", s.rectangleWidth = InputField("Width", s.rectangleUi.transform, 0, 0));
        TestScene.Set(s.rectangleUi, "lengthIF", s.rectangleLength = InputField("Length", s.rectangleUi.transform, 90, 0));
        TestScene.Set(s.rectangleUi, "sizeToggle", NewToggle("SizeText", s.rectangleUi.transform, 160, 0, true));
        // The arrow palette has a size field and no colour buttons, so it is built by hand rather
        // than through Palette.
        var arrowGo = TestScene.UI("ArrowPalette", side.transform, 0, 200, 380, 120);
        arrowGo.SetActive(false);
        s.arrowUi = arrowGo.AddComponent<MeasureArrowSelectUi>();
        s.arrowUi.ShapeType = ShapeType.MeasureArrow;
        TestScene.Set(s.arrowUi, "addButtonFlash", TestScene.UI("Flash", arrowGo.transform, -150, 40, 20, 20));
        TestScene.Set(s.arrowUi, "addButton", NewButton("Add", arrowGo.transform, -150, 40));
        TestScene.Set(s.arrowUi, "deleteButton", NewButton("Delete", arrowGo.transform, 150, 40));
        // The size field shows the measured length: "9.9" after the arrow test.
        TestScene.Set(s.arrowUi, "sizeInput", s.arrowSize = InputField("Size", arrowGo.transform, 0, 0));
        TestScene.Set(s.arrowUi, "selectIndicator", TestScene.UI("Selected", arrowGo.transform, -180, 0, 10, 10));
        arrowGo.SetActive(true);
        // The free-form palette is the base ShapeSelectUi with no extra field, so it is activated
        // at once.
        s.freeFormUi = Palette<ShapeSelectUi>(side.transform, "FreeFormPalette", ShapeType.FreeForm, 0, s.inner);
        s.freeFormUi.gameObject.SetActive(true);
        s.lineUi = Palette<LineShapeSelectUi>(side.transform, "LinePalette", ShapeType.Line, -200, s.inner);
        // Thickness field read as the line's width multiplier: "2" gives 2, and "1,5" on a French
        // system gives 1.5.
        TestScene.Set(s.lineUi, "thicknessIF", s.lineThickness = InputField("Thickness", s.lineUi.transform, 0, 0));
        s.lineUi.gameObject.SetActive(true);
        // The text palette is a DP2_TextInputHolder; its bottom text object is also set on the
        // tab, so both write to the same label under the page.
        var textUi = Palette<DP2_TextInputHolder>(side.transform, "TextPalette", ShapeType.Text, -400, s.inner);
        TestScene.Set(textUi, "movingTextIF", InputField("MovingText", textUi.transform, 0, 0));
        TestScene.Set(textUi, "bottomIF", InputField("BottomText", textUi.transform, 90, 0));
        var bottomText = Add<TMP_Text>("BottomText", pdf.transform, 0, -350, 500, 40, typeof(TextMeshProUGUI));
        TestScene.Set(textUi, "bottomText", bottomText);
        TestScene.Set(s.tab, "bottomText", bottomText);
        TestScene.Set(s.tab, "textInputHolder", textUi);
        // The tab's palettes in order: rectangle, arrow, free form, line, text, point of view; the
        // point-of-view palette is made here with the tab itself as spawner, and its text and
        // rotation outputs are discarded.
        TestScene.Set(s.tab, "shapeSelectUi", new SelectUiBase[] { s.rectangleUi, s.arrowUi, s.freeFormUi, s.lineUi, textUi, PovPalette(side.transform, s.inner, s.tab, out _, out _, -520) });
        // The rectangle and text palettes are activated only now, after their extra fields and the
        // tab's list are set.
        s.rectangleUi.gameObject.SetActive(true);
        textUi.gameObject.SetActive(true);

        // The compass panel is wired inactive; its picture lives in the plan at (214.1, 237.7),
        // the position the compass test expects ClearDp2 to put back.
        var compassGo = TestScene.UI("CompassPanel", side.transform, 0, 300, 380, 60);
        compassGo.SetActive(false);
        var compass = compassGo.AddComponent<CompassSelectUI>();
        TestScene.Set(compass, "compassToggle", s.compassToggle = NewToggle("CompassOn", compassGo.transform, -150, 0, true));
        TestScene.Set(compass, "scaleSlider", s.compassSlider = Add<Slider>("CompassSize", compassGo.transform, 50, 0, 200, 20, typeof(Slider)));
        // At 0.5 the compass is 100 x 100; the compass test sets 1 and reads 150 x 150.
        s.compassSlider.value = 0.5f;
        TestScene.Set(compass, "compassRect", s.compass = (RectTransform)TestScene.UI("Compass", innerGo.transform, 214.1f, 237.7f, 100, 100, typeof(Image)).transform);
        compassGo.SetActive(true);
        TestScene.Set(s.tab, "compassSelectUI", compass);
        TestScene.Set(s.tab, "mode2DCamera", s.camera);
        TestScene.Set(s.tab, "headerText", Add<TMP_Text>("Header", pdf.transform, 200, 350, 150, 60, typeof(TextMeshProUGUI)));
        TestScene.Set(s.tab, "geoLocationView", s.geo);
        // Each tab also has its own 60 x 60 preview map on its side panel.
        TestScene.Set(s.tab, "geoMapUiController", GeoMap(side.transform, "Dp2MapPreview", 60, 60));
        TestScene.Set(s.tab, "bgImageToggle", NewToggle("MapBackground", side.transform, -150, 0, true));
        TestScene.Set(s.tab, "changeImageButton", NewButton("ChangeImage", side.transform, -80, 0));
        TestScene.Set(s.tab, "dp0Button", NewButton("Dp0", side.transform, 0, 480));
        TestScene.Set(s.tab, "poolSlider", Add<Slider>("PoolSlider", side.transform, 0, -300, 200, 20, typeof(Slider)));
        // Mouse icon, hidden and ignoring raycasts, so it never takes the click that places a
        // shape; the cancel test expects it hidden again afterwards.
        var icon = Add<Image>("MouseIcon", root.transform, 0, 0, 20, 20, typeof(Image));
        icon.raycastTarget = false;
        icon.gameObject.SetActive(false);
        TestScene.Set(s.tab, "mouseIconImage", icon);
        // Activating the root wakes the tab and every active object under it, all fields already
        // set.
        root.SetActive(true);
        return s;
    }

    /// <summary>
    /// Handles the DP1 tests use, plus the hidden DP2 scene it was built over, whose camera it
    /// shares.
    /// </summary>
    class Dp1Scene
    {
        public Tab_DP1 tab;
        public PdfInnerRect inner;
        public TMP_InputField bottomInput;
        public TMP_Text bottomText, header;
        public Toggle circleToggle, bgToggle;
        public Slider circleSlider;
        public Transform circle;
        public RawImage map, custom;
        public PointOfViewSelectUI povUi;
        public TMP_InputField povText;
        public Slider povRotation;
        public Camera camera;
        public Dp2Scene dp2;
    }

    /// <summary>A point-of-view marker prefab: its icon, its label and the four label anchors around it.</summary>
    static PointOfViewObject PointOfViewPrefab(Transform prefabs)
    {
        // The point of view is 40 x 40, with its label field 30 units above and the delete button
        // 40 below.
        var go = TestScene.UI("PointOfView", prefabs, 0, 0, 40, 40);
        var pov = go.AddComponent<PointOfViewObject>();
        pov.shapeType = ShapeType.PointOfView;
        TestScene.Set(pov, "rectTransform", (RectTransform)go.transform);
        TestScene.Set(pov, "shapeImage", Add<Image>("Icon", go.transform, 0, 0, 40, 40, typeof(Image)));
        TestScene.Set(pov, "textIF", InputField("Label", go.transform, 0, 30));
        TestScene.Set(pov, "deleteButton", NewButton("Delete", go.transform, 0, -40));
        var anchors = new List<Transform>();
        // Four label anchors: above (0, 30), right (50, 0), below (0, -30) and left (-50, 0).
        foreach (var (x, y) in new[] { (0, 30), (50, 0), (0, -30), (-50, 0) })
            anchors.Add(TestScene.UI("Anchor", go.transform, x, y, 1, 1).transform);
        TestScene.Set(pov, "anchors", anchors);
        return pov;
    }

    /// <summary>The DP pages' picture loader (LaodPhoto) with its logo pictures, above the montage's game manager and lights.</summary>
    static LaodPhoto PhotoLoader(Transform root)
    {
        // The montage's game manager and a LightConfiguration object are built before LaodPhoto.
        MontageTests.BuildGameManager();
        new GameObject("Light", typeof(LightConfiguration));
        var go = TestScene.UI("LoadPhoto", root, -900, -500, 100, 100);
        go.SetActive(false);
        var photo = go.AddComponent<LaodPhoto>();
        // Fill gives every empty UI field its own child; the textures and an empty image array are
        // then set, all before activation.
        Fill(photo);
        TestScene.Set(photo, "startLogoTexture2D", new Texture2D(4, 2));
        TestScene.Set(photo, "startLogoMiniTexture2D", new Texture2D(4, 2));
        TestScene.Set(photo, "defaultTexture", new Texture2D(4, 3));
        TestScene.Set(photo, "imagesToSaveLoadArray", new RawImage[0]);
        go.SetActive(true);
        return photo;
    }

    /// <summary>The DP1 situation-plan tab (shown, the DP2 tab hidden): the page with the map or the user's picture, the
    /// circle around the parcel, the bottom text and the point-of-view palette.</summary>
    static Dp1Scene BuildDp1(bool withPhotoLoader = false)
    {
        // A Mode2D object is created before both tabs.
        new GameObject("Mode2D", typeof(Mode2D));
        // DP2 is built first and hidden: DP1 shares its camera, its geolocation panel and the
        // Prefabs holder found below by name.
        var dp2 = BuildDp2();
        dp2.tab.gameObject.SetActive(false);
        var d = new Dp1Scene { camera = dp2.camera, dp2 = dp2 };
        var canvas = dp2.tab.transform.parent;
        var prefabs = canvas.Find("Prefabs");

        var root = TestScene.UI("TabDP1", canvas, 0, 0, 1920, 1080);
        root.SetActive(false);
        d.tab = root.AddComponent<Tab_DP1>();
        var pdf = TestScene.UI("PdfDP1", root.transform, -300, 0, 600, 800, typeof(RawImage));
        TestScene.Set(d.tab, "pdfImg", pdf.GetComponent<RawImage>());
        // Unlike DP2, the inner rect is its own map holder, and the map and custom picture both
        // fill it at 500 x 600.
        var innerGo = TestScene.UI("PdfInnerRect", pdf.transform, 0, 0, 500, 600);
        d.inner = innerGo.AddComponent<PdfInnerRect>();
        d.inner.rectTransform = (RectTransform)innerGo.transform;
        TestScene.Set(d.inner, "mapHolder", (RectTransform)innerGo.transform);
        d.map = Add<RawImage>("Map", innerGo.transform, 0, 0, 500, 600, typeof(RawImage));
        d.custom = Add<RawImage>("CustomImage", innerGo.transform, 0, 0, 500, 600, typeof(RawImage));
        d.custom.gameObject.SetActive(false);
        TestScene.Set(d.tab, "mapRawImage", d.map);
        TestScene.Set(d.tab, "customRawImage", d.custom);
        TestScene.Set(d.tab, "customRawImageRect", (RectTransform)innerGo.transform);
        foreach (var layer in new[] { "shapesSpawnParent", "arrowsSpawnParent", "pointOfViewSpawnParent", "textSpawnParent" })
            typeof(PdfInnerRect).GetField(layer).SetValue(d.inner, TestScene.UI(layer, innerGo.transform, 0, 0, 500, 600).transform);
        // The point-of-view template joins DP2's templates under the shared Prefabs holder.
        TestScene.Set(d.inner, "pointOfViewPrefab", PointOfViewPrefab(prefabs));
        TestScene.Set(d.tab, "pdfInnerRect", d.inner);

        // the circle around the parcel: moved with the mouse, sized with its slider
        var side = TestScene.UI("SidePanel", root.transform, 600, 0, 400, 1000);
        // The circle starts at (0, -70) in the plan, world (-300, -70) since the page sits at x
        // -300; its picture is a child, and that child's scale is what the slider drives.
        var circleGo = TestScene.UI("Circle", innerGo.transform, 0, -70, 100, 100);
        var circleImage = Add<Image>("CircleImage", circleGo.transform, 0, 0, 100, 100, typeof(Image));
        d.circle = circleImage.transform;
        // Slider from 10 to 100, starting at 40; the circle's scale is value / 25, so 40 gives 1.6
        // and 50 gives 2.
        d.circleSlider = Add<Slider>("CircleSize", side.transform, 0, 300, 200, 20, typeof(Slider));
        d.circleSlider.minValue = 10;
        d.circleSlider.maxValue = 100;
        d.circleSlider.value = 40;
        // Deactivated while CircleController and MovableObjectScript are added and wired, then
        // activated so both start with their references.
        circleGo.SetActive(false);
        var controller = circleGo.AddComponent<CircleController>();
        TestScene.Set(controller, "slider", d.circleSlider);
        TestScene.Set(controller, "circleTransform", d.circle);
        TestScene.Set(controller, "parentTransform", circleGo.transform);
        var movable = circleGo.AddComponent<MovableObjectScript>();
        // clampImage and movePointRect are both the inner rect, so the circle's drags are held
        // within the plan.
        TestScene.Set(movable, "clampImage", innerGo);
        TestScene.Set(movable, "slider", d.circleSlider);
        TestScene.Set(movable, "button", NewButton("MoveCircle", side.transform, 120, 300));
        TestScene.Set(movable, "mode2DCamera", d.camera);
        TestScene.Set(movable, "circleImage", circleImage);
        TestScene.Set(movable, "movePointRect", (RectTransform)innerGo.transform);
        circleGo.SetActive(true);
        TestScene.Set(d.tab, "movableCircleObject", movable);

        // Text typed here is copied to the bottom text under the page, "Parcelle AB 42" in the
        // first test.
        TestScene.Set(d.tab, "inputFieldText", d.bottomInput = InputField("BottomInput", side.transform, 0, 200));
        TestScene.Set(d.tab, "textFromInputField", d.bottomText = Add<TMP_Text>("BottomText", pdf.transform, 0, -350, 500, 40, typeof(TextMeshProUGUI)));
        TestScene.Set(d.tab, "headerText", d.header = Add<TMP_Text>("Header", pdf.transform, 200, 350, 150, 60, typeof(TextMeshProUGUI)));
        TestScene.Set(d.tab, "geoLocationView", dp2.geo);
        TestScene.Set(d.tab, "geoMapUiController", GeoMap(side.transform, "Dp1MapPreview", 60, 60));
        TestScene.Set(d.tab, "dp0Button", NewButton("Dp0", side.transform, 0, 480));
        // Both toggles start on: one click hides the circle, one click swaps the map for the
        // custom picture.
        TestScene.Set(d.tab, "circleToggle", d.circleToggle = NewToggle("CircleOn", side.transform, -150, 300, true));
        TestScene.Set(d.tab, "bgImageToggle", d.bgToggle = NewToggle("MapBackground", side.transform, -150, 100, true));
        TestScene.Set(d.tab, "changeImageButton", NewButton("ChangeImage", side.transform, -80, 100));
        TestScene.Set(d.tab, "mode2DCamera", d.camera);
        // Only the file-dialog test asks for the photo loader, which brings the montage's game
        // manager with it.
        if (withPhotoLoader)
            TestScene.Set(d.tab, "loadPhoto", PhotoLoader(root.transform));

        // the point-of-view palette of DP1
        d.povUi = PovPalette(side.transform, d.inner, d.tab, out d.povText, out d.povRotation);
        // The DP1 palette sits at PovPalette's default y -200 and spawns into this tab; its text
        // and rotation fields are kept for the tests, and it is the tab's only palette.
        TestScene.Set(d.tab, "shapeSelectUi", new SelectUiBase[] { d.povUi });

        var icon = Add<Image>("MouseIcon", root.transform, 0, 0, 20, 20, typeof(Image));
        icon.raycastTarget = false;
        icon.gameObject.SetActive(false);
        TestScene.Set(d.tab, "mouseIconImage", icon);
        root.SetActive(true);
        return d;
    }

    /// <summary>Gives each empty UI field of a component its own object, as its prefab does.</summary>
    static T Fill<T>(T c) where T : Component
    {
        // Walks the component's own class and its bases up to, but not including, MonoBehaviour,
        // taking each class's declared instance fields, public or not, once.
        for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                // A field is skipped when it holds a live value: a boxed struct, a non-Unity
                // object or a Unity object not destroyed; null fields and destroyed Unity objects
                // go on to be filled.
                if (f.GetValue(c) is object v && !(v is Object o && o == null)) continue;
                var ft = f.FieldType;
                object value = null;
                // Only the UI types listed get an object, each a child of the component named
                // after the field; array fields get a one-element array.
                if (ft == typeof(Button)) value = NewButton(f.Name, c.transform, 0, 0);
                else if (ft == typeof(Toggle)) value = NewToggle(f.Name, c.transform, 0, 0, false);
                else if (ft == typeof(TMP_InputField)) value = InputField(f.Name, c.transform, 0, 0);
                else if (ft == typeof(TMP_Text)) value = Add<TMP_Text>(f.Name, c.transform, 0, 0, 100, 20, typeof(TextMeshProUGUI));
                else if (ft == typeof(TMP_Text[])) value = new[] { Add<TMP_Text>(f.Name, c.transform, 0, 0, 100, 20, typeof(TextMeshProUGUI)) };
                else if (ft == typeof(RectTransform)) value = TestScene.UI(f.Name, c.transform).transform;
                else if (ft == typeof(RectTransform[])) value = new[] { (RectTransform)TestScene.UI(f.Name, c.transform).transform };
                else if (ft == typeof(GameObject)) value = TestScene.UI(f.Name, c.transform);
                else if (ft == typeof(CanvasGroup)) value = Add<CanvasGroup>(f.Name, c.transform, 0, 0, 10, 10, typeof(CanvasGroup));
                else if (ft == typeof(Image)) value = Add<Image>(f.Name, c.transform, 0, 0, 10, 10, typeof(Image));
                else if (ft == typeof(RawImage)) value = Add<RawImage>(f.Name, c.transform, 0, 0, 10, 10, typeof(RawImage));
                // value stays null for any other field type, so such fields are left as they are.
                if (value != null) f.SetValue(c, value);
            }
        return c;
    }

    static T PoolView<T>(Transform parent, string name, float y) where T : PoolImage
    {
        // The view is 316 x 200; the DP3 test expects the top picture to take the full 316 width
        // for an 8 m pool.
        var go = TestScene.UI(name, parent, 0, y, 316, 200);
        go.SetActive(false);
        var view = go.AddComponent<T>();
        var image = Add<Image>("PoolImage", go.transform, 0, 0, 316, 200, typeof(Image));
        TestScene.Set(view, "poolImage", image);
        TestScene.Set(view, "poolImageRect", image.rectTransform);
        // Fill runs after poolImage and poolImageRect are set, so only the remaining empty fields
        // get new children, such as the area and ground-marker texts the DP3 tests find by name.
        Fill(view);
        go.SetActive(true);
        return view;
    }

    /// <summary>
    /// Handles the DP3 tests use: the controller, the three pool views, the size and ground-marker
    /// fields, the header, the side tab and the metre indicator.
    /// </summary>
    internal class Dp3Scene
    {
        public Dp3ShapesController controller;
        public TopPoolImage top;
        public FrontPoolImage front, side;
        public TMP_InputField length, width, depth, surface, frontTn1;
        public TMP_Text header;
        public Button sideTab;
        public RectTransform meter;
    }

    /// <summary>The DP3 section-plan tab: the pool inputs, the top view and the front and side sections with their ground
    /// markers, the metre indicator, the two view tabs, the section texts and extra pages; the montage's DP exporter.</summary>
    internal static Dp3Scene BuildDp3()
    {
        var d = new Dp3Scene();
        // The DP exporter is made first, filled while inactive, then activated.
        var exporter = new GameObject("ExportDPManager");
        exporter.SetActive(false);
        Fill(exporter.AddComponent<ExportDPManager>());
        exporter.SetActive(true);
        var canvas = Mode2DCanvas(out var camera);
        var root = TestScene.UI("TabDP3", canvas, 0, 0, 1920, 1080);
        root.SetActive(false);
        var tabDp3 = root.AddComponent<Tab_DP3>();
        d.controller = root.AddComponent<Dp3ShapesController>();
        TestScene.Set(d.controller, "tabDP3", tabDp3);
        var pdf = TestScene.UI("PdfDP3", root.transform, -300, 0, 600, 800);
        // Top view at y 200, the front and side sections both at y -150, where the view tabs show
        // one at a time.
        d.top = PoolView<TopPoolImage>(pdf.transform, "TopView", 200);
        d.front = PoolView<FrontPoolImage>(pdf.transform, "FrontView", -150);
        d.side = PoolView<FrontPoolImage>(pdf.transform, "SideView", -150);
        TestScene.Set(d.controller, "topPoolImage", d.top);
        TestScene.Set(d.controller, "frontPoolImage", d.front);
        TestScene.Set(d.controller, "sidePoolImage", d.side);
        // The metre indicator's width is one metre at the views' scale: 39.5 units for an 8 m
        // pool.
        TestScene.Set(d.controller, "meterSizeIndicatorRect", d.meter = (RectTransform)TestScene.UI("Meter", pdf.transform, 0, -350, 10, 4).transform);
        TestScene.Set(d.controller, "headerText", d.header = Add<TMP_Text>("Header", pdf.transform, 200, 350, 150, 60, typeof(TextMeshProUGUI)));
        var side = TestScene.UI("SidePanel", root.transform, 600, 0, 400, 1000);
        TestScene.Set(d.controller, "frontTab", NewButton("FrontTab", side.transform, -100, 450));
        TestScene.Set(d.controller, "sideTab", d.sideTab = NewButton("SideTab", side.transform, 100, 450));
        TestScene.Set(d.controller, "lengthIF", d.length = InputField("Length", side.transform, -120, 350));
        TestScene.Set(d.controller, "widthIF", d.width = InputField("Width", side.transform, -30, 350));
        TestScene.Set(d.controller, "depthIF", d.depth = InputField("Depth", side.transform, 60, 350));
        TestScene.Set(d.controller, "surfaceIF", d.surface = InputField("Surface", side.transform, 150, 350));
        // front and side each get terrain inputs, a page holder and a bottom text, wired as
        // frontTerrainInputsHolder, sidePdfHolder and so on.
        foreach (var view in new[] { "front", "side" })
        {
            TestScene.Set(d.controller, view + "TerrainInputsHolder", TestScene.UI(view + "Terrain", side.transform, 0, 250, 300, 60));
            TestScene.Set(d.controller, view + "PdfHolder", TestScene.UI(view + "Pdf", pdf.transform, 0, 0, 600, 800));
            TestScene.Set(d.controller, view + "BottomText", Add<TMP_Text>(view + "BottomText", pdf.transform, 0, -380, 500, 30, typeof(TextMeshProUGUI)));
        }
        // Fill then creates the controller's remaining fields; frontTn1IF is one of them, read
        // back as a non-public instance field so the ground-marker tests can type into it.
        Fill(d.controller);
        d.frontTn1 = (TMP_InputField)typeof(Dp3ShapesController).GetField("frontTn1IF", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(d.controller);
        var texts = TestScene.UI("SectionTexts", side.transform, 0, -200, 300, 100);
        texts.SetActive(false);
        // The section texts and extra pages are built inactive and filled before activation; the
        // extra-pages tab shares the section text holder with the controller.
        var holder = Fill(texts.AddComponent<DP3_SectionTextInputHolder>());
        texts.SetActive(true);
        TestScene.Set(d.controller, "dP3_SectionTextInputHolder", holder);
        var pages = TestScene.UI("ExtraPages", side.transform, 0, -350, 300, 100);
        pages.SetActive(false);
        var pagesHolder = Fill(TestScene.UI("PagesHolder", pdf.transform, 0, 0, 600, 800).AddComponent<PdfAdditionalPagesHolder>());
        var extra = pages.AddComponent<Tab_DpAdditionalPage>();
        TestScene.Set(extra, "pdfAdditionalPagesHolder", pagesHolder);
        TestScene.Set(extra, "sectionTextInputHolder", holder);
        Fill(extra);
        pages.SetActive(true);
        TestScene.Set(d.controller, "tab_DpAdditionalPage", extra);
        root.SetActive(true);
        return d;
    }

    /// <summary>The pictures the montage's export leaves for the 2D mode (top view and the two sections).</summary>
    static void ExportedViews()
    {
        // Writes Top.png 200 x 100, Side.png 200 x 40 and Front.png 100 x 40 into
        // persistentDataPath/mode2d; the DP3 test reads the 200-pixel top width back from its
        // sprite.
        var folder = System.IO.Path.Combine(Application.persistentDataPath, "mode2d");
        System.IO.Directory.CreateDirectory(folder);
        foreach (var (name, w, h) in new[] { ("Top", 200, 100), ("Side", 200, 40), ("Front", 100, 40) })
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, name + ".png"), MontageTests.Photo(w, h).EncodeToPNG());
    }

    /// <summary>The screen point of a local point of a rect (the host's mouse over the plan).</summary>
    static Vector2 ScreenPoint(RectTransform rect, Vector2 local, Camera camera)
    {
        // Local point to world, then to screen through the camera; each coordinate is rounded to a
        // tenth, so 123.456 becomes 123.5.
        var p = RectTransformUtility.WorldToScreenPoint(camera, rect.TransformPoint(local));
        return new Vector2(Mathf.Round(p.x * 10) / 10, Mathf.Round(p.y * 10) / 10);
    }

    static void ClickAt(Vector2 screen)
    {
        // Press in one frame and release in the next, so the press and the release are seen in
        // separate frames.
        EngineHost.SetMousePosition(screen);
        EngineHost.SetMouseButton(0, true);
        EngineHost.RunFrames(1);
        EngineHost.SetMouseButton(0, false);
        EngineHost.RunFrames(1);
    }

    /// <summary>A left click at the centre of a UI object of the camera canvas.</summary>
    static void Click(GameObject target)
    {
        // Corners 0 and 2 are bottom-left and top-right, so their mean is the centre; the object's
        // canvas camera turns it into a screen point.
        var corners = new Vector3[4];
        ((RectTransform)target.transform).GetWorldCorners(corners);
        ClickAt(RectTransformUtility.WorldToScreenPoint(target.GetComponentInParent<Canvas>().worldCamera, (corners[0] + corners[2]) * 0.5f));
    }

    /// <summary>
    /// Only x and y are compared: actual becomes a Vector2, dropping z, and must lie within
    /// precision of expected, 0.01 unless given.
    /// </summary>
    static void Near(Vector2 expected, Vector3 actual, float precision = 0.01f)
        => Assert.True(Vector2.Distance(expected, actual) < precision, $"expected {expected}, got {actual}");

    /// <summary>A left-button drag through the given screen points (pressed at the first, released at the last).</summary>
    static void DragThrough(params Vector2[] points)
    {
        // Needs at least one point; each later point takes one frame, so a three-point drag lasts
        // four frames from press to release.
        EngineHost.SetMousePosition(points[0]);
        EngineHost.SetMouseButton(0, true);
        EngineHost.RunFrames(1);
        for (int i = 1; i < points.Length; i++)
        {
            EngineHost.SetMousePosition(points[i]);
            EngineHost.RunFrames(1);
        }
        EngineHost.SetMouseButton(0, false);
        EngineHost.RunFrames(1);
    }

    /// <summary>Adds a shape as the user does: its palette's add button, then a click on the plan at a local point.</summary>
    static void AddOnPlan(SelectUiBase palette, PdfInnerRect inner, Vector2 local, Camera camera)
    {
        // One frame after the add click, then the click on the plan, then two frames before the
        // caller reads the new shape.
        Click(AddButton(palette).gameObject);
        EngineHost.RunFrames(1);
        ClickAt(ScreenPoint(inner.rectTransform, local, camera));
        EngineHost.RunFrames(2);
    }

    /// <summary>The DP2 tab loaded, with the panel's rectangle added on the plan at (-60, -40); returns it, selected.</summary>
    static StandardShape RectangleAddedOnPlan(out Dp2Scene s)
    {
        // The builder runs inside TestScene.Load, so the scene is caught in a local and handed out
        // after the add; the selected rectangle is 80 x 50 at (-60, -40) at the 1/300 scale.
        Dp2Scene scene = null;
        TestScene.Load(() => scene = BuildDp2());
        EngineHost.RunFrames(2);
        AddOnPlan(scene.rectangleUi, scene.inner, new Vector2(-60, -40), scene.camera);
        s = scene;
        return (StandardShape)scene.tab.GetSelectedShape();
    }

    /// <summary>A line drawn on the DP2 plan: clicks at (-150, -100), (50, -100), (50, 100), then a right click.</summary>
    static void DrawLine(Dp2Scene s)
    {
        // Starts the line at (-150, -100) through the line palette, then moves the mouse a frame
        // ahead of each later click.
        AddOnPlan(s.lineUi, s.inner, new Vector2(-150, -100), s.camera);
        foreach (var corner in new[] { new Vector2(50, -100), new Vector2(50, 100) })
        {
            var at = ScreenPoint(s.inner.rectTransform, corner, s.camera);
            EngineHost.SetMousePosition(at);
            EngineHost.RunFrames(1);
            ClickAt(at);
        }
        // A right click, button 1, ends the line; the line test then expects three points and a
        // completed line.
        EngineHost.SetMouseButton(1, true);
        EngineHost.RunFrames(1);
        EngineHost.SetMouseButton(1, false);
        EngineHost.RunFrames(2);
    }

    /// <summary>
    /// Each palette's add button is its child named Add, as Palette, PovPalette and the arrow
    /// palette name it.
    /// </summary>
    static Button AddButton(SelectUiBase ui) => ui.transform.Find("Add").GetComponent<Button>();


    // ---------------------------------------------------------------- DP1 situation plan

    [Fact]
    public void Dp1_BottomTextCircleBackgroundAndPointOfViewMakeTheSituationPlan()
    {
        // Two frames after load the header shows DP1 with the 1/10000 scale the geolocation panel
        // starts with.
        Dp1Scene d = null;
        TestScene.Load(() => d = BuildDp1());
        EngineHost.RunFrames(2);
        Assert.Equal("<b>DP1\r\nPLAN DE SITUATION</b>\r\n\r\n<size=8>Echelle: 1/10000</size>", d.header.text);

        d.bottomInput.TypeText("Parcelle AB 42");
        Assert.Equal("Parcelle AB 42", d.bottomText.text);

        // Scale is slider / 25: 50 gives 2 on every axis.
        d.circleSlider.value = 50;
        Assert.Equal(Vector3.one * 2f, d.circle.localScale);
        // The circle toggle starts on, so one click hides the circle.
        Click(d.circleToggle.gameObject);
        Assert.False(d.circle.gameObject.activeInHierarchy);

        // Turning the background toggle off shows the custom picture in place of the map.
        Click(d.bgToggle.gameObject);
        Assert.True(d.custom.gameObject.activeSelf);
        Assert.False(d.map.gameObject.activeSelf);

        // The label is typed before the add, so the new point of view takes it; it lands where the
        // plan was clicked and is left selected.
        d.povText.TypeText("Vue 1");
        AddOnPlan(d.povUi, d.inner, new Vector2(100, 150), d.camera);
        EngineHost.RunFrames(1);

        var pov = Assert.Single(d.tab.GetPointOfViewShapes());
        Assert.Same(pov, d.tab.GetSelectedShape());
        Near(new Vector2(100, 150), pov.transform.localPosition);
        Assert.Equal("Vue 1", ((PointOfViewObject)pov).GetSaveData().text);
        Assert.Equal(Color.black, pov.GetColor());
    }


    [Fact]
    public void Dp1_CircleDraggedWithTheMouseStaysOnThePlanAndTheWheelSizesIt()
    {
        Dp1Scene d = null;
        TestScene.Load(() => d = BuildDp1());
        EngineHost.RunFrames(2);
        var circle = d.circle.parent;
        // The circle's screen point is the drag start; with 1 unit = 1 pixel and the camera
        // centred, a (30, 20) drag moves it from (-300, -70) to (-270, -50).
        var start = RectTransformUtility.WorldToScreenPoint(d.camera, circle.position);

        DragThrough(start, start + new Vector2(30, 20));
        Near(new Vector2(-270, -50), circle.position);
        // pulled to the plan's top right corner: held inside its borders (x: 250 / 1.5, y: 300 / 2.9 from its centre)
        DragThrough(start + new Vector2(30, 20), start + new Vector2(100, 200), start + new Vector2(200, 340));
        Near(new Vector2(-300 + 250 / 1.5f, 300 / 2.9f), circle.position);

        // the wheel turns the size slider 150 a second: 2.5 in one frame, the circle scale is its value / 25
        EngineHost.SetScroll(new Vector2(0, 1));
        EngineHost.RunFrames(1);
        Assert.Equal(42.5f, d.circleSlider.value, 3);
        Assert.Equal(1.7f, d.circle.localScale.x, 3);
    }

    [Fact]
    public void Dp1_PictureChosenInTheFileDialogReplacesTheMapFittedToThePlan()
    {
        Dp1Scene d = null;
        TestScene.Load(() => d = BuildDp1(withPhotoLoader: true));
        EngineHost.RunFrames(2);
        // An 80 x 40 picture is written and queued as the file dialog's next answer before the
        // change-image button is clicked.
        var file = System.IO.Path.Combine(TestScene.DataPath, "parcel.png");
        System.IO.File.WriteAllBytes(file, MontageTests.Photo(80, 40).EncodeToPNG());

        SFB.StandaloneFileBrowser.NextPaths = new[] { file };
        Click(d.tab.transform.Find("SidePanel/ChangeImage").gameObject);
        // The load can take several frames, so up to 100 are run until the texture is set and the
        // background toggle has turned off.
        Assert.True(EngineHost.RunUntil(() => d.custom.texture != null && !d.bgToggle.isOn, 100));

        Assert.False(d.bgToggle.isOn);
        Assert.True(d.custom.gameObject.activeSelf);
        Assert.False(d.map.gameObject.activeSelf);
        Assert.Equal(80, d.custom.texture.width);
        // 80 x 40 fitted to the 500 x 600 plan keeps its 2:1 shape: 500 wide, 250 high.
        Assert.Equal(new Vector2(500, 250), d.custom.rectTransform.sizeDelta);
    }

    // ---------------------------------------------------------------- DP3 section plan

    [Fact]
    public void Dp3_PoolSizesDrawTheTopAndSectionViewsAtOneScaleWithTheGroundMarker()
    {
        Dp3Scene d = null;
        // The pictures are written in a first load and the DP3 tab built in a reload, so they
        // exist when the tab starts; three frames let the views take them up.
        TestScene.Load(ExportedViews);
        TestScene.Reload(() => d = BuildDp3());
        EngineHost.RunFrames(3);
        Assert.Equal("<b>DP3\r\nPLAN DE COUPE\r\nLONGITUDINALE</b>", d.header.text);
        Assert.Equal(200, d.top.transform.Find("PoolImage").GetComponent<Image>().sprite.texture.width);

        // The depth is typed with a comma, "1,5", and must be read as 1.5 m.
        d.length.text = "8";
        d.width.text = "4";
        d.depth.text = "1,5";
        d.surface.text = "32";
        d.frontTn1.text = "50";

        // the top view fills 316 units across its 8 m: 39.5 units a metre for every view
        Assert.Equal(new Vector2(316, 158), ((RectTransform)d.top.transform.Find("PoolImage")).sizeDelta);
        Assert.Equal(39.5f, d.meter.sizeDelta.x, 3);
        // The front section is 8 m across and 1.5 m deep at 39.5 units a metre, 316 x 59.25; the
        // side section takes the 4 m width, 158.
        Near(new Vector2(316, 59.25f), ((RectTransform)d.front.transform.Find("PoolImage")).sizeDelta);
        Near(new Vector2(158, 59.25f), ((RectTransform)d.side.transform.Find("PoolImage")).sizeDelta);
        Assert.Equal("32 m<sup>2</sup>", d.top.transform.Find("areaText").GetComponent<TMP_Text>().text);
        Assert.Equal("50 cm", d.front.transform.Find("tn1Text").GetComponent<TMP_Text>().text);
        // Ground marker 50 cm down a 1.5 m section: -(0.5 / 1.5 * 59.25) + 2 = -17.75.
        Assert.Equal(-(0.5f / 1.5f * 59.25f) + 2, ((RectTransform)d.front.transform.Find("tn1RectTransform")).anchoredPosition.y, 3);

        // The side tab swaps the section shown and the header's last line.
        Click(d.sideTab.gameObject);
        Assert.Equal("<b>DP3\r\nPLAN DE COUPE\r\nTRANSVERSALE</b>", d.header.text);
        Assert.True(d.side.gameObject.activeSelf);
        Assert.False(d.front.gameObject.activeSelf);
    }

    [Fact]
    public void Dp3_GroundMarkerBelowThePoolFloorStopsAtTheDepthTypedWithAComma()
    {
        Dp3Scene d = null;
        TestScene.Load(ExportedViews);
        TestScene.Reload(() => d = BuildDp3());
        EngineHost.RunFrames(3);
        d.length.text = "8";
        d.width.text = "4";
        d.depth.text = "1,5";

        // 200 cm is below the 150 cm floor, so the field is set back to "150".
        d.frontTn1.text = "200";

        Assert.Equal("150", d.frontTn1.text);
        Assert.Equal("150 cm", d.front.transform.Find("tn1Text").GetComponent<TMP_Text>().text);
        // At the floor the marker sits the full section height down: -59.25 + 2 = -57.25.
        Assert.Equal(-59.25f + 2, ((RectTransform)d.front.transform.Find("tn1RectTransform")).anchoredPosition.y, 3);
    }

    [Fact]
    public void Dp1_RotationSliderTurnsTheSelectedPointOfView()
    {
        Dp1Scene d = null;
        TestScene.Load(() => d = BuildDp1());
        EngineHost.RunFrames(2);
        AddOnPlan(d.povUi, d.inner, new Vector2(100, 150), d.camera);
        EngineHost.RunFrames(1);
        var pov = (PointOfViewObject)d.tab.GetSelectedShape();

        // From the 0.5 start, 0.75 reads as a 90-degree turn in the saved data.
        d.povRotation.value = 0.75f;

        Assert.Equal(90f, pov.GetSaveData().shapeRotationValue.z, 2);
    }

    [Fact]
    public void Dp1_DeleteAndArrowKeysTypedInTheLabelFieldKeepTheSelectedPointOfView()
    {
        Dp1Scene d = null;
        TestScene.Load(() => d = BuildDp1());
        EngineHost.RunFrames(2);
        AddOnPlan(d.povUi, d.inner, new Vector2(100, 150), d.camera);
        EngineHost.RunFrames(1);
        var pov = d.tab.GetSelectedShape();

        // With the label field focused, LeftArrow and Delete, each held for one frame, must only
        // edit the text: the point of view stays, alone, where it was placed.
        Click(d.povText.gameObject);
        d.povText.TypeText("Vue 1");
        foreach (var key in new[] { KeyCode.LeftArrow, KeyCode.Delete })
        {
            EngineHost.SetKey(key, true);
            EngineHost.RunFrames(1);
            EngineHost.SetKey(key, false);
            EngineHost.RunFrames(1);
        }

        Assert.Same(pov, Assert.Single(d.tab.GetPointOfViewShapes()));
        Near(new Vector2(100, 150), pov.transform.localPosition);
    }

    // ---------------------------------------------------------------- DP2 mass plan

    [Fact]
    public void Dp2_RectangleAddedWithTheMouseHasThePanelSizeInMetresAtTheMapScale()
    {
        Dp2Scene s = null;
        TestScene.Load(() => s = BuildDp2());
        EngineHost.RunFrames(2);

        // The same steps as AddOnPlan spelt out: add button, one frame, click at (-60, -40), two
        // frames.
        Click(AddButton(s.rectangleUi).gameObject);
        EngineHost.RunFrames(1);
        ClickAt(ScreenPoint(s.inner.rectTransform, new Vector2(-60, -40), s.camera));
        EngineHost.RunFrames(2);

        var shapes = s.tab.GetShapes();
        Assert.Single(shapes);
        var rectangle = (StandardShape)shapes[0];
        Assert.Same(rectangle, s.tab.GetSelectedShape());
        // The rectangle takes the panel's size, 8 by 5 metres.
        Assert.Equal((8f, 5f), (rectangle.GetWidth(), rectangle.GetLength()));
        // 1/300: 29.7 / 3 = 9.9 units a metre, shown as units * 0.99 / 9.9
        Assert.Equal(80f, rectangle.GetSizeDelta().x, 3);
        Assert.Equal(50f, rectangle.GetSizeDelta().y, 3);
        Near(new Vector2(-60, -40), rectangle.transform.localPosition);
        Assert.Equal("8.0 m", rectangle.transform.Find("widthTextHolder/widthText").GetComponent<TMP_Text>().text);
        // First palette colour, orange, at alpha 0.7.
        Assert.Equal(new Color(1f, 0.5f, 0f, 0.7f), rectangle.transform.Find("Image").GetComponent<Image>().color);
    }

    [Fact]
    public void Dp2_RectangleAddedTakesThePalettesDefaultColour()
    {
        Dp2Scene s = null;
        TestScene.Load(() =>
        {
            s = BuildDp2();
            // Set inside the load, before any frame runs, so the colour input starts on index 1,
            // red.
            TestScene.Set(s.rectangleUi.GetComponentInChildren<ShapesColorInputs>(), "defaultSelectedIndex", 1);
        });
        EngineHost.RunFrames(2);

        AddOnPlan(s.rectangleUi, s.inner, new Vector2(-60, -40), s.camera);

        var rectangle = (StandardShape)s.tab.GetSelectedShape();
        Assert.Equal(new Color(1f, 0f, 0f, 0.7f), rectangle.transform.Find("Image").GetComponent<Image>().color);
    }

    [Fact]
    public void Dp2_DraggingARectangleCornerMeasuresItsNewSizeInMetres()
    {
        var rectangle = RectangleAddedOnPlan(out Dp2Scene s);

        // the bottom-right corner (20, -65) pulled 19.8 units right and 9.9 down
        var corner = ScreenPoint(s.inner.rectTransform, new Vector2(-20, -65), s.camera);
        DragThrough(corner, corner + new Vector2(10, -5), corner + new Vector2(19.8f, -9.9f));

        // 19.8 units is 2 m and 9.9 units 1 m at 9.9 units a metre: 8 by 5 becomes 10 by 6, i.e.
        // 100 x 60 units, and the panel's fields follow.
        Assert.Equal((10f, 6f), (rectangle.GetWidth(), rectangle.GetLength()));
        Assert.Equal(("10", "6"), (s.rectangleWidth.text, s.rectangleLength.text));
        Near(new Vector2(100, 60), rectangle.GetSizeDelta());
        Assert.Equal("10.0 m", rectangle.transform.Find("widthTextHolder/widthText").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void Dp2_RectangleCornerDraggedFarOutStopsAtTheMaximumSize()
    {
        var rectangle = RectangleAddedOnPlan(out Dp2Scene s);

        // the bottom-right corner pulled 600 units right: the width stops at the shape's 550-unit maximum, the left side stays
        var corner = ScreenPoint(s.inner.rectTransform, new Vector2(-20, -65), s.camera);
        DragThrough(corner, corner + new Vector2(300, 0), corner + new Vector2(600, 0));

        Near(new Vector2(550, 50), rectangle.GetSizeDelta());
        // The left edge stays at -60 - 40 = -100, so with 550 units of width the centre moves to
        // -100 + 275 = 175.
        Near(new Vector2(-100 + 275, -40), rectangle.transform.localPosition);
    }

    [Fact]
    public void Dp2_NewMapScaleRedrawsTheShapesAtTheSameMetres()
    {
        var rectangle = RectangleAddedOnPlan(out Dp2Scene s);

        // Index 10 is the 1/600 scale; hiding and showing the tab redraws its shapes at it.
        s.geo.transform.Find("dp2ScaleDropdown").GetComponent<TMP_Dropdown>().value = 10;
        s.tab.gameObject.SetActive(false);
        s.tab.gameObject.SetActive(true);

        Assert.Equal(600, s.geo.GetDp2DropDownValue());
        // At 1/600 a metre takes half the units of 1/300: 80 x 50 becomes 40 x 25 and the centre
        // (-60, -40) becomes (-30, -20), while the metres stay 8 by 5.
        Near(new Vector2(40, 25), rectangle.GetSizeDelta());
        Near(new Vector2(-30, -20), rectangle.transform.localPosition);
        Assert.Equal((8f, 5f), (rectangle.GetWidth(), rectangle.GetLength()));
        Assert.EndsWith("Echelle: 1/600</size>", s.tab.transform.Find("PdfDP2/Header").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void Dp2_MeasuringArrowFollowsTheMouseAndReadsTheDistanceInMetres()
    {
        Dp2Scene s = null;
        TestScene.Load(() => s = BuildDp2());
        EngineHost.RunFrames(2);
        AddOnPlan(s.arrowUi, s.inner, new Vector2(0, 100), s.camera);
        var arrow = Assert.Single(s.tab.GetMeasuringArrowShapes());

        // the right head follows the mouse until the next click: 99 units from the left head (-50) at 1/300
        EngineHost.SetMousePosition(ScreenPoint(s.inner.rectTransform, new Vector2(49, 100), s.camera));
        EngineHost.RunFrames(2);
        ClickAt(ScreenPoint(s.inner.rectTransform, new Vector2(49, 100), s.camera));
        EngineHost.SetMousePosition(ScreenPoint(s.inner.rectTransform, new Vector2(150, 200), s.camera));
        EngineHost.RunFrames(2);

        // 99 units * 0.99 / 9.9 = 9.9 m; after the click the head stays at 49 although the mouse
        // moves on to (150, 200).
        Assert.Equal("9.9 m", arrow.transform.Find("Label").GetComponent<TMP_Text>().text);
        Assert.Equal("9.9", s.arrowSize.text);
        Near(new Vector2(49, 0), arrow.transform.Find("rightArrow").localPosition);
    }

    [Fact]
    public void Dp2_ClickOutsideThePlanCancelsTheShapeBeingAdded()
    {
        Dp2Scene s = null;
        TestScene.Load(() => s = BuildDp2());
        EngineHost.RunFrames(2);
        Click(AddButton(s.rectangleUi).gameObject);
        EngineHost.RunFrames(1);

        // (0, 400) is above the plan's top edge at y 300, so this click cancels the add; the next
        // click, inside the plan, then adds nothing.
        ClickAt(ScreenPoint(s.inner.rectTransform, new Vector2(0, 400), s.camera));
        ClickAt(ScreenPoint(s.inner.rectTransform, new Vector2(150, -200), s.camera));
        EngineHost.RunFrames(2);

        Assert.Empty(s.tab.GetShapes());
        Assert.False(s.tab.transform.Find("MouseIcon").gameObject.activeSelf);
        Assert.True(s.tab.IsObjectSelectionFree());
    }

    [Fact]
    public void Dp2_FreeFormClosedOnItsFirstCornerIsFilledInsideItsOutline()
    {
        Dp2Scene s = null;
        TestScene.Load(() => s = BuildDp2());
        EngineHost.RunFrames(2);
        Vector2 At(float x, float y) => ScreenPoint(s.inner.rectTransform, new Vector2(x, y), s.camera);
        AddOnPlan(s.freeFormUi, s.inner, new Vector2(-100, 0), s.camera);

        // Corners at (0.5, 0), (0.5, 60.5), (-100, 60.5) and back at the first point (-100, 0),
        // which closes the shape; each is hovered for a frame before its click.
        foreach (var corner in new[] { At(0.5f, 0), At(0.5f, 60.5f), At(-100, 60.5f), At(-100, 0) })
        {
            EngineHost.SetMousePosition(corner);
            EngineHost.RunFrames(1);
            ClickAt(corner);
        }
        EngineHost.RunFrames(2);

        var shape = (FreeFormShape)Assert.Single(s.tab.GetShapes());
        Assert.Same(shape, s.tab.GetSelectedShape());
        var image = shape.transform.Find("ShapeImage").GetComponent<RawImage>();
        var texture = (Texture2D)image.texture;
        // a 100.5 x 60.5 polygon drawn into a 101 x 61 picture
        Assert.Equal((101, 61), (texture.width, texture.height));
        // Inside the polygon the picture is opaque white and pixel (0, 0) is transparent; the
        // palette's orange at alpha 0.7 is the image's colour.
        Assert.Equal(Color.white, texture.GetPixel(50, 30));
        Assert.Equal(0f, texture.GetPixel(0, 0).a);
        Assert.Equal(new Color(1f, 0.5f, 0f, 0.7f), image.color);
        // The picture's centre is the polygon's: ((-100 + 0.5) / 2, 60.5 / 2) = (-49.75, 30.25) in
        // plan coordinates.
        Near(new Vector2(-49.75f, 30.25f), s.inner.rectTransform.InverseTransformPoint(image.transform.position));
        Assert.True(shape.transform.Find("Line").GetComponent<LineRenderer>().loop);
    }

    [Fact]
    public void Dp2_LineDrawnClickByClickEndsOnRightClickWithThePanelThicknessAndIsHitOnItsBand()
    {
        Dp2Scene s = null;
        TestScene.Load(() => s = BuildDp2());
        EngineHost.RunFrames(2);
        Vector2 At(float x, float y) => ScreenPoint(s.inner.rectTransform, new Vector2(x, y), s.camera);
        // Thickness typed before the line is drawn becomes its width multiplier.
        s.lineThickness.text = "2";
        DrawLine(s);

        var line = (LineShape)Assert.Single(s.tab.GetShapes());
        Assert.True(line.IsLineCompleted());
        Assert.Same(line, s.tab.GetSelectedShape());
        var points = line.GetLinePoints();
        Assert.Equal(3, points.Count);
        Near(new Vector2(50, 100), points[2]);
        var renderer = line.GetComponent<LineRenderer>();
        Assert.Equal(3, renderer.positionCount);
        Assert.Equal(2f, renderer.widthMultiplier);

        // deselected by a click elsewhere, then selected again by a click 3 units beside its first segment
        ClickAt(At(-150, 200));
        EngineHost.RunFrames(1);
        Assert.Null(s.tab.GetSelectedShape());
        // (-50, -97) is 3 units above the first segment, from (-150, -100) to (50, -100); the
        // click at (-150, 200) before it is on the plan but away from the line.
        ClickAt(At(-50, -97));
        EngineHost.RunFrames(2);
        Assert.Same(line, s.tab.GetSelectedShape());
    }

    [Fact]
    public void Dp2_DecimalSizeAndThicknessTypedOnAFrenchSystemAreDrawn()
    {
        // The thread culture is switched to French for the test and restored in finally, so later
        // tests run under the culture they started with.
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
        try
        {
            Dp2Scene s = null;
            TestScene.Load(() => s = BuildDp2());
            EngineHost.RunFrames(2);
            // Both separators are accepted: "8.5" with a point and "2,5" with a comma.
            s.rectangleWidth.text = "8.5";
            s.rectangleLength.text = "2,5";
            s.lineThickness.text = "1,5";

            AddOnPlan(s.rectangleUi, s.inner, new Vector2(-60, -40), s.camera);
            var rectangle = (StandardShape)s.tab.GetSelectedShape();
            DrawLine(s);

            Assert.Equal((8.5f, 2.5f), (rectangle.GetWidth(), rectangle.GetLength()));
            // 8.5 by 2.5 m at 9.9 units a metre, shown as units * 0.99 / 9.9, gives 85 x 25 units.
            Near(new Vector2(85, 25), rectangle.GetSizeDelta());
            var line = (LineShape)s.tab.GetSelectedShape();
            Assert.Equal(1.5f, line.GetComponent<LineRenderer>().widthMultiplier);
        }
        finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
    }

    [Fact]
    public void Dp2_CompassIsSizedHiddenAndPutBackByANewPlan()
    {
        Dp2Scene s = null;
        TestScene.Load(() => s = BuildDp2());
        EngineHost.RunFrames(2);

        // Slider 1 sizes the compass to 150 x 150; the toggle click hides it, and the compass data
        // records both.
        s.compassSlider.value = 1f;
        Click(s.compassToggle.gameObject);

        Assert.Equal(new Vector2(150, 150), s.compass.sizeDelta);
        Assert.False(s.compass.gameObject.activeSelf);
        var saved = s.tab.GetCompassData();
        Assert.Equal((false, 1f), (saved.isOn, saved.sliderValue));

        // The compass is moved off its start so the reset shows: ClearDp2 shows it again at 100 x
        // 100 back at (214.1, 237.7) and selects the pool.
        s.compass.anchoredPosition = new Vector2(0, 0);
        s.tab.ClearDp2();

        Assert.True(s.compass.gameObject.activeSelf);
        Assert.Equal(new Vector2(100, 100), s.compass.sizeDelta);
        Near(new Vector2(214.1f, 237.7f), s.compass.anchoredPosition);
        Assert.Same(s.pool, s.tab.GetSelectedShape());
    }

    // ---------------------------------------------------------------- DP file round trip of the plans

    /// <summary>The DP project's save/load controller above the DP1 and DP2 tabs' savers, with the data container.</summary>
    static SaveLoadDataController PlansSaveLoad(Dp1Scene d)
    {
        // A DataContainer object is created first; the save/load root is then built inactive and
        // activated once its DP1 and DP2 savers are wired.
        new GameObject("DataContainer").AddComponent<DataContainer>();
        var root = TestScene.UI("SaveLoad", d.tab.transform.parent);
        root.SetActive(false);
        var controller = root.AddComponent<SaveLoadDataController>();
        TestScene.Set(controller, "newDpButton", NewButton("NewDp", root.transform, -900, 500));
        var dp1 = TestScene.UI("SaveLoadDP1", root.transform).AddComponent<SaveLoadDP1>();
        TestScene.Set(dp1, "tabDP1", d.tab);
        TestScene.Set(dp1, "circleSlider", d.circleSlider);
        // The DP1 saver gets the circle's parent, the object that moves, and its
        // MovableObjectScript; the DP2 saver gets the pool slider found by path on the DP2 side
        // panel.
        TestScene.Set(dp1, "circleTransform", d.circle.parent);
        TestScene.Set(dp1, "circleMoveScripts", d.circle.parent.GetComponent<MovableObjectScript>());
        var dp2 = TestScene.UI("SaveLoadDP2", root.transform).AddComponent<SaveLoadDP2>();
        TestScene.Set(dp2, "tabDP2", d.dp2.tab);
        TestScene.Set(dp2, "poolSlider", d.dp2.tab.transform.Find("SidePanel/PoolSlider").GetComponent<Slider>());
        root.SetActive(true);
        return controller;
    }

    [Fact]
    public void DpFile_SaveClearLoadGivesBackTheDp2RectangleAndTheDp1PointOfView()
    {
        Dp1Scene d = null;
        SaveLoadDataController controller = null;
        TestScene.Load(() => { d = BuildDp1(); controller = PlansSaveLoad(d); });
        EngineHost.RunFrames(2);
        d.povText.TypeText("Vue 1");
        AddOnPlan(d.povUi, d.inner, new Vector2(100, 150), d.camera);
        // The DP1 tab is hidden and the DP2 tab shown so the rectangle is added on the DP2 plan,
        // through the same camera.
        d.tab.gameObject.SetActive(false);
        d.dp2.tab.gameObject.SetActive(true);
        EngineHost.RunFrames(2);
        AddOnPlan(d.dp2.rectangleUi, d.dp2.inner, new Vector2(-60, -40), d.camera);
        Assert.Single(d.dp2.tab.GetShapes());
        // the user goes on to another page (one page is shown at a time): neither plan is shown when the file is saved
        d.dp2.tab.gameObject.SetActive(false);

        // The dialog's answer is queued, then SaveData writes the file and NewMode2D empties both
        // plans.
        string file = System.IO.Path.Combine(TestScene.DataPath, "plans.cubdp");
        SFB.StandaloneFileBrowser.NextPaths = new[] { file };
        controller.SaveData();
        controller.NewMode2D();
        EngineHost.RunFrames(2);
        Assert.Empty(d.dp2.tab.GetShapes());
        Assert.Empty(d.tab.GetPointOfViewShapes());

        // After loading, the DP2 tab and then the DP1 tab are shown, each given two frames, before
        // its shapes are checked.
        controller.LoadData(file);
        EngineHost.RunFrames(3);
        d.dp2.tab.gameObject.SetActive(true);
        EngineHost.RunFrames(2);

        var rectangle = Assert.IsType<StandardShape>(Assert.Single(d.dp2.tab.GetShapes()));
        Assert.Equal(ShapeType.Rectangle, rectangle.shapeType);
        Near(new Vector2(-60, -40), rectangle.transform.localPosition);
        Assert.Equal((8f, 5f), (rectangle.GetWidth(), rectangle.GetLength()));
        Near(new Vector2(80, 50), rectangle.GetSizeDelta());
        Assert.Equal(new Color(1f, 0.5f, 0f, 0.7f), rectangle.transform.Find("Image").GetComponent<Image>().color);
        d.dp2.tab.gameObject.SetActive(false);
        d.tab.gameObject.SetActive(true);
        EngineHost.RunFrames(2);
        var pov = (PointOfViewObject)Assert.Single(d.tab.GetPointOfViewShapes());
        Near(new Vector2(100, 150), pov.transform.localPosition);
        Assert.Equal("Vue 1", pov.GetSaveData().text);
        Assert.Equal(Color.black, pov.GetColor());
    }
}
