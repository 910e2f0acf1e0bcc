/*
 * Builds the DP export: each export button opens a popup, and the popup's two action buttons run
 * the ExportPDFs coroutine either to merge everything into one PDF or to write one PDF per page.
 * The coroutine asks for a folder, clones each toggled page prefab under pdfParent, and captures
 * it through uiCapture as JPEG bytes; in single mode ScreenshotPDF also writes a PDF per capture
 * through SavePDF. In combined mode ExportCombinedPDf compresses every capture into a temporary
 * DP.pdf, then CombinePdfs joins the intro page, the stored cerfa PDF and DP.pdf into the named
 * output. _exportFailed and _finalPdfPath are reset or set during a run and read at its end to
 * pick the info box message and the path it opens.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using System.Linq;
using System;
using RentaRa.Mode2d;
using iTextSharp.text;
using SFB;
using Screen = UnityEngine.Screen;
using iTextSharp.text.pdf;
using RentaRa.UI;

/// <summary>
/// Holds the page prefabs, their export toggles and the capture camera set in the inspector; the
/// four arrays built in Awake tie them together by index.
/// </summary>
public class ExportDPController : MonoBehaviour
{
    // UI
    [SerializeField] GameObject loadingCanvas;
    [SerializeField] TMP_Text loadingText;

    [SerializeField] UICapture uiCapture;
    [Space]
    [SerializeField] Camera screenshotCamera;
    [SerializeField] GameObject pdfParent;
    [SerializeField] GameObject pdfScreenShootCanvas;
    [Space]
    [SerializeField] Dp3ShapesController dp3ShapesController;
    [SerializeField] InfoBoxModal infoBoxModal;

    [Space]
    [SerializeField] ModalBase popUp;
    [Space]
    [SerializeField] TMP_InputField nameInputfield;
    [SerializeField] TMP_Text cerfaNumberText;

    [Header("Pages references")]

    [SerializeField] GameObject pdfIntro;
    [SerializeField] GameObject pdf1;
    [SerializeField] GameObject pdf2;
    [SerializeField] GameObject pdf3;
    [SerializeField] GameObject pdf6;
    [SerializeField] GameObject pdf7;
    [SerializeField] GameObject pdf8;


    [Header("Export toggles")]

    [SerializeField] Toggle toggleDP1;
    [SerializeField] Toggle toggleDP2;
    [SerializeField] Toggle toggleDP3;
    [SerializeField] Toggle toggleDP6;
    [SerializeField] Toggle toggleDP7;
    [SerializeField] Toggle toggleDP8;
    [SerializeField] Toggle toggleCerfa;
    [SerializeField] Toggle toggleIntroPage;

    [Header("Buttons")]

    [SerializeField] Button[] exporterDpButtons;
    [SerializeField] Button exportMultipleActionButton;
    [SerializeField] Button exportUniqueActionButton;

    private GameObject[] arrayPDFs;
    private Toggle[] arrayToggles;
    private string[] arrayNames;
    private string[] pdfNames;

    private string cerfaPdfSavePath = "";
    private string cerfaNumberSavePath = "";

    /// <summary>
    /// Target pixel size for CaptureRectTransform and ExportPDF renders, portrait with a
    /// height/width ratio of about 1.415.
    /// </summary>
    private Vector2 A4size = new Vector2(2479f, 3508f);
    /// <summary>
    /// Screen size at the last camera fit; starting at zero forces AdjustCameratoRect on the first
    /// export, and later ones refit only after a resize.
    /// </summary>
    private Vector2 _screenSize = Vector2.zero;

    /// <summary>
    /// Set per run: the merged file after a successful combined export, otherwise the chosen
    /// folder; the final info box opens it.
    /// </summary>
    private string _finalPdfPath = "";
    /// <summary>
    /// Set by SavePDF or by a failed merge, and read at the end to switch the message to the error
    /// text.
    /// </summary>
    private bool _exportFailed = false;

    /// <summary>
    /// Name of the intro PDF written into the chosen folder by every export; it is deleted after a
    /// successful merge, and deleted in single mode when the intro toggle is off.
    /// </summary>
    readonly string _introPathFileName = "Page1.pdf";

    /// <summary>
    /// Overwritten in Awake by GetFirstItemFromCsv, which returns this same text when the CSV is
    /// missing or empty.
    /// </summary>
    private string _cerfaNumber = "cerfa 13703";

    /// <summary>
    /// Upper bound passed to CompressImage: larger captures are scaled down to fit, smaller ones
    /// keep their size.
    /// </summary>
    private Vector2Int _screenSizeA4 = new Vector2Int(2480, 3508);
    /// <summary>
    /// JPEG quality (0-100) for the compressed images embedded in the PDFs.
    /// </summary>
    private int _compressionQuality = 70;

    /// <summary>
    /// Static, so listeners subscribe without a reference to this controller; ShowPopUp raises it
    /// before the popup opens.
    /// </summary>
    public static event Action OnShowExportPDFPanel;

    private void Awake()
    {
        // The four arrays are parallel: index i in each refers to the same DP page, so ExportPDFs
        // maps a toggle to its prefab, image name and PDF name; index 2 is DP3, which ExportPDFs
        // handles specially. Reordering one array without the others mismatches pages.
        arrayPDFs = new GameObject[] { pdf1, pdf2, pdf3, pdf6, pdf7, pdf8 };
        arrayToggles = new Toggle[] { toggleDP1, toggleDP2, toggleDP3, toggleDP6, toggleDP7, toggleDP8 };
        arrayNames = new string[] { "DP1.jpg", "DP2.jpg", "DP3.jpg", "DP6.jpg", "DP7.jpg", "DP8.jpg" };
        pdfNames = new string[] { "DP1.pdf", "DP2.pdf", "DP3.pdf", "DP6.pdf", "DP7.pdf", "DP8.pdf" };

        // Both files live in the app's persistent data folder; cerfa.pdf joins an export only if
        // it exists there.
        cerfaPdfSavePath = Path.Combine(Application.persistentDataPath, "cerfa.pdf");
        cerfaNumberSavePath = Path.Combine(Application.persistentDataPath, "cerfa_number.csv");

        // Example: a first line "cerfa 13703,extra" gives "cerfa 13703", which is also shown in
        // cerfaNumberText.
        _cerfaNumber = GetFirstItemFromCsv(cerfaNumberSavePath);
        Debug.Log("Cerfa Number = " + _cerfaNumber);

        cerfaNumberText.text = _cerfaNumber;
    }

    /// <summary>
    /// Returns the text before the first comma of the first line, or the default label when the
    /// file is missing or its first line is empty; problems are logged, not thrown.
    /// </summary>
    string GetFirstItemFromCsv(string csvFilePath)
    {
        if (!File.Exists(csvFilePath))
        {
            Debug.LogError("Cerfa CSV file not found: " + csvFilePath);
            return "cerfa 13703";
        }

        // Read the first line of the CSV file
        string firstLine = File.ReadLines(csvFilePath).FirstOrDefault();
        if (string.IsNullOrEmpty(firstLine))
        {
            Debug.LogError("Cerfa CSV file is empty.");
            return "cerfa 13703";
        }

        // Split the line by commas and take the first element
        string[] items = firstLine.Split(',');
        if (items.Length == 0)
        {
            return "cerfa 13703";
        }

        return items[0];
    }

    /// <summary>
    /// Runs as a coroutine: wires the buttons, then keeps uiCapture active for exactly one frame
    /// before disabling it again, ahead of any export.
    /// </summary>
    IEnumerator Start()
    {
        // Initialization..

        for (int i = 0; i < exporterDpButtons.Length; i++)
        {
            // Every export button opens the same popup and moves this canvas, the screenshot
            // camera's canvas and the popup's world camera onto the screenshot camera's display.
            exporterDpButtons[i].onClick.AddListener(() =>
            {
                ShowPopUp();

                // Needed to capture the screenshots in different monitors :'(
                Canvas popupParent = GetComponentInParent<Canvas>();
                Debug.LogFormat("targetDisplay: {0} , {1}", popupParent.targetDisplay, screenshotCamera.targetDisplay);
                popupParent.targetDisplay = screenshotCamera.targetDisplay;
                screenshotCamera.GetComponentInParent<Canvas>(true).targetDisplay = screenshotCamera.targetDisplay;
                popupParent.worldCamera.targetDisplay = screenshotCamera.targetDisplay;
            });
        }
        // Both action buttons start the same coroutine: true merges into one PDF, false writes one
        // PDF per capture.
        exportUniqueActionButton.onClick.AddListener(() => { StartCoroutine(ExportPDFs(true)); });
        exportMultipleActionButton.onClick.AddListener(() => { StartCoroutine(ExportPDFs(false)); });

        // UICAPTURE INITIALIZATION :'(
        // This is needed in order to send ONE FRAME of this specific script -> this fixes errors for the first export of the pdf :'(
        uiCapture.gameObject.SetActive(true);
        yield return null;
        uiCapture.gameObject.SetActive(false);
    }

    public void ShowPopUp()
    {
        Debug.Log("Exporter Dp button pressed");
        OnShowExportPDFPanel?.Invoke();
        popUp.Show();
    }

    /// <summary>
    /// Order: count selected pages, ask for a folder, show loading, fit the camera, capture the
    /// intro, capture each selected DP page with its extra pages, restore uiCapture and hide the
    /// capture canvas, then merge or copy, and finally show the result box. Captures go into
    /// imagesBytes in loop order, which becomes the page order of DP.pdf.
    /// </summary>
    public IEnumerator ExportPDFs(bool combined)
    {
        // Single mode writes a PDF per capture inside ScreenshotPDF; combined mode only collects
        // the bytes.
        bool createPDf = !combined;
        // Reset every run so an earlier failure does not change this run's message.
        _exportFailed = false;

        for (int i = 0; i < Display.displays.Length; i++)
        {
            Debug.Log(string.Format("Display {0} active: {1} ", i, Display.displays[i].active));
        }

        // Indexed like arrayToggles; entries for unchecked pages stay false.
        bool[] pdfToPrint = new bool[7];
        int pagesCount = 0;

        for (int i = 0; i < arrayToggles.Length; i++)
        {
            if (arrayToggles[i].isOn)
            {
                pdfToPrint[i] = true;
                pagesCount++;
            }
        }

        // pagesCount only feeds the loading text; cerfa and intro add one each although the loop
        // never captures them. Example: DP1, DP3 and cerfa checked gives 3.
        pagesCount += toggleCerfa.isOn ? 1 : 0;
        pagesCount += toggleIntroPage.isOn ? 1 : 0;

        // 1. ASK THE USER WHERE TO SAVE THE FILE
        string userPath = AskPathDialog();
        Debug.Log("User path: " + userPath);

        // AskPathDialog returns "" on cancel and otherwise always appends "/", so a length of 1
        // means the picker gave back an empty path; either case ends the run before anything is
        // written.
        if (string.IsNullOrEmpty(userPath) || userPath.Length == 1)
        {
            loadingCanvas.SetActive(false);
            yield break;
        }

        int currentPage = 0;

        // SHOW LOADING CANVAS
        loadingText.text = string.Format("Génération du PDF... {0}/{1}", currentPage, pagesCount);
        loadingCanvas.SetActive(true);

        // One frame so the loading canvas is drawn before the captures start.
        yield return null;

        // 2. Create PDf

        pdfScreenShootCanvas.SetActive(true);

        // Update screenshot camera to PDF_Parent scale
        if (_screenSize.x != Screen.width || _screenSize.y != Screen.height)
        {
            AdjustCameratoRect(pdfParent.GetComponent<RectTransform>());
            _screenSize = new Vector2(Screen.width, Screen.height);
        }

        // Waits for the end of the frame so the newly active capture canvas and camera settings
        // are rendered before the first capture.
        yield return new WaitForEndOfFrame();

        // PDF screenshot capture & save
        List<byte[]> imagesBytes = new List<byte[]>();

        uiCapture.PrepareRectVariables();
        ScreenshotPDF(pdfIntro, userPath, "Intro.jpg", _introPathFileName);

        uiCapture.PrepareRectVariables();
        // Neither intro capture is added to imagesBytes; this call, with createPdf true, writes
        // Page1.pdf to the folder in both modes, and the intro reaches the merged file through
        // CombinePdfs.
        ScreenshotPDF(pdfIntro, userPath, "Intro.jpg", _introPathFileName, true);

        for (int i = 0; i < arrayPDFs.Length; i++)
        {
            if (pdfToPrint[i])
            {
                // Specifics
                PdfAdditionalPagesHolder pdfMultiplePagesHolder = arrayPDFs[i].GetComponent<PdfAdditionalPagesHolder>();

                // Pages with a PdfAdditionalPagesHolder are captured with pageIndex 1, then with 2
                // and 3 when Page2Enabled or Page3Enabled; each extra page gets its own PDF name,
                // e.g. DP6.pdf gives DP6_Page2.pdf.
                if (pdfMultiplePagesHolder != null) // multiple pdfs
                {
                    imagesBytes.Add(ScreenshotPDF(arrayPDFs[i], userPath, arrayNames[i], pdfNames[i], createPDf, 1));

                    // For DP3 (index 2) the shapes controller switches tab and the same prefab is
                    // captured again as DP3_2, so DP3 yields two consecutive images.
                    if (i == 2) // Specific case DP3
                    {
                        dp3ShapesController.SwitchCurrentTab();
                        imagesBytes.Add(ScreenshotPDF(pdf3, userPath, "DP3_2.jpg", "DP3_2.pdf", createPDf, 1));
                    }

                    // LOADING SCREEN
                    loadingText.text = string.Format("Génération du PDF... {0}/{1}", currentPage, pagesCount);
                    // Short waits let the loading text redraw between captures; currentPage
                    // advances only once per DP entry, after all its sub-pages.
                    yield return new WaitForSeconds(0.12f);

                    if (pdfMultiplePagesHolder.Page2Enabled)
                    {
                        string pdfName = Path.GetFileNameWithoutExtension(pdfNames[i]) + "_Page2.pdf";
                        imagesBytes.Add(ScreenshotPDF(arrayPDFs[i], userPath, arrayNames[i], pdfName, createPDf, 2));

                        // LOADING SCREEN
                        loadingText.text = string.Format("Génération du PDF... {0}/{1}", currentPage, pagesCount);
                        yield return new WaitForSeconds(0.12f);
                    }

                    if (pdfMultiplePagesHolder.Page3Enabled)
                    {
                        string pdfName = Path.GetFileNameWithoutExtension(pdfNames[i]) + "_Page3.pdf";
                        imagesBytes.Add(ScreenshotPDF(arrayPDFs[i], userPath, arrayNames[i], pdfName, createPDf, 3));

                        // LOADING SCREEN
                        loadingText.text = string.Format("Génération du PDF... {0}/{1}", currentPage, pagesCount);
                        yield return new WaitForSeconds(0.12f);
                    }
                }
                else
                {
                    // Normal PDfs
                    imagesBytes.Add(ScreenshotPDF(arrayPDFs[i], userPath, arrayNames[i], pdfNames[i], createPDf));

                    if (i == 2) // Specific case DP3
                    {
                        dp3ShapesController.SwitchCurrentTab();
                        imagesBytes.Add(ScreenshotPDF(pdf3, userPath, "DP3_2.jpg", "DP3_2.pdf", createPDf, 1));
                    }
                }
                // LOADING SCREEN
                currentPage++;
                loadingText.text = string.Format("Génération du PDF... {0}/{1}", currentPage, pagesCount);
                yield return new WaitForSeconds(0.12f);
            }
        }

        // Runs once all pages are captured: undoes the capture setup, closes the popup and hides
        // the capture canvas before the merge or copy step.
        uiCapture.ReturnNormalScale();
        popUp.Close();
        pdfScreenShootCanvas.SetActive(false);

        // MERGE IMAGES BYTES INTO UNIQUE PDF
        if (combined)
        {
            // Waits for the merge coroutine, which sets _finalPdfPath and may set _exportFailed
            // before the message is chosen.
            yield return StartCoroutine(ExportCombinedPDf(imagesBytes, userPath));
        }
        else
        {
            // Singles
            _finalPdfPath = userPath;

            // Copy CERFA pdf
            if (toggleCerfa.isOn && File.Exists(cerfaPdfSavePath))
            {
                // The stored cerfa.pdf is copied under its own name, overwriting an earlier copy
                // in that folder.
                string target = Path.Combine(userPath, Path.GetFileName(cerfaPdfSavePath));
                File.Copy(cerfaPdfSavePath, target, true);
            }

            // DELETE Intropage
            if (!toggleIntroPage.isOn)
            {
                // Page1.pdf is always written during capture, so it is removed here when the intro
                // page was not requested.
                string introPath = Path.Combine(userPath, _introPathFileName);
                if (File.Exists(introPath))
                    File.Delete(introPath);
            }
        }
        imagesBytes.Clear();

        // Combined and single modes get different wording, replaced by the error text when SavePDF
        // or the merge failed.
        string infoBoxMessage =
            combined ? "Le PDF a été généré.\n Vous pouvez compléter le CERFA" : "Les PDF ont été générés";
        if (_exportFailed)
            infoBoxMessage = "Erreur lors de la génération du PDF";
        // The callback opens _finalPdfPath with the system handler: the merged PDF after a
        // successful merge, otherwise the folder.
        infoBoxModal.ShowInfo("EXPORT DP", infoBoxMessage, () => { Application.OpenURL(_finalPdfPath); }, TextAlignmentOptions.Center);

        loadingCanvas.SetActive(false);
    }

    /// <summary>
    /// Opens a single-folder picker with no title or start folder. Example: choosing C:/Out returns
    /// "C:/Out/"; the trailing slash lets SaveScreenShoot and Capture build file paths by plain
    /// concatenation.
    /// </summary>
    private string AskPathDialog()
    {
        string[] paths = StandaloneFileBrowser.OpenFolderPanel("", "", false);

        if (paths == null || paths.Length == 0)
        {
            return "";
        }

        StringBuilder userPathBuilder = new StringBuilder();
        for (int i = 0; i < paths.Length; ++i)
        {
            userPathBuilder.Append(paths[i]);
        }

        return userPathBuilder.ToString() + "/";
    }

    /// <summary>
    /// Renders the screenshot camera at A4size and writes the JPEG to userPath + name.
    /// </summary>
    private void SaveScreenShoot(GameObject pdf, string userPath, string name)
    {
        byte[] bytes = CaptureRectTransform(pdf.GetComponent<RectTransform>(), (int)A4size.x, (int)A4size.y).EncodeToJPG();
        string path = userPath + name;
        File.WriteAllBytes(path, bytes);
        Debug.Log("Exporting to " + path);
    }

    /// <summary>
    /// The output is whatever screenshotCamera currently sees, so it relies on AdjustCameratoRect
    /// having framed the page; the camera target and active texture are reset before returning.
    /// </summary>
    public Texture2D CaptureRectTransform(RectTransform rectTransform, int sizeX, int sizeY)
    {
        RenderTexture rt = new RenderTexture(sizeX, sizeY, 24);
        RenderTexture.active = rt;

        screenshotCamera.targetTexture = rt;
        // Render draws into rt, and ReadPixels copies from RenderTexture.active, hence both are
        // set before reading.
        screenshotCamera.Render();

        Texture2D texture = new Texture2D(sizeX, sizeY, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, sizeX, sizeY), 0, 0);
        texture.Apply();

        RenderTexture.active = null;
        screenshotCamera.targetTexture = null;

        return texture;
    }

    /// <summary>
    /// Fits the orthographic camera to the rect's world bounds: half the world height becomes
    /// orthographicSize and width/height the aspect. Example: a rect 8 units wide and 11.3 high
    /// gives size 5.65 and aspect ≈0.708, centred on the rect at the camera's current z.
    /// </summary>
    private void AdjustCameratoRect(RectTransform rectTransform)
    {
        Debug.Log("AdjustCameratoRect");

        screenshotCamera.orthographic = true;

        Vector3[] worldCorners = new Vector3[4];
        rectTransform.GetWorldCorners(worldCorners);

        Vector3 bottomLeft = worldCorners[0];
        Vector3 topRight = worldCorners[2];

        Vector3 center = (bottomLeft + topRight) / 2;
        float width = topRight.x - bottomLeft.x;
        float height = topRight.y - bottomLeft.y;

        screenshotCamera.orthographicSize = height / 2;
        screenshotCamera.aspect = width / height;
        Debug.LogFormat("Aspect: {0} , {1}", screenshotCamera.aspect, screenshotCamera.orthographicSize);

        screenshotCamera.transform.position = new Vector3(center.x, center.y, screenshotCamera.transform.position.z);
        screenshotCamera.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Captures the screen area a RectTransform covers through uiCamera and writes it as JPEG to
    /// userPath + name. The corners become screen pixels, the camera's pixelRect is narrowed to
    /// that box and rendered into a texture of the same size; the target and active texture are
    /// cleared afterwards, while pixelRect keeps the new value.
    /// </summary>
    public void Capture(RectTransform targetRectTransform, Camera uiCamera, string userPath, string name)
    {
        if (targetRectTransform == null || uiCamera == null)
        {
            Debug.LogError("Target RectTransform or UI Camera is not assigned.");
            return;
        }

        // Get the world corners of the RectTransform
        Vector3[] worldCorners = new Vector3[4];
        targetRectTransform.GetWorldCorners(worldCorners);

        // Convert world corners to screen position
        Vector2 bottomLeft = uiCamera.WorldToScreenPoint(worldCorners[0]);
        Vector2 topRight = uiCamera.WorldToScreenPoint(worldCorners[2]);

        // Calculate width and height
        int width = (int)(topRight.x - bottomLeft.x);
        // The casts truncate to whole pixels; e.g. corners at x 100.2 and 612.9 give a width of
        // 512.
        int height = (int)(topRight.y - bottomLeft.y);

        Debug.Log(width + " : " + height);

        // Create a RenderTexture
        RenderTexture renderTexture = new RenderTexture(width, height, 24);
        uiCamera.targetTexture = renderTexture;

        // Set the camera's pixelRect to the RectTransform dimensions
        uiCamera.pixelRect = new Rect(bottomLeft.x, bottomLeft.y, width, height);

        // Render the specific RectTransform
        uiCamera.Render();

        // Read the RenderTexture into a Texture2D
        Texture2D screenshotTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
        RenderTexture.active = renderTexture;
        screenshotTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        screenshotTexture.Apply();

        byte[] bytes = screenshotTexture.EncodeToJPG();
        File.WriteAllBytes(userPath + name, bytes);

        // Clean up
        uiCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(renderTexture);
        Destroy(screenshotTexture);
    }

    /// <summary>
    /// Clones the page under pdfParent so the scene object itself is not moved, shows the requested
    /// sub-page, centres the clone, captures it through uiCapture and returns the JPEG bytes; with
    /// createPdf it also writes pdfName via SavePDF. pageIndex -1 leaves the clone's default page.
    /// </summary>
    private byte[] ScreenshotPDF(GameObject pdf, string userPath, string name, string pdfName, bool createPdf = false, int pageIndex = -1)
    {
        // Parent the image
        GameObject pdfCopy = Instantiate(pdf, pdfParent.transform);

        // For specific indexes, show the page given
        if (pageIndex != -1)
        {
            PdfAdditionalPagesHolder addPages = pdfCopy.GetComponent<PdfAdditionalPagesHolder>();
            if (addPages != null)
            {
                addPages.ActivatePage(pageIndex);
            }
        }

        // Matched against the image name, so DP2.jpg clones take this path; the clone's arrow
        // script is disabled and its local position copied from the source arrow so the captured
        // arrow matches the source.
        if (name.Contains("DP2"))
        {
            MovableInstantiatedObjectScript targetReferenceScript =
                 pdf.GetComponentInChildren<MovableInstantiatedObjectScript>();
            MovableInstantiatedObjectScript copiedReferenceScript = pdfCopy.GetComponentInChildren<MovableInstantiatedObjectScript>();

            if (copiedReferenceScript != null)
            {
                copiedReferenceScript.gameObject.AddComponent<RectTransform>();
                // Remove movableInstantiatedScript from new arrow in order to avoid position changers
                copiedReferenceScript.enabled = false;
                Debug.Log(string.Format("Setting local position {0} ::: {1}", copiedReferenceScript.transform.localPosition, targetReferenceScript.transform.localPosition));
                //## FIX FOR ARROW IN DP2
                copiedReferenceScript.transform.localPosition = targetReferenceScript.transform.localPosition;
            }
        }

        RectTransform pdfCopyRectTransform = pdfCopy.GetComponent<RectTransform>();
        // Centred anchors and pivot make the position assignment below put the clone's centre on
        // pdfParent's position, whatever anchoring the prefab had.
        pdfCopyRectTransform.anchorMin = new Vector2(.5f, .5f);
        pdfCopyRectTransform.anchorMax = new Vector2(.5f, .5f);
        pdfCopyRectTransform.pivot = new Vector2(.5f, .5f);

        // If i inline this line, parent jumps a little bit even if this gameObject IsActive is false
        (pdfCopy).transform.position = pdfParent.transform.position;
        byte[] bytes = uiCapture.CaptureScreenshot();

        // Just in case to test each page individually
        if (createPdf)
        {
            SavePDF(userPath, name, bytes, pdfName);
        }

        // Destroy only takes effect at the end of the frame, so deactivating first hides the clone
        // from any capture made later in this frame.
        pdfCopy.SetActive(false);
        Destroy(pdfCopy);

        return bytes;
    }

    /// <summary>
    /// Writes one image as a single-page PDF at userPath/pdfName. The default iTextSharp Document
    /// is A4 (595x842 pt); the image is compressed first, then scaled to fit 545x792 pt keeping its
    /// ratio. Example: a 2479x3508 capture scales by 545/2479 ≈ 0.22 to about 545x771 pt. Any
    /// exception is logged and sets _exportFailed instead of stopping the export.
    /// </summary>
    private void SavePDF(string userPath, string imageName, byte[] bytes, string pdfName)
    {
        try
        {
            // Create a new document with A4 size
            iTextSharp.text.Document doc = new iTextSharp.text.Document();

            string filePath = Path.Combine(userPath, pdfName);

            // Create a PDF writer to write the document to a local directory
            PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(filePath, FileMode.Create));
            doc.Open();

            byte[] compressedData = CompressImage(bytes, _screenSizeA4.x, _screenSizeA4.y, _compressionQuality);
            iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(compressedData);
            img.ScaleToFit(doc.PageSize.Width - 50, doc.PageSize.Height - 50);
            doc.Add(img);

            doc.Close();
        }
        catch (Exception e)
        {
            Debug.LogError("Error saving PDF: " + e.Message);
            _exportFailed = true;
        }

    }

    // Should not be used unless we change technology for SFB
    private byte[] ExportPDF(string userPath, string imageName, GameObject pdf, string pdfName, bool createPdf = false)
    {

        // Create a RenderTexture for offscreen rendering
        RenderTexture renderTexture = new RenderTexture((int)A4size.x, (int)A4size.y, 24);
        // Renders screenshotCamera straight into an A4size texture rather than going through
        // uiCapture, then hides the pdf object; with createPdf the JPEG goes into the PDF without
        // CompressImage.
        screenshotCamera.targetTexture = renderTexture;

        Texture2D screenshotTexture = new Texture2D((int)A4size.x, (int)A4size.y, TextureFormat.RGB24, false);

        // Update the camera position & size
        screenshotCamera.Render();

        // Save the image
        RenderTexture.active = renderTexture;
        screenshotTexture.ReadPixels(new Rect(0, 0, A4size.x, A4size.y), 0, 0);

        screenshotTexture.Apply();
        screenshotCamera.targetTexture = null;
        RenderTexture.active = null; // added to avoid errors
        Destroy(renderTexture);
        pdf.SetActive(false);


        byte[] bytes = screenshotTexture.EncodeToJPG();

        if (createPdf)
        {
            // Create a new document with A4 size
            iTextSharp.text.Document doc = new iTextSharp.text.Document();

            string filePath = Path.Combine(userPath, pdfName);

            // Create a PDF writer to write the document to a local directory
            PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(filePath, FileMode.Create));

            doc.Open();
            iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(bytes);
            img.ScaleToFit(doc.PageSize.Width - 50, doc.PageSize.Height - 50);
            doc.Add(img);
            doc.Close();
        }
        return bytes;
    }

    /// <summary>
    /// Second stage of a combined export: puts every capture on its own page of DP.pdf, then merges
    /// intro, cerfa and DP.pdf in that order into the final file. On merge failure it sets
    /// _exportFailed, points _finalPdfPath at the folder and leaves the temporary files; on success
    /// it deletes Page1.pdf and DP.pdf.
    /// </summary>
    private IEnumerator ExportCombinedPDf(List<byte[]> bytes, string userPath)
    {
        string filePath = Path.Combine(userPath, "DP.pdf");
        bool combinedPdfCreated = false;

        // 1,2,3,5,6,7 (Compiled PDF)
        if (bytes != null && bytes.Count > 0)
        {
            Document document = new Document();
            FileStream fileStream = new FileStream(filePath, FileMode.Create);
            // Don knwo if this can be removed... :S
            PdfWriter.GetInstance(document, fileStream);

            document.Open();

            // Progress counts images, not DP entries, so extra pages and DP3_2 each add a step.
            int bytesCount = bytes.Count;
            int currentByte = 0;

            foreach (byte[] byteArray in bytes)
            {
                byte[] compressedData = CompressImage(byteArray, _screenSizeA4.x, _screenSizeA4.y, _compressionQuality);
                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(compressedData);
                img.ScaleToFit(document.PageSize.Width - 50, document.PageSize.Height - 50);
                document.Add(img);
                currentByte++;

                loadingText.text = string.Format("Génération du PDF... {0}/{1}", currentByte, bytesCount);
                yield return new WaitForSeconds(0.15f);
            }

            document.Close();
            combinedPdfCreated = true;
        }


        loadingText.text = "Finalisation... ";
        yield return new WaitForSeconds(0.1f);

        string introPath = Path.Combine(userPath, _introPathFileName);

        List<string> mergedPdfs = new List<string>();
        // The list order is the page order of the result; CombinePdfs logs and skips any listed
        // path that does not exist.
        if (toggleIntroPage.isOn)
            mergedPdfs.Add(introPath);
        if (toggleCerfa.isOn && File.Exists(cerfaPdfSavePath))
            mergedPdfs.Add(cerfaPdfSavePath);
        if (combinedPdfCreated)
            mergedPdfs.Add(filePath);

        // Get the destination PDF name depending on user input
        // If no text, naem is default..
        string pdfName = "";
        // Example: "Maison" gives "Maison_Declaration de travaux.pdf"; an empty field gives the
        // bare default name.
        if (string.IsNullOrEmpty(nameInputfield.text))
        {
            pdfName = "Declaration de travaux.pdf";
        }
        else
        {
            pdfName = nameInputfield.text + "_" + "Declaration de travaux.pdf";
        }

        _finalPdfPath = Path.Combine(userPath, pdfName);
        if (!CombinePdfs(mergedPdfs.ToArray(), _finalPdfPath))
        {
            _exportFailed = true;
            _finalPdfPath = userPath;
            yield break;
        }

        // clear intro and pdfs
        if (File.Exists(introPath))
        {   
            File.Delete(introPath);
        }
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

    }

    /// <summary>
    /// Compress an image to match a certain maximum width and height, optionally with a given JPEG quality.
    /// </summary>
    /// <param name="originalBytes">Original image data as a byte array.</param>
    /// <param name="maxWidth">Maximum width for the resized image.</param>
    /// <param name="maxHeight">Maximum height for the resized image.</param>
    /// <param name="quality">JPEG quality (0-100), default is 70.</param>
    /// <returns>Compressed image data as a byte array.</returns>
    private byte[] CompressImage(byte[] originalBytes, int maxWidth, int maxHeight, int quality = 70)
    {
        // Load the original image from bytes into a temporary Texture2D
        Texture2D tempTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        // LoadImage resizes the 2x2 placeholder to the decoded image's dimensions.
        ImageConversion.LoadImage(tempTexture, originalBytes, false);

        // The smaller ratio wins and is capped at 1, so images are only shrunk. Example: 4960x7016
        // against 2480x3508 gives 0.5 and 2480x3508; a 2479x3508 capture keeps its size.
        float scale = Mathf.Min((float)maxWidth / tempTexture.width, (float)maxHeight / tempTexture.height);
        if (scale > 1f) scale = 1f;
        int newWidth = Mathf.RoundToInt(tempTexture.width * scale);
        int newHeight = Mathf.RoundToInt(tempTexture.height * scale);

        RenderTexture rt = RenderTexture.GetTemporary(newWidth, newHeight);
        RenderTexture.active = rt;
        // Blit rescales into the temporary texture; ReadPixels then copies from the active
        // texture, so rt stays active until the read.
        Graphics.Blit(tempTexture, rt);

        Texture2D resizedTexture = new Texture2D(newWidth, newHeight, TextureFormat.RGB24, false);
        resizedTexture.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        resizedTexture.Apply();

        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt);

        // Encode the resized texture to a JPEG with the desired quality
        byte[] compressedBytes = resizedTexture.EncodeToJPG(quality);

        // Both textures are destroyed here, so only the returned bytes outlive the call.
        Destroy(tempTexture);
        Destroy(resizedTexture);

        return compressedBytes;
    }


    /// <summary>
    /// Copies every page of each existing source, in array order, into outputPdf and returns true;
    /// missing sources are logged and skipped. Any exception, such as an unreadable PDF, is logged
    /// and returns false, which ExportCombinedPDf turns into the error message.
    /// </summary>
    private bool CombinePdfs(string[] sourcePdfs, string outputPdf)
    {
        try
        {
            // The using block closes the output stream even when an exception escapes mid-copy.
            using (FileStream outputPdfStream = new FileStream(outputPdf, FileMode.Create))
            {
                Document document = new Document();
                PdfCopy pdfCopy = new PdfCopy(document, outputPdfStream);
                document.Open();

                foreach (string pdfPath in sourcePdfs)
                {
                    if (!string.IsNullOrEmpty(pdfPath) && File.Exists(pdfPath))
                    {
                        iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdfPath);
                        // PdfReader numbers pages from 1, hence 1 to NumberOfPages inclusive.
                        for (int i = 1; i <= reader.NumberOfPages; i++)
                        {
                            PdfImportedPage page = pdfCopy.GetImportedPage(reader, i);
                            pdfCopy.AddPage(page);
                        }
                        reader.Close();
                    }
                    else
                    {
                        Debug.LogError("Source PDF not found: " + pdfPath);
                    }
                }

                document.Close();
            }
            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error combining PDFs: " + e.Message);
            return false;
        }
    }

}
