using System.IO;
using RentaRa.Scriptables;
using RentaRa.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DpTests
{
    static T Modal<T>(Transform canvas, string name) where T : ModalBase
    {
        var go = TestScene.UI(name, canvas, width: 600, height: 400, components: typeof(CanvasGroup));
        go.SetActive(false);
        var modal = go.AddComponent<T>();
        var content = TestScene.UI("Content", go.transform, width: 500, height: 300);
        TestScene.Set(modal, "uISettings", new UISettings());
        TestScene.Set(modal, "canvasGroup", go.GetComponent<CanvasGroup>());
        TestScene.Set(modal, "contentHolder", content.transform);
        TestScene.Set(modal, "closeButton", TestScene.UI("Close", content.transform, 200, 120, 40, 40, typeof(Image), typeof(Button)).GetComponent<Button>());
        return modal;
    }

    // F8: the export panel of the DP pages, with its screenshot camera, capture rectangle and page toggles.
    static ExportDPController BuildExport(out Button unique, out Button multiple, out GameObject loading)
    {
        var canvas = TestScene.Canvas();
        var root = TestScene.UI("ExportDP", canvas, width: 1000, height: 800);
        root.SetActive(false);
        var export = root.AddComponent<ExportDPController>();
        var camera = new GameObject("ScreenshotCamera").AddComponent<Camera>();
        TestScene.Set(export, "screenshotCamera", camera);
        var shotCanvas = TestScene.UI("PdfScreenShootCanvas", canvas, width: 1000, height: 800);
        var pdfParent = TestScene.UI("PdfParent", shotCanvas.transform, width: 210, height: 297);
        TestScene.Set(export, "pdfScreenShootCanvas", shotCanvas);
        TestScene.Set(export, "pdfParent", pdfParent);
        var capture = TestScene.UI("UICapture", pdfParent.transform, width: 210, height: 297).AddComponent<UICapture>();
        TestScene.Set(capture, "captureCamera", camera);
        TestScene.Set(capture, "outputHeight", 60);
        TestScene.Set(export, "uiCapture", capture);
        loading = TestScene.UI("Loading", canvas);
        TestScene.Set(export, "loadingCanvas", loading);
        TestScene.Set(export, "loadingText", TestScene.UI("LoadingText", loading.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        TestScene.Set(export, "cerfaNumberText", TestScene.UI("CerfaNumber", root.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        TestScene.Set(export, "nameInputfield", TestScene.UI("Name", root.transform, components: typeof(TMP_InputField)).GetComponent<TMP_InputField>());
        var info = Modal<InfoBoxModal>(canvas, "InfoBox");
        TestScene.Set(info, "headerText", TestScene.UI("Header", info.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        var text = TestScene.UI("Info", info.transform, components: typeof(TextMeshProUGUI));
        TestScene.Set(info, "infoText", text.GetComponent<TMP_Text>());
        TestScene.Set(info, "textRect", text.transform);
        TestScene.Set(info, "scrollLayoutElement", info.gameObject.AddComponent<LayoutElement>());
        TestScene.Set(export, "infoBoxModal", info);
        TestScene.Set(export, "popUp", Modal<ModalBase>(canvas, "ExportPopUp"));
        var pages = TestScene.UI("Pages", canvas, width: 1000, height: 800);
        foreach (var page in new[] { "pdfIntro", "pdf1", "pdf2", "pdf3", "pdf6", "pdf7", "pdf8" })
            TestScene.Set(export, page, TestScene.UI(page, pages.transform, width: 210, height: 297, components: typeof(Image)));
        foreach (var toggle in new[] { "toggleDP1", "toggleDP2", "toggleDP3", "toggleDP6", "toggleDP7", "toggleDP8", "toggleCerfa", "toggleIntroPage" })
        {
            var t = TestScene.UI(toggle, root.transform, components: typeof(Toggle)).GetComponent<Toggle>();
            t.isOn = toggle == "toggleDP1" || toggle == "toggleDP2" || toggle == "toggleIntroPage";
            TestScene.Set(export, toggle, t);
        }
        TestScene.Set(export, "exporterDpButtons", new Button[0]);
        unique = TestScene.UI("ExportUnique", root.transform, -100, -300, 120, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
        multiple = TestScene.UI("ExportMultiple", root.transform, 100, -300, 120, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
        TestScene.Set(export, "exportUniqueActionButton", unique);
        TestScene.Set(export, "exportMultipleActionButton", multiple);
        root.SetActive(true);
        return export;
    }

    static int PageCount(string path)
    {
        var reader = new iTextSharp.text.pdf.PdfReader(path);
        int count = reader.NumberOfPages;
        reader.Close();
        return count;
    }

    [Fact]
    public void ExportPdf_CombinedFileHoldsIntroAndTheTickedPages()
    {
        Button unique = null, multiple = null;
        GameObject loading = null;
        TestScene.Load(() => BuildExport(out unique, out multiple, out loading));
        string folder = Path.Combine(TestScene.DataPath, "export");
        Directory.CreateDirectory(folder);
        string final = Path.Combine(folder, "Declaration de travaux.pdf");

        SFB.StandaloneFileBrowser.NextPaths = new[] { folder };
        TestScene.Click(unique.gameObject);
        EngineHost.RunUntil(() => File.Exists(final) && !loading.activeSelf, 2000);

        Assert.Equal(3, PageCount(final));
        Assert.False(File.Exists(Path.Combine(folder, "Page1.pdf")));
        Assert.False(File.Exists(Path.Combine(folder, "DP.pdf")));
    }

    [Fact]
    public void ExportPdf_OnePerPageWritesEachTickedPage()
    {
        Button unique = null, multiple = null;
        GameObject loading = null;
        TestScene.Load(() => BuildExport(out unique, out multiple, out loading));
        string folder = Path.Combine(TestScene.DataPath, "export");
        Directory.CreateDirectory(folder);

        SFB.StandaloneFileBrowser.NextPaths = new[] { folder };
        TestScene.Click(multiple.gameObject);
        EngineHost.RunUntil(() => File.Exists(Path.Combine(folder, "DP2.pdf")), 2000);
        EngineHost.RunFrames(5);

        Assert.Equal(1, PageCount(Path.Combine(folder, "DP1.pdf")));
        Assert.Equal(1, PageCount(Path.Combine(folder, "DP2.pdf")));
        Assert.Equal(1, PageCount(Path.Combine(folder, "Page1.pdf")));
        Assert.False(File.Exists(Path.Combine(folder, "DP3.pdf")));
    }

    [Fact]
    public void ExportPdf_CancelledFolderDialogWritesNothing()
    {
        Button unique = null, multiple = null;
        GameObject loading = null;
        TestScene.Load(() => BuildExport(out unique, out multiple, out loading));

        SFB.StandaloneFileBrowser.NextPaths = null;
        TestScene.Click(unique.gameObject);
        EngineHost.RunFrames(10);

        Assert.False(loading.activeSelf);
        Assert.Empty(Directory.GetFiles(TestScene.DataPath, "*.pdf"));
        Assert.False(Directory.Exists(Application.persistentDataPath) && Directory.GetFiles(Application.persistentDataPath, "*.pdf").Length > 0);
    }

    [Fact]
    public void Downloads_PoolDataAndCerfaFetchedFromTheFirstMirrorThatAnswers()
    {
        using (TestScene.StartServer(out string url))
        {
            TestScene.Load(() => { });
            TestScene.SetSetting("Downloads.PoolDataUrl", url + "/data/missing.csv");
            TestScene.SetSetting("Downloads.PoolDataMirrorUrl", url + "/data/pooldata.csv");
            TestScene.SetSetting("Downloads.CerfaPdfUrl", url + "/data/cerfa.pdf");
            TestScene.SetSetting("Downloads.CerfaPdfMirrorUrl", url + "/data/missing.pdf");
            TestScene.SetSetting("Downloads.CerfaNumberUrl", url + "/data/cerfa_number.csv");
            TestScene.SetSetting("Downloads.CerfaNumberMirrorUrl", url + "/data/missing.csv");
            ExportDpDownloadManager downloads = null;
            TestScene.Reload(() =>
            {
                new GameObject("AppSettings").AddComponent<RentaRa.Managers.AppSettingsLoader>();
                downloads = new GameObject("Downloads").AddComponent<ExportDpDownloadManager>();
            });
            string cerfaNumber = Path.Combine(Application.persistentDataPath, "cerfa_number.csv");

            string cerfa = Path.Combine(Application.persistentDataPath, "cerfa.pdf");
            Assert.True(EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(2); return File.Exists(cerfa) && File.Exists(cerfaNumber) && new FileInfo(cerfaNumber).Length > 0 && downloads.GetPoolDownloadedData() != "" && downloads.CheckCerfaDownloadedData(); }, 2000));
            // a call made before the flag was set started one more download of the same file: let it end
            EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(2); return false; }, 25);

            Assert.StartsWith("name,length,width,depth\nPiscine Rectangulaire 8x4,8.00,4.00,1.50", downloads.GetPoolDownloadedData());
            Assert.Equal(2, PageCount(cerfa));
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
            for (int i = 0; i < 3; i++)
            {
                var page = TestScene.UI("Page" + i, go.transform, width: 400, height: 560);
                page.SetActive(i == 0);
                pages.Add(page);
            }
            TestScene.Set(panel, "pages", pages);
            pdf = TestScene.UI("Pdf", go.transform, width: 400, height: 560, components: typeof(RawImage)).GetComponent<RawImage>();
            TestScene.Set(panel, "pdf", pdf);
            Button Make(string name, float x) => TestScene.UI(name, go.transform, x, 350, 60, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
            TestScene.Set(panel, "quitButton", quit = Make("Quit", 450));
            TestScene.Set(panel, "leftButton", left = Make("Left", -450));
            TestScene.Set(panel, "rightButton", Make("Right", -350));
            TestScene.Set(panel, "zoomInButton", zoomIn = Make("ZoomIn", 250));
            TestScene.Set(panel, "zoomOutButton", zoomOut = Make("ZoomOut", 150));
            go.SetActive(true);
        });

        TestScene.Click(left.gameObject);
        Assert.True(pages[2].activeSelf);
        Assert.False(pages[0].activeSelf);

        TestScene.Click(zoomIn.gameObject);
        Assert.Equal(new Vector2(420, 588), pdf.rectTransform.sizeDelta);
        TestScene.Click(zoomOut.gameObject);
        TestScene.Click(zoomOut.gameObject);
        Assert.Equal(new Vector2(400, 560), pdf.rectTransform.sizeDelta);

        TestScene.Click(quit.gameObject);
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
            foreach (var field in new[] { "introPage", "pdf", "pdf1", "pdf2", "pdf3", "pdf6", "pdf7", "pdf8" })
            {
                images[field] = TestScene.UI(field, go.transform, width: 210, height: 297, components: typeof(RawImage)).GetComponent<RawImage>();
                TestScene.Set(prepare, field, images[field]);
            }
            go.SetActive(true);
        });

        foreach (var image in images.Values)
        {
            Assert.Equal(630, image.texture.width);
            Assert.Equal(891, image.texture.height);
        }
        Assert.Same(images["pdf1"].texture, images["pdf8"].texture);
        Assert.NotSame(images["pdf1"].texture, images["introPage"].texture);
    }

    // F7: the DP project's save/load controller above its parts (here the logo text part), with the "new DP" button and its Yes/No modal.
    static SaveLoadDataController BuildSaveLoad(out Button newDp, out YesNoModal modal, out InputField logo, out Mode2D mode2D)
    {
        var canvas = TestScene.Canvas();
        mode2D = new GameObject("Mode2D").AddComponent<Mode2D>();
        modal = Modal<YesNoModal>(canvas, "YesNo");
        TestScene.Set(modal, "headerText", TestScene.UI("Header", modal.transform, components: typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
        var text = TestScene.UI("Info", modal.transform, components: typeof(TextMeshProUGUI));
        TestScene.Set(modal, "infoText", text.GetComponent<TMP_Text>());
        TestScene.Set(modal, "textRect", text.transform);
        TestScene.Set(modal, "scrollLayoutElement", modal.gameObject.AddComponent<LayoutElement>());
        TestScene.Set(modal, "yesButton", TestScene.UI("Yes", modal.transform, -100, -150, 80, 40, typeof(Image), typeof(Button)).GetComponent<Button>());
        TestScene.Set(modal, "noButton", TestScene.UI("No", modal.transform, 100, -150, 80, 40, typeof(Image), typeof(Button)).GetComponent<Button>());
        var root = TestScene.UI("Mode2DPages", canvas, width: 1000, height: 800);
        root.SetActive(false);
        var controller = root.AddComponent<SaveLoadDataController>();
        newDp = TestScene.UI("NewDp", root.transform, -400, 350, 100, 40, typeof(Image), typeof(Button)).GetComponent<Button>();
        TestScene.Set(controller, "newDpButton", newDp);
        TestScene.Set(controller, "yesNoModal", modal);
        var logoInfo = TestScene.UI("LogoInfo", root.transform, 0, 0, 300, 40);
        logo = TestScene.UI("LogoInput", logoInfo.transform, 0, 0, 300, 40, typeof(Image), typeof(InputField)).GetComponent<InputField>();
        TestScene.Set(logoInfo.AddComponent<LogoInfo>(), "logoIF", logo);
        root.SetActive(true);
        return controller;
    }

    [Fact]
    public void NewDp_YesClearsThePartsAndDeletesTheAutoSave()
    {
        Button newDp = null;
        YesNoModal modal = null;
        InputField logo = null;
        Mode2D mode2D = null;
        TestScene.Load(() => BuildSaveLoad(out newDp, out modal, out logo, out mode2D));
        logo.text = "Piscine Dupont";
        string autoSave = Application.persistentDataPath + "/AutoSaveDP.cubdp";
        File.WriteAllBytes(autoSave, new byte[] { 1, 2, 3 });
        int cleared = 0;
        System.Action onClear = () => cleared++;
        SaveLoadDataController.OnClearData += onClear;
        try
        {
            TestScene.Click(newDp.gameObject);
            EngineHost.RunFrames(30);
            Assert.True(modal.gameObject.activeSelf);
            Assert.True(File.Exists(autoSave));

            TestScene.Click(modal.transform.Find("Yes").gameObject);
            EngineHost.RunFrames(30);

            Assert.False(File.Exists(autoSave));
            Assert.Equal("", logo.text);
            Assert.Equal("", LogoInfo.GetLogoInfo());
            Assert.Equal(1, cleared);
        }
        finally { SaveLoadDataController.OnClearData -= onClear; }
    }

    [Fact]
    public void OpenMode2D_WithoutAutoSaveLoadsNothing()
    {
        Button newDp = null;
        YesNoModal modal = null;
        InputField logo = null;
        Mode2D mode2D = null;
        TestScene.Load(() => BuildSaveLoad(out newDp, out modal, out logo, out mode2D));
        logo.text = "Piscine Dupont";
        int loaded = 0;
        System.Action onLoad = () => loaded++;
        SaveLoadDataController.OnLoadData += onLoad;
        try
        {
            mode2D.OpenMode2D();
            EngineHost.RunFrames(5);

            Assert.True(mode2D.Mode2DState);
            Assert.Equal(0, loaded);
            Assert.Equal("Piscine Dupont", logo.text);
        }
        finally { SaveLoadDataController.OnLoadData -= onLoad; }
    }
}
