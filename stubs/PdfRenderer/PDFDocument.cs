// Stand-in for Paroxe.PdfRenderer: only the members the project calls; pages are read with iTextSharp, rendered blank.
using System;
using System.IO;
using System.Text;
using iTextSharp.text.pdf;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    // A PDF file read with iTextSharp: its page count and page sizes (in points) are real.
    // A missing file throws (as reading it does); a file that is not a PDF gives an invalid document.
    public class PDFDocument
    {
        readonly Vector2[] pageSizes = new Vector2[0];

        public PDFDocument(string filePath) : this(filePath, "") { }

        public PDFDocument(string filePath, string password)
        {
            byte[] data = File.ReadAllBytes(filePath);
            try
            {
                var reader = string.IsNullOrEmpty(password)
                    ? new PdfReader(data)
                    : new PdfReader(data, Encoding.UTF8.GetBytes(password));
                pageSizes = new Vector2[reader.NumberOfPages];
                for (int i = 0; i < pageSizes.Length; i++)
                {
                    var box = reader.GetPageSizeWithRotation(i + 1);
                    pageSizes[i] = new Vector2(box.Width, box.Height);
                }
                reader.Close();
                IsValid = true;
            }
            catch (Exception e)
            {
                Debug.LogError("PDFDocument: cannot read " + filePath + ": " + e.Message);
            }
        }

        public bool IsValid { get; private set; }

        public PDFPage GetPage(int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= pageSizes.Length)
                throw new ArgumentOutOfRangeException(nameof(pageIndex), $"The document has {pageSizes.Length} page(s).");
            return new PDFPage(pageIndex, pageSizes[pageIndex]);
        }
    }

    // One page of a document: its index and its size in points.
    public class PDFPage
    {
        internal PDFPage(int pageIndex, Vector2 size)
        {
            PageIndex = pageIndex;
            Size = size;
        }

        internal int PageIndex { get; }
        internal Vector2 Size { get; }
    }

    // Nothing is drawn: a rendered page is a white texture of the asked size.
    public class PDFRenderer
    {
        public Texture2D RenderPageToTexture(PDFPage page, int width, int height)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            var white = new Color32[width * height];
            for (int i = 0; i < white.Length; i++) white[i] = new Color32(255, 255, 255, 255);
            texture.SetPixels32(white);
            texture.Apply();
            return texture;
        }
    }
}
