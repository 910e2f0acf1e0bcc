/*
 * Exercises the DP pages of the app inside a built Unity scene. Builder helpers create UI objects
 * with TestScene.UI and fill each component's private serialized fields by name with
 * TestScene.Set. The root stays inactive while this happens, so the components' Awake and OnEnable
 * run only after every reference is in place. Each test loads a fresh scene through
 * TestScene.Load, or through Reload once settings are changed, then drives it with clicks, typed
 * text and file-dialog answers queued in SFB.StandaloneFileBrowser.NextPaths. It advances the
 * engine with EngineHost.RunUntil or RunFrames and checks UI state, written files, PDF pages read
 * back with iTextSharp, and static events counted by handlers that are removed in finally blocks.
 */
using System.IO;
using RentaRa.Scriptables;
using RentaRa.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DpTests
{
    /// <summary>
    /// Builds a ModalBase of type T under the canvas: a 600x400 object with a CanvasGroup, a
    /// 500x300 content child, and a close button inside that child. Every serialized reference is
    /// assigned by field name.
    /// </summary>
    static T Modal<T>(Transform canvas, string name) where T : ModalBase
    {
        var go = TestScene.UI(name, canvas, width: 600, height: 400, components: typeof(CanvasGroup));
        // Deactivated before AddComponent, so the modal's Awake waits until something activates
        // it. Nothing here reactivates it, so the modal starts hidden.
        go.SetActive(false);
        var modal = go.AddComponent<T>();
        var content = TestScene.UI("Content", go.transform, width: 500, height: 300);
        // A default UISettings instance is created in code rather than taken from an asset.
        TestScene.Set(modal, "uISettings", new UISettings());
        TestScene.Set(modal, "canvasGroup", go.GetComponent<CanvasGroup>());
        TestScene.Set(modal, "contentHolder", content.transform);
        // The positional arguments are x 200, y 120, width 40 and height 40, which place the close
        // button in a corner of the content.
        TestScene.Set(modal, "closeButton", TestScene.UI("Close", content.transform, 200, 120, 40, 40, typeof(Image), typeof(Button)).GetComponent<Button>());
        return modal;
    }

    /// <summary>A modal with its header and its message text.</summary>
    static T TextModal<T>(Transform canvas, string name) where T : ModalBase
    {
        // Adds the text parts to the base modal. The info text's own transform also serves as
        // textRect, and the LayoutElement sits on the modal's root object.
        var modal = Modal<T>(canvas, name);
        TestScene.Set(modal, "headerText", TestScene.UI("Header", modal.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        var text = TestScene.UI("Info", modal.transform, components: typeof(TextMeshProUGUI));
        TestScene.Set(modal, "infoText", text.GetComponent<TMP_Text>());
        TestScene.Set(modal, "textRect", text.transform);
        TestScene.Set(modal, "scrollLayoutElement", modal.gameObject.AddComponent<LayoutElement>());
        return modal;
    }

    // The export panel of the DP pages, with its screenshot camera, capture rectangle and page toggles.
    static ExportDPController BuildExport(out Button unique, out Button multiple, out GameObject loading)
    {
        // Each call makes its own canvas, so every scene built here is independent of earlier
        // ones.
        var canvas = TestScene.Canvas();
        var root = TestScene.UI("ExportDP", canvas, width: 1000, height: 800);
        root.SetActive(false);
        var export = root.AddComponent<ExportDPController>();
        // One camera is shared: the export uses it as its screenshot camera, and the UICapture
        // below renders through it as its capture camera.
        var camera = new GameObject("ScreenshotCamera").AddComponent<Camera>();
        TestScene.Set(export, "screenshotCamera", camera);
        var shotCanvas = TestScene.UI("PdfScreenShootCanvas", canvas, width: 1000, height: 800);
        var pdfParent = TestScene.UI("PdfParent", shotCanvas.transform, width: 210, height: 297);
        TestScene.Set(export, "pdfScreenShootCanvas", shotCanvas);
        TestScene.Set(export, "pdfParent", pdfParent);
        // The capture area has the same 210x297 size as pdfParent and every page, which is the
        // width-to-height ratio of an A4 sheet.
        var capture = TestScene.UI("UICapture", pdfParent.transform, width: 210, height: 297).AddComponent<UICapture>();
        TestScene.Set(capture, "captureCamera", camera);
        // The capture output height is fixed at 60 here.
        TestScene.Set(capture, "outputHeight", 60);
        TestScene.Set(export, "uiCapture", capture);
        loading = TestScene.UI("Loading", canvas);
        TestScene.Set(export, "loadingCanvas", loading);
        TestScene.Set(export, "loadingText", TestScene.UI("LoadingText", loading.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        TestScene.Set(export, "cerfaNumberText", TestScene.UI("CerfaNumber", root.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        TestScene.Set(export, "nameInputfield", TestScene.UI("Name", root.transform, components: typeof(TMP_InputField)).GetComponent<TMP_InputField>());
        TestScene.Set(export, "infoBoxModal", TextModal<InfoBoxModal>(canvas, "InfoBox"));
        TestScene.Set(export, "popUp", Modal<ModalBase>(canvas, "ExportPopUp"));
        var pages = TestScene.UI("Pages", canvas, width: 1000, height: 800);
        // Seven page objects are created, each filling the export field of the same name. The
        // names double as field names, so a renamed field makes TestScene.Set fail.
        foreach (var page in new[] { "pdfIntro", "pdf1", "pdf2", "pdf3", "pdf6", "pdf7", "pdf8" })
            TestScene.Set(export, page, TestScene.UI(page, pages.transform, width: 210, height: 297, components: typeof(Image)));
        foreach (var toggle in new[] { "toggleDP1", "toggleDP2", "toggleDP3", "toggleDP6", "toggleDP7", "toggleDP8", "toggleCerfa", "toggleIntroPage" })
        {
            var t = TestScene.UI(toggle, root.transform, components: typeof(Toggle)).GetComponent<Toggle>();
            // Only DP1, DP2 and the intro page start ticked; DP3, DP6, DP7, DP8 and the cerfa are
            // off. The tests rely on this: the combined export expects 3 pages (intro + DP1 +
            // DP2), and the one-per-page export expects DP1.pdf, DP2.pdf and Page1.pdf but no
            // DP3.pdf.
            t.isOn = toggle == "toggleDP1" || toggle == "toggleDP2" || toggle == "toggleIntroPage";
            TestScene.Set(export, toggle, t);
        }
        // An empty array is supplied so the field is set rather than left unassigned.
        TestScene.Set(export, "exporterDpButtons", new Button[0]);
        unique = TestScene.UI("ExportUnique", root.transform, -100, -300, 120, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
        multiple = TestScene.UI("ExportMultiple", root.transform, 100, -300, 120, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
        TestScene.Set(export, "exportUniqueActionButton", unique);
        TestScene.Set(export, "exportMultipleActionButton", multiple);
        // Activation runs the controller's Awake and OnEnable with everything wired.
        root.SetActive(true);
        return export;
    }

    /// <summary>A fresh scene holding the export panel: its two export buttons and its loading screen.</summary>
    static (Button unique, Button multiple, GameObject loading) LoadExport()
    {
        // Plain locals are used because a lambda cannot capture out parameters. TestScene.Load
        // runs the builder, which fills these locals before they are returned as a tuple.
        Button unique = null, multiple = null;
        GameObject loading = null;
        TestScene.Load(() => BuildExport(out unique, out multiple, out loading));
        return (unique, multiple, loading);
    }

    /// <summary>
    /// Opens the PDF with iTextSharp, reads its page count and closes the reader so the file is not
    /// left locked.
    /// </summary>
    static int PageCount(string path)
    {
        var reader = new iTextSharp.text.pdf.PdfReader(path);
        int count = reader.NumberOfPages;
        reader.Close();
        return count;
    }

    // Each page of the file is A4 (595 x 842 pt) and shows one image.
    static void AssertA4PagesWithAnImage(string path, int pages)
    {
        // iTextSharp numbers pages from 1, so the loop runs from 1 to pages inclusive.
        var reader = new iTextSharp.text.pdf.PdfReader(path);
        Assert.Equal(pages, reader.NumberOfPages);
        for (int i = 1; i <= pages; i++)
        {
            var size = reader.GetPageSize(i);
            // 595 x 842 points is the A4 page size the export must produce.
            Assert.Equal(595f, size.Width);
            Assert.Equal(842f, size.Height);
            // Follows the page dictionary to /Resources and then to /XObject, which holds the
            // page's named external objects.
            var xobjects = reader.GetPageN(i).GetAsDict(iTextSharp.text.pdf.PdfName.Resources).GetAsDict(iTextSharp.text.pdf.PdfName.Xobject);
            // GetPdfObject resolves each indirect reference. At least one XObject must be a
            // dictionary whose /Subtype is /Image, meaning the page draws a picture.
            Assert.Contains(xobjects.Keys, key => iTextSharp.text.pdf.PdfName.Image.Equals(((iTextSharp.text.pdf.PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(xobjects.Get(key))).Get(iTextSharp.text.pdf.PdfName.Subtype)));
        }
        reader.Close();
    }

    [Fact]
    public void ExportPdf_CombinedFileHoldsIntroAndTheTickedPages()
    {
        var (unique, _, loading) = LoadExport();
        // The target folder lies under the test data path and is created first, because the folder
        // dialog only returns a path.
        string folder = Path.Combine(TestScene.DataPath, "export");
        Directory.CreateDirectory(folder);
        string final = Path.Combine(folder, "Declaration de travaux.pdf");

        // The queued path answers the folder dialog the export opens, as though the user had
        // picked this folder.
        SFB.StandaloneFileBrowser.NextPaths = new[] { folder };
        TestScene.Click(unique.gameObject);
        // The wait ends only when the file exists and the loading screen is hidden again, so the
        // export has finished rather than merely started writing.
        EngineHost.RunUntil(() => File.Exists(final) && !loading.activeSelf, 2000);

        // Three pages: the intro plus the ticked DP1 and DP2, each A4 and carrying an image.
        AssertA4PagesWithAnImage(final, 3);
        // Page1.pdf and DP.pdf do appear in the other export tests. Here they must be gone once
        // the combined file exists.
        Assert.False(File.Exists(Path.Combine(folder, "Page1.pdf")));
        Assert.False(File.Exists(Path.Combine(folder, "DP.pdf")));
    }

    [Fact]
    public void ExportPdf_NameWithASlashThatCannotBeWrittenIsReportedAndKeepsThePages()
    {
        var (unique, _, _) = LoadExport();
        string folder = Path.Combine(TestScene.DataPath, "export");
        Directory.CreateDirectory(folder);
        // The export buttons sit directly under the export root, so their parent is where the
        // "Name" input was created.
        unique.transform.parent.Find("Name").GetComponent<TMP_InputField>().text = "Dupont/Durand";
        // Two levels up from the button is the canvas, where the info box modal lives.
        var info = unique.transform.parent.parent.Find("InfoBox/Info").GetComponent<TMP_Text>();

        SFB.StandaloneFileBrowser.NextPaths = new[] { folder };
        TestScene.Click(unique.gameObject);
        // RunUntil returns whether its condition became true, so a message that never appears
        // fails here instead of hanging.
        Assert.True(EngineHost.RunUntil(() => !string.IsNullOrEmpty(info.text), 2000));

        // The info box must show the PDF generation error message exactly.
        Assert.Equal("Erreur lors de la génération du PDF", info.text);
        // The failure comes after the pages were combined. DP.pdf stays in the folder with two A4
        // image pages, while the final file is not there to check.
        AssertA4PagesWithAnImage(Path.Combine(folder, "DP.pdf"), 2);
    }

    [Fact]
    public void ExportPdf_OnePerPageWritesEachTickedPage()
    {
        // Only the one-per-page export button is used here.
        var (_, multiple, _) = LoadExport();
        string folder = Path.Combine(TestScene.DataPath, "export");
        Directory.CreateDirectory(folder);

        SFB.StandaloneFileBrowser.NextPaths = new[] { folder };
        TestScene.Click(multiple.gameObject);
        // The wait stops once DP2.pdf exists. The five extra frames let the other files finish
        // before they are read.
        EngineHost.RunUntil(() => File.Exists(Path.Combine(folder, "DP2.pdf")), 2000);
        EngineHost.RunFrames(5);

        AssertA4PagesWithAnImage(Path.Combine(folder, "DP1.pdf"), 1);
        AssertA4PagesWithAnImage(Path.Combine(folder, "DP2.pdf"), 1);
        // The ticked intro page is written as Page1.pdf.
        AssertA4PagesWithAnImage(Path.Combine(folder, "Page1.pdf"), 1);
        // DP3 is not ticked, so no file is written for it.
        Assert.False(File.Exists(Path.Combine(folder, "DP3.pdf")));
    }

    [Fact]
    public void ExportPdf_CancelledFolderDialogWritesNothing()
    {
        var (unique, _, loading) = LoadExport();

        // A null queue makes the folder dialog return nothing, which is how a cancel is simulated.
        SFB.StandaloneFileBrowser.NextPaths = null;
        TestScene.Click(unique.gameObject);
        EngineHost.RunFrames(10);

        // After a cancel the loading screen must not be left on.
        Assert.False(loading.activeSelf);
        Assert.Empty(Directory.GetFiles(TestScene.DataPath, "*.pdf"));
        // The Exists check comes first because GetFiles throws when the folder is missing. Only
        // the top level of each folder is searched.
        Assert.False(Directory.Exists(Application.persistentDataPath) && Directory.GetFiles(Application.persistentDataPath, "*.pdf").Length > 0);
    }

    [Fact]
    public void Downloads_PoolDataAndCerfaFetchedFromTheFirstMirrorThatAnswers()
    {
        // The local server is disposed when the using block ends, even if an assertion fails.
        using (TestScene.StartServer(out string url))
        {
            // An empty scene is loaded first so the settings below can be written. Reload then
            // creates the settings loader and download manager, which read them on start.
            TestScene.Load(() => { });
            // Pool data: the primary URL points to a missing file and the mirror to a real one, so
            // the mirror must be used.
            TestScene.SetSetting("Downloads.PoolDataUrl", url + "/data/missing.csv");
            TestScene.SetSetting("Downloads.PoolDataMirrorUrl", url + "/data/pooldata.csv");
            // Cerfa PDF: the primary answers and the mirror is missing, so the first source must
            // win without trying the second.
            TestScene.SetSetting("Downloads.CerfaPdfUrl", url + "/data/cerfa.pdf");
            TestScene.SetSetting("Downloads.CerfaPdfMirrorUrl", url + "/data/missing.pdf");
            // Cerfa number: the primary answers, and the mirror points to a missing file.
            TestScene.SetSetting("Downloads.CerfaNumberUrl", url + "/data/cerfa_number.csv");
            TestScene.SetSetting("Downloads.CerfaNumberMirrorUrl", url + "/data/missing.csv");
            ExportDpDownloadManager downloads = null;
            TestScene.Reload(() =>
            {
                // AppSettingsLoader is created before the download manager inside the same reload.
                new GameObject("AppSettings").AddComponent<RentaRa.Managers.AppSettingsLoader>();
                downloads = new GameObject("Downloads").AddComponent<ExportDpDownloadManager>();
            });
            // Downloaded files land in Application.persistentDataPath under their own names.
            string cerfaNumber = Path.Combine(Application.persistentDataPath, "cerfa_number.csv");

            string cerfa = Path.Combine(Application.persistentDataPath, "cerfa.pdf");
            // The short sleep in each check gives the background downloads real time. The number
            // file must also be non-empty, so a file that was created but not yet filled does not
            // count.
            Assert.True(EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(2); return File.Exists(cerfa) && File.Exists(cerfaNumber) && new FileInfo(cerfaNumber).Length > 0 && downloads.GetPoolDownloadedData() != "" && downloads.CheckCerfaDownloadedData(); }, 2000));
            // a call made before the flag was set started one more download of the same file: let it end
            EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(2); return false; }, 25);

            // The downloaded pool CSV must begin with its header and first row, with "\n" line
            // endings.
            Assert.StartsWith("name,length,width,depth\nPiscine Rectangulaire 8x4,8.00,4.00,1.50", downloads.GetPoolDownloadedData());
            // The cerfa PDF is read back with iTextSharp and must have 2 pages.
            Assert.Equal(2, PageCount(cerfa));
            // Trim drops any trailing newline before the cerfa number line is compared.
            Assert.Equal("cerfa 13703*08,DP maison individuelle", File.ReadAllText(cerfaNumber).Trim());
        }
    }

    [Fact]
    public void CerfaViewer_PagesWrapZoomIsClampedAndQuitHidesThePanel()
    {
        RentaRa.Mode2d.CerfaPanel panel = null;
        var pages = new System.Collections.Generic.List<GameObject>();
        Button left = null, zoomIn = null, zoomOut = null, quit = null;
        RawImage pdf = null;
        TestScene.Load(() =>
        {
            var canvas = TestScene.Canvas();
            var go = TestScene.UI("CerfaPanel", canvas, width: 1000, height: 800, components: typeof(CanvasGroup));
            go.SetActive(false);
            panel = go.AddComponent<RentaRa.Mode2d.CerfaPanel>();
            TestScene.Set(panel, "canvasGroup", go.GetComponent<CanvasGroup>());
            // Three 400x560 pages are created, and only the first starts active.
            for (int i = 0; i < 3; i++)
            {
                var page = TestScene.UI("Page" + i, go.transform, width: 400, height: 560);
                page.SetActive(i == 0);
                pages.Add(page);
            }
            TestScene.Set(panel, "pages", pages);
            // The pdf RawImage also starts at 400x560, which is the zoom baseline checked below.
            pdf = TestScene.UI("Pdf", go.transform, width: 400, height: 560, components: typeof(RawImage)).GetComponent<RawImage>();
            TestScene.Set(panel, "pdf", pdf);
            // Local factory for the panel's buttons: all sit at y 350 with a 60x40 size, and only
            // x differs.
            Button Make(string name, float x) => TestScene.UI(name, go.transform, x, 350, 60, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
            TestScene.Set(panel, "quitButton", quit = Make("Quit", 450));
            TestScene.Set(panel, "leftButton", left = Make("Left", -450));
            // The right button is wired but never clicked.
            TestScene.Set(panel, "rightButton", Make("Right", -350));
            TestScene.Set(panel, "zoomInButton", zoomIn = Make("ZoomIn", 250));
            TestScene.Set(panel, "zoomOutButton", zoomOut = Make("ZoomOut", 150));
            go.SetActive(true);
        });

        // Going left from the first page wraps to the last: page 0 becomes page 2 out of three.
        TestScene.Click(left.gameObject);
        Assert.True(pages[2].activeSelf);
        Assert.False(pages[0].activeSelf);

        TestScene.Click(zoomIn.gameObject);
        // One zoom-in step scales 400x560 to 420x588, a factor of 1.05 on both sides.
        Assert.Equal(new Vector2(420, 588), pdf.rectTransform.sizeDelta);
        TestScene.Click(zoomOut.gameObject);
        TestScene.Click(zoomOut.gameObject);
        // The first zoom-out returns to 400x560, and the second leaves it there, so zoom cannot go
        // below the starting size.
        Assert.Equal(new Vector2(400, 560), pdf.rectTransform.sizeDelta);

        TestScene.Click(quit.gameObject);
        // Sixty frames are run after quit before the check, so the hide does not have to finish in
        // the click's own frame.
        EngineHost.RunFrames(60);
        Assert.False(panel.gameObject.activeSelf);
    }

    [Fact]
    public void PreparePdf_PagesGetTheBlankDpCanvasAtThreeTimesTheirSize()
    {
        var images = new System.Collections.Generic.Dictionary<string, RawImage>();
        TestScene.Load(() =>
        {
            var canvas = TestScene.Canvas();
            var go = TestScene.UI("PreparePDF", canvas, width: 1000, height: 800);
            go.SetActive(false);
            var prepare = go.AddComponent<PreparePDF>();
            // Eight RawImages are created, each filling the PreparePDF field of the same name.
            foreach (var field in new[] { "introPage", "pdf", "pdf1", "pdf2", "pdf3", "pdf6", "pdf7", "pdf8" })
            {
                images[field] = TestScene.UI(field, go.transform, width: 210, height: 297, components: typeof(RawImage)).GetComponent<RawImage>();
                TestScene.Set(prepare, field, images[field]);
            }
            go.SetActive(true);
        });

        foreach (var image in images.Values)
        {
            // 630 x 891 is 3 x 210 by 3 x 297.
            Assert.Equal(630, image.texture.width);
            Assert.Equal(891, image.texture.height);
        }
        // pdf1 and pdf8 share one texture instance, while the intro page gets its own.
        Assert.Same(images["pdf1"].texture, images["pdf8"].texture);
        Assert.NotSame(images["pdf1"].texture, images["introPage"].texture);
    }

    // The DP project's save/load controller above its parts (here the logo text part), with the "new DP" button and its Yes/No modal.
    static SaveLoadDataController BuildSaveLoad(out Button newDp, out YesNoModal modal, out InputField logo, out Mode2D mode2D)
    {
        // Mode2D is created at the scene root, outside the Mode2DPages root.
        var canvas = TestScene.Canvas();
        mode2D = new GameObject("Mode2D").AddComponent<Mode2D>();
        // The Yes/No modal is a TextModal, so it has a header and info text, plus Yes and No
        // buttons placed under the modal itself.
        modal = TextModal<YesNoModal>(canvas, "YesNo");
        TestScene.Set(modal, "yesButton", TestScene.UI("Yes", modal.transform, -100, -150, 80, 40, typeof(Image), typeof(Button)).GetComponent<Button>());
        TestScene.Set(modal, "noButton", TestScene.UI("No", modal.transform, 100, -150, 80, 40, typeof(Image), typeof(Button)).GetComponent<Button>());
        var root = TestScene.UI("Mode2DPages", canvas, width: 1000, height: 800);
        // Kept inactive so SaveLoadDataController and LogoInfo wake up with their fields set.
        root.SetActive(false);
        var controller = root.AddComponent<SaveLoadDataController>();
        newDp = TestScene.UI("NewDp", root.transform, -400, 350, 100, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
        TestScene.Set(controller, "newDpButton", newDp);
        TestScene.Set(controller, "yesNoModal", modal);
        var logoInfo = TestScene.UI("LogoInfo", root.transform, 0, 0, 300, 40);
        // The logo input is a legacy InputField (not TMP), held by the LogoInfo component on its
        // parent.
        logo = TestScene.UI("LogoInput", logoInfo.transform, 0, 0, 300, 40, typeof(Image), typeof(InputField)).GetComponent<InputField>();
        TestScene.Set(logoInfo.AddComponent<LogoInfo>(), "logoIF", logo);
        root.SetActive(true);
        return controller;
    }

    /// <summary>A fresh scene holding the save/load controller, with "Piscine Dupont" typed as the logo text.</summary>
    static (Button newDp, YesNoModal modal, InputField logo, Mode2D mode2D) LoadSaveLoad()
    {
        Button newDp = null;
        YesNoModal modal = null;
        InputField logo = null;
        Mode2D mode2D = null;
        TestScene.Load(() => BuildSaveLoad(out newDp, out modal, out logo, out mode2D));
        // The text is set after the scene is loaded, so the tests start from a non-empty logo
        // text.
        logo.text = "Piscine Dupont";
        return (newDp, modal, logo, mode2D);
    }

    [Fact]
    public void NewDp_YesClearsThePartsAndDeletesTheAutoSave()
    {
        var (newDp, modal, logo, _) = LoadSaveLoad();
        // The auto-save path is built by string concatenation with "/" under persistentDataPath.
        string autoSave = Application.persistentDataPath + "/AutoSaveDP.cubdp";
        // Any content works; the test only checks whether the file exists.
        File.WriteAllBytes(autoSave, new byte[] { 1, 2, 3 });
        int cleared = 0;
        System.Action onClear = () => cleared++;
        // OnClearData is a static event, so the handler is removed in finally to stop it from
        // counting clears in other tests.
        SaveLoadDataController.OnClearData += onClear;
        try
        {
            TestScene.Click(newDp.gameObject);
            EngineHost.RunFrames(30);
            Assert.True(modal.gameObject.activeSelf);
            // Clicking "new DP" only opens the confirmation; the auto-save file must survive until
            // Yes is pressed.
            Assert.True(File.Exists(autoSave));

            // The Yes button is found by its name under the modal.
            TestScene.Click(modal.transform.Find("Yes").gameObject);
            EngineHost.RunFrames(30);

            Assert.False(File.Exists(autoSave));
            Assert.Equal("", logo.text);
            // LogoInfo.GetLogoInfo is static, and it must be empty as well as the input field.
            Assert.Equal("", LogoInfo.GetLogoInfo());
            // The clear event is raised exactly once per confirmation.
            Assert.Equal(1, cleared);
        }
        finally { SaveLoadDataController.OnClearData -= onClear; }
    }

    [Fact]
    public void OpenMode2D_WithoutAutoSaveLoadsNothing()
    {
        var (_, _, logo, mode2D) = LoadSaveLoad();
        int loaded = 0;
        System.Action onLoad = () => loaded++;
        SaveLoadDataController.OnLoadData += onLoad;
        try
        {
            // OpenMode2D is called directly, not through a button.
            mode2D.OpenMode2D();
            EngineHost.RunFrames(5);

            Assert.True(mode2D.Mode2DState);
            // No auto-save file is written in this test, so OnLoadData must not fire and the logo
            // text keeps its typed value.
            Assert.Equal(0, loaded);
            Assert.Equal("Piscine Dupont", logo.text);
        }
        finally { SaveLoadDataController.OnLoadData -= onLoad; }
    }

    // The DP project's parts for a round trip: the logo (LaodPhoto, Tab_DP), the logo text, the geolocation panel,
    // and the DP8 tab with its picture, bottom text, floating texts and two extra pages.
    class DpScene
    {
        public SaveLoadDataController Controller;
        public Button NewDp, Yes, ChangeLogo, ChangeDp8, AddText, ChangePage2;
        public InputField LogoText;
        public TMP_InputField PostalCode, Section, Number, BottomIF, MovingIF;
        public TMP_Dropdown Town, Dp1View, Dp2Scale;
        public RawImage Dp8Image, Page2Image, Page3Image;
        /// <summary>
        /// Both arrays hold three entries indexed by page: index 0 is page 1 and index 2 is page 3.
        /// </summary>
        public TMP_Text[] BottomTexts;
        public RectTransform[] SpawnParents;
        public Toggle Page2Toggle;
        /// <summary>
        /// The one texture every DP8 page image starts with; after a clear the tests expect this
        /// same instance back.
        /// </summary>
        public Texture DefaultTexture;
    }

    /// <summary>
    /// Creates a UI object with the given component types and returns its component of type T.
    /// </summary>
    static T Part<T>(Transform parent, string name, params System.Type[] types) where T : Component
        => TestScene.UI(name, parent, components: types).GetComponent<T>();

    /// <summary>
    /// A button with an Image, at 80x30, placed at the given x and y.
    /// </summary>
    static Button ButtonAt(Transform parent, string name, float x, float y)
        => TestScene.UI(name, parent, x, y, 80, 30, typeof(Image), typeof(Button)).GetComponent<Button>();

    // The logo and page pictures (LaodPhoto) with the pages and logo refresher (Tab_DP), above the montage's photo and camera.
    static LaodPhoto BuildLoadPhoto(Transform canvas, Transform root, out GameObject pages)
    {
        // Sets up the game manager scene objects that the montage tests also use.
        MontageTests.BuildGameManager();
        new GameObject("Light", typeof(LightConfiguration));
        // the montage's photo and camera, which the DP6/DP7 pictures start from
        var background = TestScene.UI("backgroundImage", new GameObject("Background", typeof(RectTransform), typeof(Canvas)).transform, 0, 0, 1920, 1080, typeof(RawImage), typeof(BgImgManager));
        // A 64x48 texture marks the montage photo, which the logo test later finds again in
        // imageWithoutPool and originalImageDP7.
        background.GetComponent<RawImage>().texture = new Texture2D(64, 48);
        var montageCamera = new GameObject("MontageCamera").AddComponent<Camera>();
        // An inactive holder: objects under it never run and only serve as templates for pdfList.
        var prefabs = new GameObject("PagePrefabs");
        prefabs.SetActive(false);
        // pages and logo pictures
        pages = TestScene.UI("Pages", root.transform, 300, 0, 800, 800);
        var tabDp = pages.AddComponent<Tab_DP>();
        // 630x891 is three times the 210x297 page size, as PreparePDF uses.
        var pdfContainer = TestScene.UI("PdfContainer", pages.transform, 0, 0, 630, 891);
        TestScene.Set(tabDp, "pdfContainer", pdfContainer);
        TestScene.Set(tabDp, "pdfList", new System.Collections.Generic.List<GameObject> { TestScene.UI("Pdf0", prefabs.transform), TestScene.UI("Pdf1", prefabs.transform) });
        TestScene.Set(tabDp, "logoImages", new System.Collections.Generic.List<SetLogoImage>());
        var photo = TestScene.UI("LoadPhoto", root.transform, -600, 0, 200, 200).AddComponent<LaodPhoto>();
        TestScene.Set(photo, "changeLogoButton", ButtonAt(photo.transform, "ChangeLogo", 0, 80));
        TestScene.Set(photo, "deleteLogoButton", ButtonAt(photo.transform, "DeleteLogo", 0, 40));
        // Five RawImages are created, each filling the LaodPhoto field of the same name.
        foreach (var field in new[] { "imageWithoutPool", "imageWithPool", "originalImageDP7", "logoMini", "pdf" })
            TestScene.Set(photo, field, Part<RawImage>(photo.transform, field, typeof(RawImage)));
        foreach (var field in new[] { "imageWithoutPoolSizeRefrence", "imageWithPoolSizeRefrence", "imageSizeRefRectDP7" })
            TestScene.Set(photo, field, (RectTransform)TestScene.UI(field, photo.transform).transform);
        TestScene.Set(photo, "logo", TestScene.UI("Logo", photo.transform, 0, 0, 120, 60, typeof(RawImage)));
        // The start logo and its mini copy are both 4x2. Tests check width 4 after a "new DP"
        // clear and after deleting the logo.
        TestScene.Set(photo, "startLogoTexture2D", new Texture2D(4, 2));
        TestScene.Set(photo, "startLogoMiniTexture2D", new Texture2D(4, 2));
        // The default texture is 4x3, which keeps it distinct from the 4x2 start logos.
        TestScene.Set(photo, "defaultTexture", new Texture2D(4, 3));
        var texSource = photo.gameObject.AddComponent<TextureSource>();
        TestScene.Set(texSource, "montageCamera", montageCamera);
        TestScene.Set(photo, "texSource", texSource);
        // Two 21x29 page images are handed to LaodPhoto as the list of pictures it replaces.
        var pdfImages = new System.Collections.Generic.List<RawImage> { Part<RawImage>(pages.transform, "Pdf1Image", typeof(RawImage)), Part<RawImage>(pages.transform, "Pdf2Image", typeof(RawImage)) };
        foreach (var page in pdfImages)
            page.texture = new Texture2D(21, 29);
        TestScene.Set(photo, "listPDFToRepalce", pdfImages);
        TestScene.Set(photo, "imagesToSaveLoadArray", new RawImage[0]);
        TestScene.Set(photo, "tab_DP", tabDp);
        return photo;
    }

    /// <summary>
    /// Builds the whole DP project for the round-trip tests: the controller, logo text, LaodPhoto,
    /// geolocation view, and the DP8 tab with its floating texts and two extra pages. All of it
    /// sits under one root that is activated at the end.
    /// </summary>
    static DpScene BuildDpProject()
    {
        var d = new DpScene();
        // The settings loader is added through the constructor's component list; it is not kept in
        // a variable.
        new GameObject("AppSettings", typeof(RentaRa.Managers.AppSettingsLoader));
        var canvas = TestScene.Canvas();
        new GameObject("Mode2D").AddComponent<Mode2D>();
        new GameObject("DataContainer").AddComponent<DataContainer>();
        // the DP2 tab and geolocation singletons every floating text reads its scale from
        var dp2 = new GameObject("Tab_DP2");
        // The object is inactive while the component is added and disabled. Reactivating it runs
        // Awake only, because a disabled component gets no OnEnable, Start or Update.
        dp2.SetActive(false);
        dp2.AddComponent<Tab_DP2>().enabled = false;
        dp2.SetActive(true);
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        var root = TestScene.UI("Mode2DPages", canvas, width: 1600, height: 900);
        root.SetActive(false);
        d.Controller = root.AddComponent<SaveLoadDataController>();
        // The button is created, stored in the scene record and set on the controller in one
        // expression.
        TestScene.Set(d.Controller, "newDpButton", d.NewDp = ButtonAt(root.transform, "NewDp", -700, 420));

        // logo text
        var logoInfo = TestScene.UI("LogoInfo", root.transform, -600, 380, 200, 30);
        d.LogoText = TestScene.UI("LogoInput", logoInfo.transform, 0, 0, 200, 30, typeof(Image), typeof(InputField)).GetComponent<InputField>();
        TestScene.Set(logoInfo.AddComponent<LogoInfo>(), "logoIF", d.LogoText);

        // The pages container from BuildLoadPhoto also becomes the parent of the Pdf8 page below.
        var photo = BuildLoadPhoto(canvas, root.transform, out var pages);
        d.ChangeLogo = photo.transform.Find("ChangeLogo").GetComponent<Button>();

        // geolocation inputs
        var geo = TestScene.UI("GeoLocation", root.transform, -300, 0, 400, 600);
        var view = geo.AddComponent<RentaRa.Mode2d.GeoLocation.GeoLocationView>();
        // Local helper that creates a part under the geolocation view and assigns it to the view
        // field of the same name, so each name must match a field.
        T Geo<T>(string field, params System.Type[] types) where T : Component
        {
            var c = Part<T>(geo.transform, field, types);
            TestScene.Set(view, field, c);
            return c;
        }
        Geo<TMP_Text>("headerText", typeof(TextMeshProUGUI));
        Geo<RectTransform>("mapRect");
        Geo<Button>("searchButton", typeof(Image), typeof(Button));
        d.PostalCode = Geo<TMP_InputField>("postalCodeInput", typeof(TMP_InputField));
        d.Town = Geo<TMP_Dropdown>("townDropDown", typeof(TMP_Dropdown));
        d.Section = Geo<TMP_InputField>("parcelSectionInput", typeof(TMP_InputField));
        d.Number = Geo<TMP_InputField>("parcelNumberInput", typeof(TMP_InputField));
        // Each of the four map controllers gets its own 400x300 container, with a RawImage child
        // that serves as both mapRect and rawImage.
        foreach (var field in new[] { "mainMenuGeoControllerDp1", "mainMenuGeoControllerDp2", "dp1GeoMapUiController", "dp2GeoMapUiController" })
        {
            var container = TestScene.UI(field, geo.transform, 0, 0, 400, 300, typeof(RentaRa.Mode2d.GeoLocation.GeoMapUiController));
            var image = TestScene.UI("Map", container.transform, 0, 0, 400, 300, typeof(RawImage));
            var map = container.GetComponent<RentaRa.Mode2d.GeoLocation.GeoMapUiController>();
            TestScene.Set(map, "mapContainer", (RectTransform)container.transform);
            TestScene.Set(map, "mapRect", (RectTransform)image.transform);
            TestScene.Set(map, "rawImage", image.GetComponent<RawImage>());
            TestScene.Set(view, field, map);
        }
        // The loading indicator is a plain object; its slider and text are separate fields.
        TestScene.Set(view, "loadingIndicator", TestScene.UI("Loading", geo.transform));
        Geo<Slider>("loadingSlider", typeof(Slider));
        Geo<TMP_Text>("loadingText", typeof(TextMeshProUGUI));
        Geo<TMP_Dropdown>("dp1ScaleDropdown", typeof(TMP_Dropdown));
        d.Dp1View = Geo<TMP_Dropdown>("dp1ViewDropdown", typeof(TMP_Dropdown));
        Geo<Button>("seeDp1Button", typeof(Button));
        TestScene.Set(view, "selectedDp1Indicator", TestScene.UI("Dp1Selected", geo.transform));
        d.Dp2Scale = Geo<TMP_Dropdown>("dp2ScaleDropdown", typeof(TMP_Dropdown));
        Geo<TMP_Dropdown>("dp2ViewDropdown", typeof(TMP_Dropdown));
        Geo<Button>("seeDp2Button", typeof(Button));
        TestScene.Set(view, "selectedDp2Indicator", TestScene.UI("Dp2Selected", geo.transform));

        // DP8 page: picture, bottom text and floating texts on page 1 and the two extra pages
        d.DefaultTexture = new Texture2D(8, 8);
        // The DP8 page is 630x891, matching the page size used elsewhere.
        var pdf8 = TestScene.UI("Pdf8", pages.transform, 0, 0, 630, 891);
        var holders = pdf8.AddComponent<PdfAdditionalPagesHolder>();
        TestScene.Set(holders, "defaultTexture", (Texture2D)d.DefaultTexture);
        d.SpawnParents = new RectTransform[3];
        d.BottomTexts = new TMP_Text[3];
        var pageImages = new RawImage[3];
        for (int i = 0; i < 3; i++)
        {
            // Pages 1 to 3 each get a picture, a "Texts" parent for floating texts and a bottom
            // text. Index i is page i + 1.
            var holder = TestScene.UI("Page" + (i + 1), pdf8.transform, 0, 0, 630, 891);
            pageImages[i] = TestScene.UI("Image", holder.transform, 0, 100, 500, 400, typeof(RawImage)).GetComponent<RawImage>();
            // Every picture starts on the shared default texture. This is how the round trip tells
            // a loaded picture (30 or 16 wide) from an untouched one (8 wide).
            pageImages[i].texture = d.DefaultTexture;
            d.SpawnParents[i] = (RectTransform)TestScene.UI("Texts", holder.transform, 0, 0, 630, 891).transform;
            d.BottomTexts[i] = Part<TMP_Text>(holder.transform, "BottomText", typeof(TextMeshProUGUI));
            TestScene.Set(holders, "page" + (i + 1) + "Holder", holder);
            // Only page 1 starts visible.
            holder.SetActive(i == 0);
        }
        // page2Image and page3Image are public fields, so they are assigned directly rather than
        // through TestScene.Set.
        holders.page2Image = d.Page2Image = pageImages[1];
        holders.page3Image = d.Page3Image = pageImages[2];
        d.Dp8Image = pageImages[0];

        var dp8Tab = TestScene.UI("Tab_DP8", root.transform, 0, 300, 300, 200);
        var tab8 = dp8Tab.AddComponent<Tab_DP8>();
        TestScene.Set(tab8, "loadPhoto", photo);
        TestScene.Set(tab8, "changeImageButton", d.ChangeDp8 = ButtonAt(dp8Tab.transform, "ChangeImage", -100, 80));
        TestScene.Set(tab8, "rawImage", d.Dp8Image);
        TestScene.Set(tab8, "defaultTexture", d.DefaultTexture);
        TestScene.Set(tab8, "sizeRefrenceRect", (RectTransform)TestScene.UI("SizeRef", dp8Tab.transform, 0, 0, 500, 400).transform);
        var viewPage1 = ButtonAt(dp8Tab.transform, "ViewPage1", -100, 40);
        TestScene.Set(tab8, "viewPage1", viewPage1);

        var texts = dp8Tab.AddComponent<RentaRa.Mode2d.SectionTextInputHolder>();
        TestScene.Set(texts, "addMovingTextButton", d.AddText = ButtonAt(dp8Tab.transform, "AddText", 0, 80));
        TestScene.Set(texts, "movingTextIF", d.MovingIF = Part<TMP_InputField>(dp8Tab.transform, "MovingText", typeof(TMP_InputField)));
        TestScene.Set(texts, "bottomIF", d.BottomIF = Part<TMP_InputField>(dp8Tab.transform, "BottomInput", typeof(TMP_InputField)));
        // The text holder gets the whole three-page arrays, so text added while page N is shown
        // goes to entry N - 1.
        TestScene.Set(texts, "spawnParent", d.SpawnParents);
        TestScene.Set(texts, "bottomText", d.BottomTexts);
        TestScene.Set(texts, "floatingTextInputHolder", (RectTransform)TestScene.UI("FloatingInput", dp8Tab.transform, 100, 0, 100, 40).transform);
        TestScene.Set(texts, "addButtonFlash", TestScene.UI("Flash", dp8Tab.transform));
        TestScene.Set(texts, "selectIndicator", TestScene.UI("Selected", dp8Tab.transform));
        TestScene.Set(texts, "mouseIconImage", Part<Image>(canvas, "MouseIcon", typeof(Image)));
        // The floating-text template sits under the inactive Prefabs object, so it never runs
        // itself.
        var prefab = TestScene.UI("FloatingText", prefabs.transform, 0, 0, 120, 40, typeof(Image), typeof(TMP_InputField));
        var textRect = prefab.AddComponent<RentaRa.Mode2d.ReSizableInputTextRect>();
        var input = prefab.GetComponent<TMP_InputField>();
        input.textComponent = Part<TMP_Text>(prefab.transform, "Text", typeof(TextMeshProUGUI));
        TestScene.Set(textRect, "rectTransform", (RectTransform)prefab.transform);
        TestScene.Set(textRect, "inputField", input);
        var handles = TestScene.UI("Handles", prefab.transform);
        TestScene.Set(textRect, "handlesHolders", handles);
        // Four corner EventTriggers are created under the handles object, each assigned to the
        // field of its corner's name.
        foreach (var corner in new[] { "topLeft", "topRight", "bottomLeft", "bottomRight" })
            TestScene.Set(textRect, corner, TestScene.UI(corner, handles.transform, components: typeof(UnityEngine.EventSystems.EventTrigger)).GetComponent<UnityEngine.EventSystems.EventTrigger>());
        TestScene.Set(textRect, "deleteButton", ButtonAt(handles.transform, "Delete", 60, 20));
        TestScene.Set(textRect, "switchColorButton", ButtonAt(handles.transform, "SwitchColor", -60, 20));
        TestScene.Set(texts, "reSizableInputTextRectPrefab", textRect);

        var extra = dp8Tab.AddComponent<Tab_DpAdditionalPage>();
        TestScene.Set(extra, "loadPhoto", photo);
        TestScene.Set(extra, "sizeRefrenceRect", (RectTransform)TestScene.UI("PageSizeRef", dp8Tab.transform, 0, 0, 500, 400).transform);
        TestScene.Set(extra, "pdfAdditionalPagesHolder", holders);
        TestScene.Set(extra, "sectionTextInputHolder", texts);
        TestScene.Set(extra, "viewPageButton1", viewPage1);
        TestScene.Set(extra, "selectedFirstPageIndicator", TestScene.UI("Page1Selected", dp8Tab.transform));
        // The loop covers pages 2 and 3 only; page 1 has no toggle. Both toggles start off.
        for (int i = 2; i <= 3; i++)
        {
            var toggle = Part<Toggle>(dp8Tab.transform, "Page" + i + "Toggle", typeof(Toggle));
            toggle.isOn = false;
            if (i == 2) d.Page2Toggle = toggle;
            TestScene.Set(extra, "additionalPageToggle" + i, toggle);
            // x is 100 * i - 100, so the change buttons for pages 2 and 3 sit at x 100 and 200.
            var change = ButtonAt(dp8Tab.transform, "ChangePhoto" + i, 100 * i - 100, -80);
            if (i == 2) d.ChangePage2 = change;
            TestScene.Set(extra, "changePhotoButton" + i, change);
            // Each view button carries a CanvasGroup; the extra-pages test reads its alpha to
            // check the button is dimmed.
            var viewButton = TestScene.UI("ViewPage" + i, dp8Tab.transform, 100 * i - 100, 40, 80, 30, typeof(Image), typeof(Button), typeof(CanvasGroup));
            TestScene.Set(extra, "viewPageButton" + i, viewButton.GetComponent<Button>());
            TestScene.Set(extra, "cvPageButton" + i, viewButton.GetComponent<CanvasGroup>());
            TestScene.Set(extra, i == 2 ? "selectedSecondPageIndicator" : "selectedThirdPageIndicator", TestScene.UI("Page" + i + "Selected", dp8Tab.transform));
            // Page i's bottom text and text holder are entry i - 1 of the shared arrays, the same
            // objects the text holder uses.
            TestScene.Set(extra, "bottomTextPage" + i, d.BottomTexts[i - 1]);
            TestScene.Set(extra, "floatingTextHolderPage" + i, d.SpawnParents[i - 1]);
        }
        // SaveLoadDp8 is linked to the text holder, the DP8 tab and the extra pages, which are the
        // parts whose state the round trip saves and restores.
        var saveLoad8 = dp8Tab.AddComponent<SaveLoadDp8>();
        TestScene.Set(saveLoad8, "textInputHolder", texts);
        TestScene.Set(saveLoad8, "tab_DP8", tab8);
        TestScene.Set(saveLoad8, "additionalPage", extra);

        // Builds the same parts as TextModal inline, then adds the Yes and No buttons; d.Yes keeps
        // the Yes button for the tests.
        var modal = Modal<YesNoModal>(canvas, "YesNo");
        TestScene.Set(modal, "headerText", Part<TMP_Text>(modal.transform, "Header", typeof(TextMeshProUGUI)));
        var info = TestScene.UI("Info", modal.transform, components: typeof(TextMeshProUGUI));
        TestScene.Set(modal, "infoText", info.GetComponent<TMP_Text>());
        TestScene.Set(modal, "textRect", info.transform);
        TestScene.Set(modal, "scrollLayoutElement", modal.gameObject.AddComponent<LayoutElement>());
        TestScene.Set(modal, "yesButton", d.Yes = ButtonAt(modal.transform, "Yes", -100, -150));
        TestScene.Set(modal, "noButton", ButtonAt(modal.transform, "No", 100, -150));
        TestScene.Set(d.Controller, "yesNoModal", modal);
        root.SetActive(true);
        return d;
    }

    /// <summary>
    /// Writes a width x height PNG of one solid colour under the test data path and returns its
    /// path. The tests use it as the answer to a file dialog.
    /// </summary>
    static string WritePng(string name, int width, int height, Color color)
    {
        // RGBA32 without mipmaps, so the encoded picture has exactly the given size.
        var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
        var pixels = new Color[width * height];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
        tex.SetPixels(pixels);
        tex.Apply();
        string path = Path.Combine(TestScene.DataPath, name);
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    /// <summary>
    /// Loads an empty scene, starts the local server and points the geocoding, orthophoto and
    /// cadastre URLs at it. It then reloads with the DP project so the settings are read at start.
    /// The caller must dispose the returned server.
    /// </summary>
    static DpScene LoadDpProject(out Server.HttpServer server)
    {
        TestScene.Load(() => { });
        server = TestScene.StartServer(out string url);
        TestScene.SetSetting("Geo.SearchUrl", url + "/geocodage");
        TestScene.SetSetting("Geo.OrthophotoWmsUrl", url + "/wms-r");
        TestScene.SetSetting("Geo.CadastreWmsUrl", url + "/scpc");
        DpScene d = null;
        TestScene.Reload(() => d = BuildDpProject());
        return d;
    }

    [Fact]
    public void DpFile_SaveClearLoadGivesBackEveryTab()
    {
        var d = LoadDpProject(out var server);
        using (server)
        {
            // fill: logo text and picture, geolocation inputs, DP8 picture, bottom text, a floating text, extra page 2
            d.LogoText.text = "Piscine Dupont";
            // Typing a postal code triggers a town search on the local server. The wait's large
            // limit covers that round trip, and the server must return exactly two towns.
            d.PostalCode.TypeText("13100");
            Assert.True(EngineHost.RunUntil(() => d.Town.options.Count == 2, 200000));
            d.Town.value = 1;
            // The trailing "\n" submits the input as Enter would; the saved text is expected
            // without it.
            d.Section.TypeText("AB\n");
            d.Number.TypeText("0042\n");
            // Non-default values are chosen so the load can be told apart from a reset.
            d.Dp1View.value = 1;
            d.Dp2Scale.value = 3;
            // A 40x20 logo is used because its width differs from the 4-wide start logo.
            SFB.StandaloneFileBrowser.NextPaths = new[] { WritePng("logo.png", 40, 20, new Color(1, 0, 0, 1)) };
            TestScene.Click(d.ChangeLogo.gameObject);
            // GetLogoTexture is static on LaodPhoto, so the wait watches the shared logo rather
            // than any one image.
            Assert.True(EngineHost.RunUntil(() => LaodPhoto.GetLogoTexture().width == 40, 100));
            SFB.StandaloneFileBrowser.NextPaths = new[] { WritePng("garden.png", 30, 20, Color.green) };
            TestScene.Click(d.ChangeDp8.gameObject);
            Assert.True(EngineHost.RunUntil(() => d.Dp8Image.texture.width == 30, 100));
            d.BottomIF.TypeText("Vue depuis la rue");
            // Adding a text arms placement, and the click on page 1's text parent places it there;
            // the typed text then goes to that new text.
            TestScene.Click(d.AddText.gameObject);
            TestScene.Click(d.SpawnParents[0].gameObject);
            d.MovingIF.TypeText("Portail");
            Assert.Equal("Portail", d.SpawnParents[0].GetComponentInChildren<RentaRa.Mode2d.ReSizableInputTextRect>().GetText());
            // The placed text's position is recorded here and compared with the loaded text's
            // position after the load.
            var textPosition = d.SpawnParents[0].GetChild(0).localPosition;
            SFB.StandaloneFileBrowser.NextPaths = new[] { WritePng("street.png", 16, 24, new Color(0, 0, 1, 1)) };
            // Changing page 2's photo is the only action on page 2; the page 2 toggle is never
            // ticked by hand.
            TestScene.Click(d.ChangePage2.gameObject);
            Assert.True(EngineHost.RunUntil(() => d.Page2Image.texture.width == 16, 100));
            EngineHost.RunFrames(5);

            string file = Path.Combine(TestScene.DataPath, "projet.cubdp");
            SFB.StandaloneFileBrowser.NextPaths = new[] { file };
            // SaveData asks for the target through the dialog, answered by the queued file path.
            d.Controller.SaveData();
            Assert.True(File.Exists(file));

            // A "new DP" confirmed with Yes must reset every tab before the file is loaded back.
            TestScene.Click(d.NewDp.gameObject);
            EngineHost.RunFrames(30);
            TestScene.Click(d.Yes.gameObject);
            EngineHost.RunFrames(30);
            Assert.Equal("", d.LogoText.text);
            // Width 4 is the start logo, so the 40-wide logo was dropped.
            Assert.Equal(4, LaodPhoto.GetLogoTexture().width);
            Assert.Equal("", d.PostalCode.text);
            Assert.Equal("", d.Section.text);
            Assert.Empty(d.Town.options);
            // Assert.Same checks that the default texture instance itself is back, not just a copy
            // of its size.
            Assert.Same(d.DefaultTexture, d.Dp8Image.texture);
            Assert.Same(d.DefaultTexture, d.Page2Image.texture);
            Assert.False(d.Page2Toggle.isOn);
            Assert.Equal("", d.BottomTexts[0].text);
            // Passing true also searches inactive children, so hidden floating texts would count
            // too.
            Assert.Empty(d.SpawnParents[0].GetComponentsInChildren<RentaRa.Mode2d.ReSizableInputTextRect>(true));

            // Given a path, LoadData does not use the dialog.
            d.Controller.LoadData(file);
            // The town list is filled again by a new search, so the wait covers both the options
            // and the restored selection.
            Assert.True(EngineHost.RunUntil(() => d.Town.options.Count == 2 && d.Town.value == 1, 200000));
            EngineHost.RunFrames(5);

            Assert.Equal("Piscine Dupont", d.LogoText.text);
            Assert.Equal(40, LaodPhoto.GetLogoTexture().width);
            Assert.Equal("13100", d.PostalCode.text);
            Assert.Equal("AB", d.Section.text);
            Assert.Equal("0042", d.Number.text);
            Assert.Equal(1, d.Dp1View.value);
            Assert.Equal(3, d.Dp2Scale.value);
            Assert.Equal(30, d.Dp8Image.texture.width);
            // Checking a pixel proves the picture's content came back from the file, not only its
            // size.
            Assert.Equal(Color.green, ((Texture2D)d.Dp8Image.texture).GetPixel(1, 1));
            Assert.Equal("Vue depuis la rue", d.BottomTexts[0].text);
            var loadedText = d.SpawnParents[0].GetComponentsInChildren<RentaRa.Mode2d.ReSizableInputTextRect>(true);
            Assert.Single(loadedText);
            Assert.Equal("Portail", loadedText[0].GetText());
            // The floating text must reappear at exactly the recorded position.
            Assert.Equal(textPosition, loadedText[0].transform.localPosition);
            // The toggle was never ticked by hand, yet it must be on after loading, because page 2
            // had a photo when the file was saved.
            Assert.True(d.Page2Toggle.isOn);
            Assert.Equal(16, d.Page2Image.texture.width);
            // Page 3 was never changed, so it keeps the 8-wide default texture.
            Assert.Equal(8, d.Page3Image.texture.width);
        }
    }

    // The DP6 tab (3D simulation and original photo) and the DP7 tab (picture over the original photo).
    static void BuildPictureTabs(out Tab_DP6 dp6, out Tab_DP7 dp7)
    {
        var canvas = TestScene.Canvas();
        var root = TestScene.UI("Mode2DPages", canvas, width: 1600, height: 900);
        root.SetActive(false);
        // LaodPhoto and its page container are shared by both tabs.
        var photo = BuildLoadPhoto(canvas, root.transform, out var pages);
        var tab6 = TestScene.UI("Tab_DP6", root.transform, -300, 300, 300, 200);
        dp6 = tab6.AddComponent<Tab_DP6>();
        TestScene.Set(dp6, "loadPhoto", photo);
        TestScene.Set(dp6, "simulation3dToggle", Part<Toggle>(tab6.transform, "Simulation3d", typeof(Toggle)));
        TestScene.Set(dp6, "changeSimulationButton", ButtonAt(tab6.transform, "ChangeSimulation", -100, 80));
        TestScene.Set(dp6, "simulationImage", Part<RawImage>(pages.transform, "SimulationImage", typeof(RawImage)));
        // Both reference rectangles are 300x300; a chosen picture is sized to fit inside them.
        TestScene.Set(dp6, "imageWithPoolRefrenceRect", (RectTransform)TestScene.UI("WithPoolRef", tab6.transform, 0, 0, 300, 300).transform);
        TestScene.Set(dp6, "imageWithoutPoolRefrenceRect", (RectTransform)TestScene.UI("WithoutPoolRef", tab6.transform, 0, 0, 300, 300).transform);
        TestScene.Set(dp6, "viewPage1", ButtonAt(tab6.transform, "ViewPage1", 100, 80));
        TestScene.Set(dp6, "beforeSimulationToggle", Part<Toggle>(tab6.transform, "BeforeSimulation", typeof(Toggle)));
        TestScene.Set(dp6, "changeBeforeSimulationButton", ButtonAt(tab6.transform, "ChangeBefore", 0, 80));
        TestScene.Set(dp6, "beforeSimulationImage", Part<RawImage>(pages.transform, "BeforeSimulationImage", typeof(RawImage)));
        TestScene.Set(dp6, "beforeSimulationPreparedImage", Part<RawImage>(pages.transform, "BeforePrepared", typeof(RawImage)));
        var tab7 = TestScene.UI("Tab_DP7", root.transform, 300, 300, 300, 200);
        dp7 = tab7.AddComponent<Tab_DP7>();
        TestScene.Set(dp7, "loadPhoto", photo);
        TestScene.Set(dp7, "changeImageButton", ButtonAt(tab7.transform, "ChangeImage", -100, 80));
        TestScene.Set(dp7, "beforeSimulationToggle", Part<Toggle>(tab7.transform, "BeforeSimulation", typeof(Toggle)));
        TestScene.Set(dp7, "originalImage", Part<RawImage>(pages.transform, "OriginalImage", typeof(RawImage)));
        TestScene.Set(dp7, "rawImage", Part<RawImage>(pages.transform, "Dp7Image", typeof(RawImage)));
        TestScene.Set(dp7, "defaultTexture", new Texture2D(8, 8));
        TestScene.Set(dp7, "sizeRefrenceRect", (RectTransform)TestScene.UI("Dp7SizeRef", tab7.transform, 0, 0, 200, 200).transform);
        TestScene.Set(dp7, "viewPage1", ButtonAt(tab7.transform, "ViewPage1", 100, 80));
        // Activation runs the tabs' startup with their fields set.
        root.SetActive(true);
    }

    /// <summary>A fresh scene holding the DP6 and DP7 tabs.</summary>
    static (Tab_DP6, Tab_DP7) LoadPictureTabs()
    {
        Tab_DP6 dp6 = null;
        Tab_DP7 dp7 = null;
        TestScene.Load(() => BuildPictureTabs(out dp6, out dp7));
        return (dp6, dp7);
    }

    /// <summary>
    /// Reads a non-public instance field by reflection. Only fields declared on the object's own
    /// type are found, and a wrong name gives a null FieldInfo, which fails the call.
    /// </summary>
    static T Field<T>(object target, string name) where T : class
        => (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    [Fact]
    public void DpPictures_ChosenFilesReplaceTheSimulationAndTheDp7Photo()
    {
        var (dp6, dp7) = LoadPictureTabs();
        var simulationToggle = Field<Toggle>(dp6, "simulation3dToggle");
        var simulationImage = Field<RawImage>(dp6, "simulationImage");
        var dp7Toggle = Field<Toggle>(dp7, "beforeSimulationToggle");
        var dp7Image = Field<RawImage>(dp7, "rawImage");
        // Both toggles start on so the test can see that choosing a file turns them off.
        simulationToggle.isOn = true;
        dp7Toggle.isOn = true;

        SFB.StandaloneFileBrowser.NextPaths = new[] { WritePng("simulation.png", 30, 20, Color.green) };
        TestScene.Click(dp6.transform.Find("ChangeSimulation").gameObject);
        // A 30x20 picture fitted into the 300x300 reference becomes 300x200: the width limits the
        // size and the scale is 10.
        Assert.True(EngineHost.RunUntil(() => simulationImage.texture != null && simulationImage.texture.width == 30 && !simulationToggle.isOn, 100));
        Assert.False(simulationToggle.isOn);
        Assert.True(simulationImage.enabled);
        Assert.Equal(new Vector2(300, 200), simulationImage.rectTransform.sizeDelta);

        SFB.StandaloneFileBrowser.NextPaths = new[] { WritePng("dp7.png", 20, 40, Color.green) };
        TestScene.Click(dp7.transform.Find("ChangeImage").gameObject);
        Assert.True(EngineHost.RunUntil(() => dp7Image.texture != null && dp7Image.texture.width == 20 && !dp7Toggle.isOn, 100));
        Assert.False(dp7Toggle.isOn);
        // After the DP7 picture is chosen, the picture is shown and the original photo is hidden.
        Assert.True(dp7Image.gameObject.activeSelf);
        Assert.False(Field<RawImage>(dp7, "originalImage").gameObject.activeSelf);
        // A 20x40 picture fitted into 200x200 becomes 100x200: the height limits the size and the
        // scale is 5.
        Assert.Equal(new Vector2(100, 200), dp7Image.rectTransform.sizeDelta);
    }

    [Fact]
    public void DpPictures_CancelledDialogKeepsTheOriginalPhotoShown()
    {
        var (dp6, _) = LoadPictureTabs();
        var beforeToggle = Field<Toggle>(dp6, "beforeSimulationToggle");
        // The before-simulation toggle starts on, and the test checks a cancel does not change it.
        beforeToggle.isOn = true;

        // A null queue makes the dialog return nothing, as a cancel would.
        SFB.StandaloneFileBrowser.NextPaths = null;
        TestScene.Click(dp6.transform.Find("ChangeBefore").gameObject);
        EngineHost.RunFrames(5);

        Assert.True(beforeToggle.isOn);
        // With no file chosen, the before-simulation image stays disabled.
        Assert.False(Field<RawImage>(dp6, "beforeSimulationImage").enabled);
    }

    // The logo and its mini copy, chosen through the file dialog, kept in LogoImageDP.png, deleted back to the start logo;
    // the DP6/DP7 page pictures taken from the montage two seconds after the pages open.
    [Fact]
    public void Logo_ChosenFileBecomesTheLogoAndDeleteRestoresTheStartLogo()
    {
        LaodPhoto photo = null;
        Texture2D photoOfMontage = null;
        TestScene.Load(() =>
        {
            var canvas = TestScene.Canvas();
            var root = TestScene.UI("Mode2DPages", canvas, width: 1600, height: 900);
            root.SetActive(false);
            photo = BuildLoadPhoto(canvas, root.transform, out _);
            // The montage texture is taken here, in the builder, to compare by identity later.
            photoOfMontage = (Texture2D)GameObject.Find("backgroundImage").GetComponent<RawImage>().texture;
            root.SetActive(true);
        });
        Vector2 miniSize = Vector2.zero;
        // The handler only records the size passed with the new mini texture; it is removed in
        // finally because the event is static.
        System.Action<Vector2, Texture2D> onMini = (size, tex) => miniSize = size;
        LaodPhoto.OnChangeLogoMiniTexture += onMini;
        try
        {
            SFB.StandaloneFileBrowser.NextPaths = new[] { WritePng("logo.png", 60, 20, Color.green) };
            TestScene.Click(photo.transform.Find("ChangeLogo").gameObject);
            Assert.True(EngineHost.RunUntil(() => LaodPhoto.GetLogoTexture().width == 60, 100));
            Assert.Equal(new Vector2(120, 40), LaodPhoto.GetLogoSize());
            // The mini logo is 100 wide and keeps the ratio: 100 x 20 / 60 = 33.3, reported as 33.
            Assert.Equal(new Vector2(100, 33), miniSize);
            string saved = Path.Combine(Application.persistentDataPath, "LogoImageDP.png");
            var file = new Texture2D(2, 2);
            // LoadImage resizes the 2x2 placeholder to the file's size, so its width shows what
            // was written.
            file.LoadImage(File.ReadAllBytes(saved));
            Assert.Equal(60, file.width);

            // 130 frames cover the two-second delay before the DP6/DP7 pictures are taken from the
            // montage.
            EngineHost.RunFrames(130);
            Assert.Same(photoOfMontage, Field<RawImage>(photo, "imageWithoutPool").texture);
            Assert.Same(photoOfMontage, Field<RawImage>(photo, "originalImageDP7").texture);

            TestScene.Click(photo.transform.Find("DeleteLogo").gameObject);
            EngineHost.RunFrames(2);
            // Deleting the logo brings back the start textures themselves, checked by identity.
            Assert.Same(Field<Texture2D>(photo, "startLogoTexture2D"), LaodPhoto.GetLogoTexture());
            Assert.Same(Field<Texture2D>(photo, "startLogoMiniTexture2D"), LaodPhoto.GetLogoMiniTexture());
            file.LoadImage(File.ReadAllBytes(saved));
            // The saved file is rewritten with the 4-wide start logo, not deleted.
            Assert.Equal(4, file.width);
        }
        finally { LaodPhoto.OnChangeLogoMiniTexture -= onMini; }
    }

    [Fact]
    public void Logo_SavedByAnEarlierRunIsShownAtStart()
    {
        TestScene.Load(() => { });
        // The folder is created first, because File.Copy needs the target directory to exist.
        Directory.CreateDirectory(Application.persistentDataPath);
        File.Copy(WritePng("earlier.png", 30, 30, Color.green), Path.Combine(Application.persistentDataPath, "LogoImageDP.png"));
        // The rebuild happens after the file is in place, so LaodPhoto finds the earlier logo when
        // it starts.
        TestScene.Reload(() =>
        {
            var canvas = TestScene.Canvas();
            var root = TestScene.UI("Mode2DPages", canvas, width: 1600, height: 900);
            root.SetActive(false);
            BuildLoadPhoto(canvas, root.transform, out _);
            root.SetActive(true);
        });
        EngineHost.RunFrames(2);

        Assert.Equal(30, LaodPhoto.GetLogoTexture().width);
        // The 30x30 logo is shown at 60x60.
        Assert.Equal(new Vector2(60, 60), LaodPhoto.GetLogoSize());
    }

    [Fact]
    public void ExtraPages_TurningPage3OffShowsPage2WhileItIsOn()
    {
        DpScene d = null;
        // No server or reload is needed, because geolocation is not used here.
        TestScene.Load(() => d = BuildDpProject());
        // Both page toggles are children of the DP8 tab, so page 3's toggle is found through page
        // 2's parent.
        var page3Toggle = d.Page2Toggle.transform.parent.Find("Page3Toggle").GetComponent<Toggle>();

        d.Page2Toggle.isOn = true;
        page3Toggle.isOn = true;
        // With both extra pages on, page 3 is the one shown and page 2 is hidden.
        Assert.True(d.Page3Image.gameObject.activeInHierarchy);
        Assert.False(d.Page2Image.gameObject.activeInHierarchy);

        page3Toggle.isOn = false;
        // Turning page 3 off falls back to page 2 while page 2 is still on, not to page 1, whose
        // text parent stays hidden.
        Assert.True(d.Page2Image.gameObject.activeInHierarchy);
        Assert.False(d.SpawnParents[0].gameObject.activeInHierarchy);
        // The page 3 view button is dimmed to 0.3 alpha and made non-interactive once its page is
        // off.
        Assert.Equal(0.3f, d.Page2Toggle.transform.parent.Find("ViewPage3").GetComponent<CanvasGroup>().alpha);
        Assert.False(d.Page2Toggle.transform.parent.Find("ViewPage3").GetComponent<Button>().interactable);
    }

    [Fact]
    public void DpFile_OpenWithoutPathAsksForTheFile_CancelledLoadsNothing()
    {
        DpScene d = null;
        TestScene.Load(() => d = BuildDpProject());
        d.LogoText.text = "Piscine Dupont";
        string file = Path.Combine(TestScene.DataPath, "projet.cubdp");
        SFB.StandaloneFileBrowser.NextPaths = new[] { file };
        // A first save writes the file so there is something to load later.
        d.Controller.SaveData();
        d.LogoText.text = "Piscine Martin";

        // Called with no path, LoadData asks through the file dialog. No new path has been queued
        // since SaveData, so nothing is loaded and the text typed after saving stays.
        d.Controller.LoadData();
        Assert.Equal("Piscine Martin", d.LogoText.text);

        SFB.StandaloneFileBrowser.NextPaths = new[] { file };
        // With the file queued for the dialog, the saved logo text comes back.
        d.Controller.LoadData();
        EngineHost.RunFrames(5);
        Assert.Equal("Piscine Dupont", d.LogoText.text);
    }

    [Fact]
    public void DpFile_CancelledSaveDialogWritesNoFile()
    {
        DpScene d = null;
        TestScene.Load(() => d = BuildDpProject());
        d.LogoText.text = "Piscine Dupont";

        // A null queue makes the save dialog return nothing.
        SFB.StandaloneFileBrowser.NextPaths = null;
        d.Controller.SaveData();

        Assert.Empty(Directory.GetFiles(TestScene.DataPath, "*.cubdp"));
        // The Exists check comes first because GetFiles throws on a missing folder. Neither the
        // test folder nor persistent data may hold a .cubdp file.
        Assert.False(Directory.Exists(Application.persistentDataPath) && Directory.GetFiles(Application.persistentDataPath, "*.cubdp").Length > 0);
    }
}
