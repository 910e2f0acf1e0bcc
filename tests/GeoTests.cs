/*
 * Exercises the 2D mode's geolocation screen against a local HTTP server. Each test loads an empty
 * scene, empties the shared queue of logged WMS requests, starts the server, points the search and
 * map-service settings at it, and rebuilds the scene with Build. Build creates the panel, the
 * toast and the DP pages and injects every serialized reference by field name. Tests then drive
 * the UI with typed text, clicks, mouse drags, wheel scrolls and keys, running engine frames until
 * a condition holds. They check towns, toast messages, map textures, layout and the Web Mercator
 * window read back from each logged request's BBOX.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using RentaRa.Managers;
using RentaRa.Mode2d;
using RentaRa.Mode2d.GeoLocation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GeoTests
{
    /// <summary>
    /// Handles to objects of the scene that Build last made. xUnit creates a new instance for each
    /// test, so every test starts with these empty and has them filled by its own Build.
    /// </summary>
    GeoLocationView view;
    TMP_InputField postalCode, section, number;
    TMP_Dropdown town, dp1Scale, dp2Scale, dp1View, dp2View;
    Button search, seeDp1;
    TMP_Text header, toast;
    GameObject loading;
    GeoMapUiController mainDp1, mainDp2, dp1Map, dp2Map;
    Camera mode2DCamera;
    Mode2D_mapCanvas mapCanvas;
    TMP_Text dpTitle;
    Button[] tabButtons;

    // The 2D mode: the geolocation panel and its toast on the screen, and the DP pages' canvas seen by the 2D camera.
    void Build()
    {
        // Order matters: the geolocation panel must exist first, because BuildDpPages makes
        // `view.gameObject` the first DP page and injects into `view`.
        var canvas = BuildGeoPanel();
        BuildToast(canvas);
        BuildDpPages();
    }

    // The 2D mode's geolocation panel with its inputs, the DP1/DP2 controls and the main-menu map views.
    Transform BuildGeoPanel()
    {
        // Created before any UI, so an AppSettingsLoader object is in the scene when the view is
        // built.
        new GameObject("AppSettings", typeof(AppSettingsLoader));
        var canvas = TestScene.Canvas();
        var panel = TestScene.UI("GeoLocation", canvas, 0, 0, 800, 600, typeof(GeoLocationView));
        view = panel.GetComponent<GeoLocationView>();
        // Creates a child of the panel with the given components, stores it in the view's private
        // field of the same name and returns the wanted component. The string must match the
        // view's field exactly.
        T Field<T>(string field, params Type[] types) where T : Component
        {
            var c = TestScene.UI(field, panel.transform, components: types).GetComponent<T>();
            TestScene.Set(view, field, c);
            return c;
        }
        header = Field<TMP_Text>("headerText", typeof(TextMeshProUGUI));
        Field<RectTransform>("mapRect");
        search = Field<Button>("searchButton", typeof(Image), typeof(Button));
        ((RectTransform)search.transform).anchoredPosition = new Vector2(340, 270);
        postalCode = Field<TMP_InputField>("postalCodeInput", typeof(TMP_InputField));
        town = Field<TMP_Dropdown>("townDropDown", typeof(TMP_Dropdown));
        section = Field<TMP_InputField>("parcelSectionInput", typeof(TMP_InputField));
        number = Field<TMP_InputField>("parcelNumberInput", typeof(TMP_InputField));
        // `Map` also stores each controller in the view's field named by the string, so these two
        // calls set the view's main-menu map references too.
        mainDp1 = Map(panel.transform, "mainMenuGeoControllerDp1");
        mainDp2 = Map(panel.transform, "mainMenuGeoControllerDp2");
        loading = TestScene.UI("Loading", panel.transform);
        TestScene.Set(view, "loadingIndicator", loading);
        Field<Slider>("loadingSlider", typeof(Slider));
        Field<TMP_Text>("loadingText", typeof(TextMeshProUGUI));
        dp1Scale = Field<TMP_Dropdown>("dp1ScaleDropdown", typeof(TMP_Dropdown));
        dp1View = Field<TMP_Dropdown>("dp1ViewDropdown", typeof(TMP_Dropdown));
        seeDp1 = Field<Button>("seeDp1Button", typeof(Button));
        TestScene.Set(view, "selectedDp1Indicator", TestScene.UI("Dp1Selected", panel.transform));
        dp2Scale = Field<TMP_Dropdown>("dp2ScaleDropdown", typeof(TMP_Dropdown));
        dp2View = Field<TMP_Dropdown>("dp2ViewDropdown", typeof(TMP_Dropdown));
        Field<Button>("seeDp2Button", typeof(Button));
        TestScene.Set(view, "selectedDp2Indicator", TestScene.UI("Dp2Selected", panel.transform));
        return canvas;
    }

    void BuildToast(Transform canvas)
    {
        // The CanvasGroup, Image and ToastNotification all live on one object. `toast` is its
        // child text, which the tests read to check messages.
        var panel = TestScene.UI("Toast", canvas, 0, -250, 400, 60, typeof(CanvasGroup), typeof(Image), typeof(ToastNotification));
        toast = TestScene.UI("Message", panel.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        var notification = panel.GetComponent<ToastNotification>();
        TestScene.Set(notification, "canvasGroup", panel.GetComponent<CanvasGroup>());
        TestScene.Set(notification, "messageText", toast);
        TestScene.Set(notification, "background", panel.GetComponent<Image>());
    }

    // The DP pages' canvas (Mode2D_mapCanvas): title, page tabs, the DP1 page's map and the DP2 drawing board
    // (Tab_DP2 with its pool footprint, text tool and map controller); pages other than the first start hidden.
    void BuildDpPages()
    {
        // An orthographic camera at z = -10 with the default rotation. With a plane distance of 5,
        // DriveRootCanvas places the canvas at z = -5 in front of it. It scales the canvas by k =
        // view height / pixel height × scale factor. With the scaler left at constant pixel size
        // (factor 1), one canvas unit therefore covers one screen pixel.
        mode2DCamera = new GameObject("Mode2DCamera", typeof(Camera)).GetComponent<Camera>();
        mode2DCamera.orthographic = true;
        mode2DCamera.transform.position = new Vector3(0, 0, -10);
        var root = new GameObject("Mode2DCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster), typeof(Mode2D_mapCanvas));
        var canvas = root.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = mode2DCamera;
        canvas.planeDistance = 5;
        mapCanvas = root.GetComponent<Mode2D_mapCanvas>();
        TestScene.Set(mapCanvas, "canvasScaler", root.GetComponent<CanvasScaler>());
        // The export scaler sits on a separate root canvas and is only injected here. None of the
        // tests below reads it.
        TestScene.Set(mapCanvas, "exportCanvasScaler", new GameObject("ExportCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler)).GetComponent<CanvasScaler>());
        dpTitle = TestScene.UI("Title", root.transform, 0, 330, 400, 30, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        TestScene.Set(mapCanvas, "dpTitle", dpTitle);
        var dp0 = TestScene.UI("Dp0", root.transform, 450, 330, 60, 30, typeof(Image), typeof(Button)).GetComponent<Button>();
        TestScene.Set(mapCanvas, "dp0Button", dp0);

        // Page 0 is the geolocation panel itself, so the first tab shows the main-menu view. The
        // DP1 and DP2 pages share one size and position.
        var pages = new[] { view.gameObject, TestScene.UI("DP1", root.transform, 0, -20, 700, 640), TestScene.UI("DP2", root.transform, 0, -20, 700, 640) };
        tabButtons = new Button[pages.Length];
        var texts = new Text[pages.Length];
        var underlines = new GameObject[pages.Length];
        for (int i = 0; i < pages.Length; i++)
        {
            // Copied into a fresh variable for each pass. A lambda capturing `i` would share the
            // single loop variable and see `pages.Length` after the loop, so every tab would
            // switch to the same out-of-range index.
            int tab = i;
            var button = TestScene.UI("Tab" + i, root.transform, -300 + 120 * i, 300, 100, 30, typeof(Image), typeof(Button));
            tabButtons[i] = button.GetComponent<Button>();
            tabButtons[i].onClick.AddListener(() => mapCanvas.SwitchTab(tab));  // the scene's persistent call
            texts[i] = TestScene.UI("Text", button.transform, components: typeof(Text)).GetComponent<Text>();
            underlines[i] = TestScene.UI("Underline", button.transform, 0, -15, 100, 2, typeof(Image));
            if (i > 0) pages[i].SetActive(false);
        }
        // The three arrays are indexed by tab, so page, text and underline i belong to tab button
        // i.
        TestScene.Set(mapCanvas, "tabsDP", pages);
        TestScene.Set(mapCanvas, "tabsText", texts);
        TestScene.Set(mapCanvas, "tabsUnderline", underlines);
        TestScene.Set(view, "mapCanvas", mapCanvas);

        // DP1 situation plan: its map shows the DP1 image as the main-menu map frames it.
        var dp1Page = pages[1].transform;
        // The page's map frames its image as the main-menu DP1 map does (geoMapUiController =
        // mainDp1). LoadedMap_IsPannedByDraggingInsideItsContainer checks this through a shared
        // anchor position.
        var tab1 = pages[1].AddComponent<Tab_DP1>();
        dp1Map = Map(dp1Page, "dp1GeoMapUiController");
        TestScene.Set(tab1, "mapRawImage", dp1Map.GetImageRect().GetComponent<RawImage>());
        TestScene.Set(tab1, "geoMapUiController", mainDp1);
        TestScene.Set(tab1, "geoLocationView", view);
        TestScene.Set(tab1, "mode2D_MapCanvas", mapCanvas);
        TestScene.Set(tab1, "headerText", TestScene.UI("Header", dp1Page, -250, 280, 150, 40, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        TestScene.Set(tab1, "dp0Button", TestScene.UI("Dp0", dp1Page, 250, 280, 60, 30, typeof(Image), typeof(Button)).GetComponent<Button>());
        TestScene.Set(tab1, "inputFieldText", TestScene.UI("Text", dp1Page, 300, -200, 60, 30, typeof(TMP_InputField)).GetComponent<TMP_InputField>());
        TestScene.Set(tab1, "textFromInputField", TestScene.UI("BottomText", dp1Page, 0, -300, 400, 30, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        TestScene.Set(tab1, "circleToggle", TestScene.UI("Circle", dp1Page, 300, 240, 30, 30, typeof(Toggle)).GetComponent<Toggle>());
        TestScene.Set(tab1, "bgImageToggle", TestScene.UI("BgImage", dp1Page, 300, 200, 30, 30, typeof(Toggle)).GetComponent<Toggle>());
        TestScene.Set(tab1, "changeImageButton", TestScene.UI("ChangeImage", dp1Page, 300, 160, 60, 30, typeof(Image), typeof(Button)).GetComponent<Button>());
        var custom1 = TestScene.UI("CustomImage", dp1Page, 0, 0, 400, 300, typeof(RawImage));
        custom1.SetActive(false);
        TestScene.Set(tab1, "customRawImage", custom1.GetComponent<RawImage>());
        TestScene.Set(tab1, "customRawImageRect", (RectTransform)custom1.transform);
        // An empty array, so the tab has no shape selectors to walk.
        TestScene.Set(tab1, "shapeSelectUi", new SelectUiBase[0]);
        TestScene.Set(tab1, "mode2DCamera", mode2DCamera);
        // Built with its move button, then deactivated like the custom image. Only the circle
        // toggle is expected to show it.
        var circle = TestScene.UI("CircleObject", dp1Page, 0, 0, 40, 40, typeof(MovableObjectScript));
        TestScene.Set(circle.GetComponent<MovableObjectScript>(), "button", TestScene.UI("Move", circle.transform, components: new[] { typeof(Image), typeof(Button) }).GetComponent<Button>());
        circle.SetActive(false);
        TestScene.Set(tab1, "movableCircleObject", circle.GetComponent<MovableObjectScript>());

        // DP2 drawing board: its map shows the DP2 image (dp2GeoMapUiController holds it, DP2_MapController pans and zooms it).
        var dp2Page = pages[2].transform;
        var tab2 = pages[2].AddComponent<Tab_DP2>();
        // Sized 552.7 × 596.5, as is the DP2 custom image below.
        // Dp2Map_ZoomsAboutTheCursorAndPansWhileSpaceIsHeld checks widths against that 552.7.
        dp2Map = Map(dp2Page, "dp2GeoMapUiController", 552.7f, 596.5f);
        // The GeoMapUiController is disabled but still holds the texture the tests read.
        // DP2_MapController is added on the same object and handed the same container, image rect
        // and RawImage.
        dp2Map.enabled = false;
        var dp2MapController = dp2Map.gameObject.AddComponent<DP2_MapController>();
        TestScene.Set(dp2MapController, "tab_DP2", tab2);
        TestScene.Set(dp2MapController, "mapContainer", (RectTransform)dp2Map.transform);
        TestScene.Set(dp2MapController, "mapRect", dp2Map.GetImageRect());
        TestScene.Set(dp2MapController, "rawImage", dp2Map.GetImageRect().GetComponent<RawImage>());
        TestScene.Set(dp2MapController, "mouseIcon", new Texture2D(32, 32));
        TestScene.Set(tab2, "mapController", dp2MapController);
        TestScene.Set(tab2, "mapRawImage", dp2Map.GetImageRect().GetComponent<RawImage>());
        TestScene.Set(tab2, "geoMapUiController", mainDp2);
        TestScene.Set(tab2, "geoLocationView", view);
        TestScene.Set(tab2, "mode2D_MapCanvas", mapCanvas);
        TestScene.Set(tab2, "headerText", TestScene.UI("Header", dp2Page, -250, 280, 150, 40, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        TestScene.Set(tab2, "dp0Button", TestScene.UI("Dp0", dp2Page, 250, 280, 60, 30, typeof(Image), typeof(Button)).GetComponent<Button>());
        TestScene.Set(tab2, "bgImageToggle", TestScene.UI("BgImage", dp2Page, 300, 200, 30, 30, typeof(Toggle)).GetComponent<Toggle>());
        TestScene.Set(tab2, "changeImageButton", TestScene.UI("ChangeImage", dp2Page, 300, 160, 60, 30, typeof(Image), typeof(Button)).GetComponent<Button>());
        var custom = TestScene.UI("CustomImage", dp2Page, 0, 0, 552.7f, 596.5f, typeof(RawImage));
        custom.SetActive(false);
        TestScene.Set(tab2, "customRawImage", custom.GetComponent<RawImage>());
        TestScene.Set(tab2, "customRawImageRect", (RectTransform)custom.transform);
        TestScene.Set(tab2, "shapeSelectUi", new SelectUiBase[0]);
        // The pool footprint gets its own Image and RectTransform injected.
        var pool = TestScene.UI("Pool", dp2Page, 0, 0, 50, 50, typeof(Image), typeof(PoolRenderedShape));
        TestScene.Set(pool.GetComponent<PoolRenderedShape>(), "poolImage", pool.GetComponent<Image>());
        TestScene.Set(pool.GetComponent<PoolRenderedShape>(), "rectTransform", (RectTransform)pool.transform);
        TestScene.Set(tab2, "poolRenderedShape", pool.GetComponent<PoolRenderedShape>());
        // The text tool's add button, two input fields and bottom text are its children, injected
        // into DP2_TextInputHolder by field name.
        var texts2 = TestScene.UI("TextTool", dp2Page, 300, -200, 60, 30, typeof(DP2_TextInputHolder)).GetComponent<DP2_TextInputHolder>();
        TestScene.Set(texts2, "addButton", TestScene.UI("Add", texts2.transform, components: new[] { typeof(Image), typeof(Button) }).GetComponent<Button>());
        TestScene.Set(texts2, "movingTextIF", TestScene.UI("Moving", texts2.transform, components: typeof(TMP_InputField)).GetComponent<TMP_InputField>());
        TestScene.Set(texts2, "bottomIF", TestScene.UI("Bottom", texts2.transform, components: typeof(TMP_InputField)).GetComponent<TMP_InputField>());
        TestScene.Set(texts2, "bottomText", TestScene.UI("BottomText", texts2.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        TestScene.Set(tab2, "textInputHolder", texts2);
        // Registered on the canvas as well as on the page, so the canvas reaches the DP2 tab
        // directly.
        TestScene.Set(mapCanvas, "tab_DP2", tab2);
    }

    /// <summary>
    /// Builds a map container with a same-sized RawImage child, wires the controller's container,
    /// image rect and raw image, and stores the controller in the view under `field`. Defaults to
    /// 400 × 300.
    /// </summary>
    GeoMapUiController Map(Transform parent, string field, float width = 400, float height = 300)
    {
        var container = TestScene.UI(field, parent, 0, 0, width, height, typeof(GeoMapUiController));
        var image = TestScene.UI("Map", container.transform, 0, 0, width, height, typeof(RawImage));
        image.GetComponent<RawImage>().raycastTarget = false;  // the map is larger than its container, which frames it
        var map = container.GetComponent<GeoMapUiController>();
        TestScene.Set(map, "mapContainer", (RectTransform)container.transform);
        TestScene.Set(map, "mapRect", (RectTransform)image.transform);
        TestScene.Set(map, "rawImage", image.GetComponent<RawImage>());
        TestScene.Set(view, field, map);
        return map;
    }

    /// <summary>
    /// The returned server is disposed by each test's `using` block. The queue is drained after the
    /// empty load, so request counts and LastWindow only see requests from this test's scene. The
    /// settings are set between the empty load and the reload, so the scene is built after they
    /// point at the local server's paths.
    /// </summary>
    static Server.HttpServer LoadWithServer(Action build)
    {
        TestScene.Load(() => { });
        while (Server.Services.WmsRequests.TryDequeue(out _)) { }
        var server = TestScene.StartServer(out string url);
        TestScene.SetSetting("Geo.SearchUrl", url + "/geocodage");
        TestScene.SetSetting("Geo.OrthophotoWmsUrl", url + "/wms-r");
        TestScene.SetSetting("Geo.CadastreWmsUrl", url + "/scpc");
        TestScene.Reload(build);
        return server;
    }

    /// <summary>Searches the parcel 13100 AB 0042 and waits until the given maps have their image.</summary>
    void SearchParcel(params GeoMapUiController[] maps)
    {
        // The trailing "\n" on section and number submits each field, as Enter would. The town
        // list must hold both towns before the search runs, or the search could start before a
        // town is chosen.
        postalCode.TypeText("13100");
        Assert.True(EngineHost.RunUntil(() => town.options.Count == 2, 200000));
        section.TypeText("ab\n");
        number.TypeText("0042\n");
        TestScene.Click(search.gameObject);
        Assert.True(EngineHost.RunUntil(() => maps.All(Loaded), 200000));
    }

    /// <summary>
    /// A map counts as loaded once it has any texture, whatever its size.
    /// </summary>
    static bool Loaded(GeoMapUiController map) => map.GetImageTexture() != null;

    /// <summary>
    /// Half the span of Web Mercator x in metres: MercatorX(180) = MercatorMax, so MercatorX(90) is
    /// half of it. MercatorY(0) = log(tan 45°) = 0, so the equator maps to y = 0.
    /// </summary>
    const double MercatorMax = 20037508.342789244;
    static double MercatorX(double lon) => lon * MercatorMax / 180;
    static double MercatorY(double lat) => Math.Log(Math.Tan((90 + lat) * Math.PI / 360)) * MercatorMax / Math.PI;

    /// <summary>
    /// Counts logged requests whose text starts with `path`. A shorter path also counts longer ones
    /// that begin with it.
    /// </summary>
    static int Requests(string path) => Server.Services.WmsRequests.Count(r => r.StartsWith(path));

    // The window (minX, minY, maxX, maxY, EPSG:3857 metres) of the last GetMap the service at path was asked.
    static double[] LastWindow(string path)
    {
        // Takes the query after '?', finds the parameter starting exactly with "BBOX="
        // (case-sensitive) and drops those 5 characters. For "…?A=1&BBOX=1,2,3,4" the result is
        // [1, 2, 3, 4]. InvariantCulture makes the '.' decimal point parse the same under every
        // locale.
        string request = Server.Services.WmsRequests.Last(r => r.StartsWith(path));
        string bbox = request.Split('?')[1].Split('&').First(p => p.StartsWith("BBOX=")).Substring(5);
        return bbox.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
    }

    // The map's grid lines crossed by a row of the image (the service draws one every 100 m).
    static int GridLines(Texture texture)
    {
        var image = (Texture2D)texture;
        // Counts the pixels of row y whose red channel is 30, the dark line colour. The minimum
        // over two adjacent middle rows avoids a row that lies on a horizontal line, where most of
        // the row is dark. The count is of pixels, so it equals the lines crossed only for lines
        // one pixel wide.
        int Dark(int y) => Enumerable.Range(0, image.width).Count(x => ((Color32)image.GetPixel(x, y)).r == 30);
        return Math.Min(Dark(image.height / 2), Dark(image.height / 2 + 1));
    }

    // The screen point of a point given in a DP page object's own coordinates (the pages are seen by the 2D camera).
    Vector2 OnScreen(RectTransform rect, Vector2 local) => RectTransformUtility.WorldToScreenPoint(mode2DCamera, rect.TransformPoint(local));

    // Runs frames until the map shows another image than `before`.
    static Texture2D NextImage(GeoMapUiController map, Texture before)
    {
        // Compares by reference: any new texture ends the wait, even one with identical pixels.
        // With `before` null, the first image does.
        Assert.True(EngineHost.RunUntil(() => map.GetImageTexture() != null && map.GetImageTexture() != before, 200000));
        return (Texture2D)map.GetImageTexture();
    }

    // A left-button drag from the centre of the map's container, by the given screen offset.
    static void Drag(GeoMapUiController map, Vector2 by)
    {
        var corners = new Vector3[4];
        ((RectTransform)map.transform).GetWorldCorners(corners);
        // The corners' world positions are used directly as screen points. This holds only for a
        // map on a canvas where world units are pixels (screen-space overlay), unlike the DP
        // pages, which go through OnScreen.
        var centre = (Vector2)((corners[0] + corners[2]) * 0.5f);
        EngineHost.SetMousePosition(centre);
        EngineHost.SetMouseButton(0, true);
        // Press, move and release each get their own frame, so the map sees a press, a drag and a
        // release in turn.
        EngineHost.RunFrames(1);
        EngineHost.SetMousePosition(centre + by);
        EngineHost.RunFrames(1);
        EngineHost.SetMouseButton(0, false);
        EngineHost.RunFrames(1);
    }

    [Fact]
    public void PostalCode_ListsItsTowns()
    {
        using (LoadWithServer(Build))
        {
            postalCode.TypeText("13100");
            // Waits for any option, then checks both towns and their order.
            Assert.True(EngineHost.RunUntil(() => town.options.Count > 0, 200000));
            Assert.Equal(new[] { "Aix-en-Provence", "Le Tholonet" }, town.options.ConvertAll(o => o.text));
        }
    }

    [Fact]
    public void ParcelSearch_LoadsTheDp1SatelliteAndDp2CadastreMaps()
    {
        using (LoadWithServer(Build))
        {
            SearchParcel(mainDp1, dp1Map, dp2Map);
            var dp1 = (Texture2D)dp1Map.GetImageTexture();
            var dp2 = (Texture2D)dp2Map.GetImageTexture();
            // Both services are expected to return images of the same pixel size. The pixel at
            // (25, 25) tells the satellite image from the cadastre one by its colour.
            Assert.Equal((2191, 2375), (dp1.width, dp1.height));
            Assert.Equal((2191, 2375), (dp2.width, dp2.height));
            Assert.Equal(new Color32(40, 120, 50, 255), (Color32)dp1.GetPixel(25, 25));
            Assert.Equal(new Color32(250, 245, 235, 255), (Color32)dp2.GetPixel(25, 25));
            // The main-menu DP1 map and the DP1 page show the same texture instance, not a copy.
            Assert.Same(dp1, mainDp1.GetImageTexture());
            Assert.True(seeDp1.interactable);
            var window = LastWindow("/scpc/13001.wms");  // the DP2 cadastre map is centred on the parcel's centre
            // Precision 1 compares the bbox midpoint to the parcel's centre converted to metres,
            // to one decimal place.
            Assert.Equal(MercatorX(5.4521), (window[0] + window[2]) / 2, 1);
            Assert.Equal(MercatorY(43.5302), (window[1] + window[3]) / 2, 1);
        }
    }

    [Fact]
    public void ParcelSearch_ParcelInTwoParts_LoadsItsMapCentredOnIt()
    {
        using (LoadWithServer(Build))
        {
            postalCode.TypeText("13100");
            Assert.True(EngineHost.RunUntil(() => town.options.Count == 2, 200000));
            section.TypeText("ab\n");
            number.TypeText("0043\n");
            TestScene.Click(search.gameObject);
            Assert.True(EngineHost.RunUntil(() => Loaded(dp2Map), 200000));
            var window = LastWindow("/scpc/13001.wms");
            // Only the x centre is checked for the parcel in two parts.
            Assert.Equal(MercatorX(5.4531), (window[0] + window[2]) / 2, 1);
        }
    }

    [Fact]
    public void SavedInputs_AreClearedThenLoadedAndSearchedAgain()
    {
        using (LoadWithServer(Build))
        {
            postalCode.TypeText("13100");
            Assert.True(EngineHost.RunUntil(() => town.options.Count == 2, 200000));
            section.TypeText("ab\n");
            number.TypeText("0042\n");
            // Choosing index 2 on the DP2 scale dropdown before saving. After Clear the scale
            // reads 300; after Load it reads 200 again.
            dp2Scale.value = 2;
            view.Save();

            view.Clear();
            Assert.Equal(("", "", ""), (postalCode.text, section.text, number.text));
            Assert.Empty(town.options);
            Assert.Equal(300, view.GetCurrentDp2Scale());

            // Load restores the three fields and also runs the search again: both maps load
            // without a new click, and the saved town is reselected once the town list arrives.
            view.Load();
            Assert.Equal(("13100", "ab", "0042"), (postalCode.text, section.text, number.text));
            Assert.Equal(200, view.GetCurrentDp2Scale());
            Assert.True(EngineHost.RunUntil(() => Loaded(dp1Map) && Loaded(dp2Map), 200000));
            Assert.Equal("Aix-en-Provence", town.options[town.value].text);
        }
    }

    [Fact]
    public void SavedMapPosition_IsKeptOnceTheLoadedSearchShowsItsImages()
    {
        using (LoadWithServer(Build))
        {
            SearchParcel(mainDp1, dp1Map, dp2Map);
            Drag(mainDp1, new Vector2(-60, 35));
            view.Save();
            view.Clear();

            view.Load();
            Assert.True(EngineHost.RunUntil(() => Loaded(mainDp1) && Loaded(dp1Map) && Loaded(dp2Map), 200000));
            // Ten extra frames after the images arrive let any later repositioning happen before
            // the position is checked.
            EngineHost.RunFrames(10);
            Assert.Equal(new Vector2(-60, 35), mainDp1.GetImageAnchorPosition());
        }
    }

    [Fact]
    public void LoadedMap_IsPannedByDraggingInsideItsContainer()
    {
        using (LoadWithServer(Build))
        {
            SearchParcel(mainDp1);
            Drag(mainDp1, new Vector2(50, -30));
            // On the overlay canvas one screen pixel is one unit, so the image moves by exactly
            // the drag's offset.
            Assert.Equal(new Vector2(50, -30), (Vector2)mainDp1.GetImageRect().localPosition);

            var tab = (RectTransform)tabButtons[1].transform;  // the DP1 page frames its map as the main-menu map
            // The tabs live on the camera canvas, so the click point goes through OnScreen. The
            // button is held one frame and released, then two frames let the page switch.
            EngineHost.SetMousePosition(OnScreen(tab, Vector2.zero));
            EngineHost.SetMouseButton(0, true);
            EngineHost.RunFrames(1);
            EngineHost.SetMouseButton(0, false);
            EngineHost.RunFrames(2);
            Assert.True(dp1Map.gameObject.activeInHierarchy);
            Assert.Equal(new Vector2(50, -30), dp1Map.GetImageAnchorPosition());
        }
    }

    [Fact]
    public void SearchWithoutSection_IsRefusedAndLoadsNoMap()
    {
        using (LoadWithServer(Build))
        {
            postalCode.TypeText("13100");
            Assert.True(EngineHost.RunUntil(() => town.options.Count == 2, 200000));
            number.TypeText("0042\n");
            TestScene.Click(search.gameObject);
            // A hundred frames give any search that was wrongly started time to show, so the
            // absence of an image means something.
            EngineHost.RunFrames(100);
            Assert.Equal("Parcelle - Section \n Invalide. Entrez les 2 chiffres la section desirez", toast.text);
            Assert.False(seeDp1.interactable);
            Assert.Null(dp1Map.GetImageTexture());
        }
    }

    [Fact]
    public void ShortPostalCode_ListsNoTownAndItsSearchIsRefused()
    {
        using (LoadWithServer(Build))
        {
            // Only four digits: the search must be refused, and no town list is expected.
            postalCode.TypeText("1310");
            section.TypeText("ab\n");
            number.TypeText("0042\n");
            TestScene.Click(search.gameObject);
            EngineHost.RunFrames(100);
            Assert.Equal("Parcelle - Code Postal \n Invalide. Entrez les 5 chiffres du code postal desirez.", toast.text);
            Assert.Empty(town.options);
            Assert.False(seeDp1.interactable);
        }
    }

    [Fact]
    public void LoadedMap_ZoomsWithTheWheelDownToItsSmallestSize()
    {
        using (LoadWithServer(Build))
        {
            // Zoom is turned on in the controller before the search, so the wheel acts on the
            // loaded map.
            TestScene.Set(mainDp1, "zoomEnabled", true);
            SearchParcel(mainDp1);
            var corners = new Vector3[4];
            ((RectTransform)mainDp1.transform).GetWorldCorners(corners);
            EngineHost.SetMousePosition((Vector2)((corners[0] + corners[2]) * 0.5f));
            for (int i = 0; i < 6; i++)  // wheel -1 a frame: -1 × 0.1 × 0.5 each, zoom 0.7
            {
                EngineHost.SetScroll(new Vector2(0, -1));
                EngineHost.RunFrames(1);
            }
            Assert.Equal(new Vector2(2191, 2375) * 0.7f, mainDp1.GetImageRect().sizeDelta, new Vector2Comparer(0.5f));
            for (int i = 0; i < 60; i++)
            {
                // Sixty frames of -6 (−0.3 each, −18 in total) ask for far more than the smallest
                // size allows. The final size of exactly half the image shows the zoom is clamped
                // at 0.5.
                EngineHost.SetScroll(new Vector2(0, -6));
                EngineHost.RunFrames(1);
            }
            Assert.Equal(new Vector2(2191, 2375) * 0.5f, mainDp1.GetImageRect().sizeDelta, new Vector2Comparer(0.01f));
        }
    }

    [Fact]
    public void UnknownPostalCode_ShowsTheNoTownMessage()
    {
        using (LoadWithServer(Build))
        {
            postalCode.TypeText("99999");
            // Waits for any toast text, then two more frames confirm the town list stays empty
            // after the message.
            Assert.True(EngineHost.RunUntil(() => toast.text != "", 200000));
            Assert.Equal("No Town found from Postal Code: 99999", toast.text);
            EngineHost.RunFrames(2);
            Assert.Empty(town.options);
        }
    }

    [Fact]
    public void Dp1Scale_ReloadsTheMapOverTheWindowOfTheNewScale()
    {
        using (LoadWithServer(Build))
        {
            SearchParcel(mainDp1, dp2Map);
            var before = mainDp1.GetImageTexture();
            var window = LastWindow("/wms-r");
            int requests = Requests("/wms-r");

            dp1Scale.value = dp1Scale.options.FindIndex(o => o.text == "1 / 5000");
            var after = NextImage(mainDp1, before);
            // Counted from the request total taken after the search, so the two are the ones
            // caused by the new scale.
            Assert.True(EngineHost.RunUntil(() => Requests("/wms-r") == requests + 2, 200000));  // at once, then after the wheel pause

            var next = LastWindow("/wms-r");
            // The window's width and height halve while its centre stays put. With the image kept
            // the same pixel size, half as many grid lines cross the middle row (precision 0
            // rounds the comparison).
            Assert.Equal(0.5, (next[2] - next[0]) / (window[2] - window[0]), 3);
            Assert.Equal(0.5, (next[3] - next[1]) / (window[3] - window[1]), 3);
            Assert.Equal((window[0] + window[2]) / 2, (next[0] + next[2]) / 2, 1);
            Assert.Equal(GridLines(before) / 2.0, GridLines(after), 0);
            Assert.Same(mainDp1.GetImageTexture(), dp1Map.GetImageTexture());
            Assert.Equal("<b>DP1\r\nPLAN DE SITUATION</b>\r\n\r\n<size=8>Echelle: 1/5000</size>", header.text);
            Assert.Equal("DP1 - PLAN DE SITUATION", dpTitle.text);
        }
    }

    [Fact]
    public void Dp1View_SwitchesTheMapToTheCadastre()
    {
        using (LoadWithServer(Build))
        {
            SearchParcel(mainDp1, dp2Map);
            var window = LastWindow("/wms-r");

            dp1View.value = dp1View.options.FindIndex(o => o.text == "Vue cadastrale");
            var cadastre = NextImage(mainDp1, mainDp1.GetImageTexture());
            Assert.Equal(new Color32(250, 245, 235, 255), (Color32)cadastre.GetPixel(2, 2));
            // The cadastre request uses exactly the window of the last satellite request, compared
            // number by number.
            Assert.Equal(window, LastWindow("/scpc/13001.wms"));
            Assert.Same(cadastre, dp1Map.GetImageTexture());
        }
    }

    [Fact]
    public void Dp2Scale_ShowsTheDp2MapAtTheNewScale()
    {
        using (LoadWithServer(Build))
        {
            SearchParcel(mainDp1, dp2Map);
            var window = LastWindow("/scpc/13001.wms");
            float drawingScale = 0;
            Action<float> scaleChanged = scale => drawingScale = scale;
            // A static event outlives the test, so the handler is removed in `finally` even when
            // an assertion fails. Otherwise it would keep writing into this test's closure during
            // later tests.
            GeoLocationView.OnChangedScaleDP2 += scaleChanged;
            try
            {
                dp2Scale.value = dp2Scale.options.FindIndex(o => o.text == "1 / 600");
                // Passing null as `before` means the first image the main-menu DP2 map gets ends
                // the wait.
                NextImage(mainDp2, null);
                Assert.True(EngineHost.RunUntil(() => drawingScale != 0, 200000));  // after the wheel pause
            }
            finally { GeoLocationView.OnChangedScaleDP2 -= scaleChanged; }

            // The value the DP2 event gives the drawing board for the new scale, to four decimal
            // places.
            Assert.Equal(35f / 6f, drawingScale, 4);
            Assert.Equal(600, view.GetDp2DropDownValue());
            Assert.Equal(GeoLocationView.ActiveDpType.DP2, view.GetActiveDpType());
            Assert.True(mainDp2.gameObject.activeSelf);
            // Changing the DP2 scale makes DP2 the active type: its main-menu map shows and DP1's
            // hides.
            Assert.False(mainDp1.gameObject.activeSelf);
            var next = LastWindow("/scpc/13001.wms");
            // The new window is twice as wide as the one the search loaded.
            Assert.Equal(2.0, (next[2] - next[0]) / (window[2] - window[0]), 3);
            Assert.Equal("<b>DP2\r\nPLAN DE MASSE</b>\r\n\r\n<size=8>Echelle: 1/600</size>", header.text);
            Assert.Equal("DP2 - PLAN DE MASSE", dpTitle.text);
        }
    }

    [Fact]
    public void Dp2Map_ZoomsAboutTheCursorAndPansWhileSpaceIsHeld()
    {
        using (LoadWithServer(Build))
        {
            var tab = (RectTransform)tabButtons[2].transform;
            EngineHost.SetMousePosition(OnScreen(tab, Vector2.zero));
            EngineHost.SetMouseButton(0, true);
            EngineHost.RunFrames(1);
            EngineHost.SetMouseButton(0, false);
            EngineHost.RunFrames(2);
            var map = dp2Map.GetImageRect();
            // The DP2 page must be shown before the wheel and mouse input, or its map would not
            // react.
            Assert.True(map.gameObject.activeInHierarchy);

            var cursor = OnScreen(map, new Vector2(100, 50));
            EngineHost.SetMousePosition(cursor);
            for (int i = 0; i < 4; i++)  // wheel 1 a frame for 4 frames: +1 × 0.1 × 0.5 each, zoom 1.2
            {
                EngineHost.SetScroll(new Vector2(0, 1));
                EngineHost.RunFrames(1);
            }
            Assert.Equal(552.7f * 1.2f, map.rect.width * map.localScale.x, 1);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(map, cursor, mode2DCamera, out var underCursor);
            // After a 1.2× zoom, the point under the cursor in the map's own coordinates is 1.2
            // times (100, 50). The content first under the cursor stays under it, so the zoom is
            // about the cursor.
            Assert.Equal(new Vector2(100, 50) * 1.2f, underCursor, new Vector2Comparer(0.5f));

            var start = (Vector2)map.localPosition;
            // Space is held for a frame before the button goes down, so the press starts a pan.
            // The button is held for two frames before the move. On the camera canvas one unit is
            // one pixel, so the map moves by exactly (-30, 20).
            EngineHost.SetKey(KeyCode.Space, true);
            EngineHost.RunFrames(1);
            EngineHost.SetMouseButton(0, true);
            EngineHost.RunFrames(2);
            EngineHost.SetMousePosition(cursor + new Vector2(-30, 20));
            EngineHost.RunFrames(1);
            EngineHost.SetMouseButton(0, false);
            EngineHost.SetKey(KeyCode.Space, false);
            EngineHost.RunFrames(1);
            Assert.Equal(start + new Vector2(-30, 20), (Vector2)map.localPosition, new Vector2Comparer(0.01f));
        }
    }

    /// <summary>
    /// Compares vectors per component within a tolerance. GetHashCode returns 0 for all vectors,
    /// because no hash can agree with a tolerance-based equality; Equals alone decides.
    /// </summary>
    class Vector2Comparer : System.Collections.Generic.IEqualityComparer<Vector2>
    {
        readonly float tolerance;
        public Vector2Comparer(float tolerance) { this.tolerance = tolerance; }
        public bool Equals(Vector2 a, Vector2 b) => Math.Abs(a.x - b.x) <= tolerance && Math.Abs(a.y - b.y) <= tolerance;
        public int GetHashCode(Vector2 v) => 0;
    }
}
