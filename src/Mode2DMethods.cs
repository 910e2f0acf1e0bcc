/*
 * Loads a PDF from the given path, or from a native open-file dialog when the path is empty, and
 * renders its first page to a bilinear, anisotropic texture. If opening that file throws, the
 * constructor's path is opened instead, and an invalid document yields null.
 */
using SFB;
using UnityEngine;

public class Mode2DMethods
{
    private string defaultPDFpath;
    public Mode2DMethods(string defaultPDFpath)
    {
        this.defaultPDFpath = defaultPDFpath;
    }
    public Texture2D OpenPDF(Vector2 A4, string sOpenPath = "")
    {
        if (sOpenPath.Length == 0)
        {
            string[] filters = { "pdf", "*" };
            sOpenPath = NativePanels.OpenFileDialog(filters);
        }
        Paroxe.PdfRenderer.PDFDocument document;
        try
        {
            document = new Paroxe.PdfRenderer.PDFDocument(sOpenPath);
        }
        catch
        {
            document = new Paroxe.PdfRenderer.PDFDocument(defaultPDFpath); //windows builder bug, force default in this case!
        }


        if (document.IsValid)
        {
            Paroxe.PdfRenderer.PDFRenderer renderer = new Paroxe.PdfRenderer.PDFRenderer();
            // The vector's components are truncated to whole pixels, so a size of 841.9 by 1190.6
            // renders at 841 by 1190.
            var tex = renderer.RenderPageToTexture(document.GetPage(0), (int)A4.x, (int)A4.y);
            tex.filterMode = FilterMode.Bilinear;
            tex.anisoLevel = 8;
            return tex;
        }
        return null;
    }

    public void SetMaxResolution()
    {
    }
}
