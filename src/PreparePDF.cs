/*
 * Renders the first page of two bundled PDFs into textures, putting the default canvas on every
 * pdf image and the cover page on the intro image. Awake records pdf1's rect size as the page
 * size, subscribes LoadPDF to LaodPhoto.OnClearData and loads once; OnDestroy unsubscribes. Both
 * textures are rendered once and cached, so later loads only reassign them.
 */
using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer;

public class PreparePDF : MonoBehaviour
{
    [SerializeField] private RawImage introPage;

    [Space]

    [SerializeField] private RawImage pdf;
    [SerializeField] private RawImage pdf1;
    [SerializeField] private RawImage pdf2;
    [SerializeField] private RawImage pdf3;
    [SerializeField] private RawImage pdf6;
    [SerializeField] private RawImage pdf7;
    [SerializeField] private RawImage pdf8;
    private string defaultPDFpathDP = Application.streamingAssetsPath + @"/PDF_Canvas_DP.pdf";
    private string introPDFpathDP = Application.streamingAssetsPath + @"/PAGE_DE_GARDE.pdf";
    
    private Vector2 A4;
    private float qualityLevel = 3;
    private Texture2D loadedDefaultTexture;
    private Texture2D loadedIntroTexture;
    

    private void Awake()
    {
        LaodPhoto.OnClearData += LoadPDF;
        // Must be set before LoadPDF, because SetPDF sizes the render from it.
        A4 = new Vector2 (pdf1.rectTransform.rect.width, pdf1.rectTransform.rect.height);
		LoadPDF();
    }
    public RawImage GetPdf()
    {
        return pdf1;
    }

    public Vector2 GetPdfSize()
    {
        return A4;
    }

	private void LoadPDF()
	{
		// Only the first call renders; a clear event reuses the cached texture to reset every page
		// image to the blank canvas.
		if (loadedDefaultTexture == null)
			loadedDefaultTexture = SetPDF(defaultPDFpathDP);
		Texture2D defaultTexture = loadedDefaultTexture;
		// pdf is optional, while the six numbered images must be assigned.
		if (pdf != null)
			pdf.texture = defaultTexture;
		pdf1.texture = defaultTexture;
		pdf2.texture = defaultTexture;
		pdf3.texture = defaultTexture;
		pdf6.texture = defaultTexture;
		pdf7.texture = defaultTexture;
		pdf8.texture = defaultTexture;
		if (loadedIntroTexture == null)
			loadedIntroTexture = SetPDF(introPDFpathDP);
		introPage.texture = loadedIntroTexture;
	}

	private Texture2D SetPDF(string path)
    {
        var renderer = new Paroxe.PdfRenderer.PDFRenderer();
        var doc = new Paroxe.PdfRenderer.PDFDocument(path);
		// Renders at qualityLevel times the on-screen size, e.g. a 600x848 rect gives an 1800x2544
		// texture.
		var pdf = renderer.RenderPageToTexture(doc.GetPage(0), (int)(A4.x * qualityLevel), (int)(A4.y * qualityLevel));
		pdf.filterMode = FilterMode.Trilinear;
		pdf.anisoLevel = 8;
		return pdf;
	}

    private void OnDestroy()
    {
        LaodPhoto.OnClearData -= LoadPDF;
    }
}
