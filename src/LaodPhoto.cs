using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.UI;
using Zalnorel.Global;
using System.Linq;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Zalnorel.Tools;
using RentaRa.Managers;
/// <summary>
/// Implements ISaveLoadInterface, so a SaveLoadDataController above it in the hierarchy calls its
/// Save, Load and Clear.
/// </summary>
public class LaodPhoto: MonoBehaviour, ISaveLoadInterface
{
    [SerializeField]
    private Button changeLogoButton;
    [SerializeField]
    private Button deleteLogoButton;
    [Space()]
    [SerializeField]
    private RawImage imageWithoutPool;
    [SerializeField]
    private RectTransform imageWithoutPoolSizeRefrence;
    [SerializeField]
    private RawImage imageWithPool;
    [SerializeField]
    private RectTransform imageWithPoolSizeRefrence;
    [Space()]
    [SerializeField]
    private RawImage originalImageDP7;
    [SerializeField] private RectTransform imageSizeRefRectDP7;
    [Space()]
    [SerializeField]
    private GameObject logo;
    [SerializeField]
    private RawImage logoMini;
    [SerializeField]
    private RawImage pdf;
    [Space()]
    [SerializeField]
    private Texture2D startLogoTexture2D;
    [SerializeField]
    private Texture2D startLogoMiniTexture2D;
    [SerializeField]
    private Texture2D defaultTexture;
    /// <summary>
    /// Source of the two textures that WaitTillScreenshot reads after its delay.
    /// </summary>
    [SerializeField]
    private TextureSource texSource;
    [Space()]
    [SerializeField]
    private List<RawImage> listPDFToRepalce = new List<RawImage>();
    /// <summary>
    /// Images whose textures Save encodes. Start gives the default texture to the first three.
    /// </summary>
    [SerializeField]
    private RawImage[] imagesToSaveLoadArray;
    [SerializeField]
    private Tab_DP tab_DP;
    /// <summary>
    /// Holds the texture from the latest load. Start and each load coroutine replace it.
    /// </summary>
    private Texture2D _textureTemp;
    /// <summary>
    /// size is the imageWithPool rect size read in Start, and it is the box used by the
    /// two-argument ResizeImage. newSize and newSizeLogoMini keep the last fitted results.
    /// </summary>
    private Vector2 aspectRatio, size,newSize, newSizeLogoMini;
    private Vector2 logoSize;
    /// <summary>
    /// Static, so the getters serve callers that have no reference to this component. Every
    /// instance writes the same field and the last write wins.
    /// </summary>
    private static Vector2 logoNewSize ;
    private static Texture2D logoTexture;
    private Vector2 logoMiniSize;
    private static Vector2 logoMiniNewSize;
    private static Texture2D logoMiniTexture;
    /// <summary>
    /// Set in Start to LogoImageDP.png under persistentDataPath. SaveLogoImage overwrites the file
    /// at this path, and Start reads it back on the next run.
    /// </summary>
    string imageSaveDataPath;
    public static event Action< Vector2,Texture2D> OnChangeLogoTexture;
    public static event Action<Vector2, Texture2D> OnChangeLogoMiniTexture;
    public static event Action<int> OnChangePDFImage;
    string defaultPDFpath;
    private Vector2 pdfSize;
    /// <summary>
    /// Multiplier from the PDF rect size to render resolution. For example, a 400x300 rect renders
    /// at 1200x900.
    /// </summary>
    private float qualityLevel = 3;
    public static event Action OnClearData;
    /// <summary>
    /// Rect sizes are captured first because ResizeLogo, ResizeLogoMini and ResizeImage fit into
    /// them. Logo priority runs as follows: a PNG saved by SaveLogoImage wins, then the GameManager
    /// logo, then the serialized start textures.
    /// </summary>
    void Start()
    {
        defaultPDFpath = $"{Application.streamingAssetsPath}/EmptyPDF";
        aspectRatio = new Vector2(4, 3);
        size = imageWithPool.GetComponent<RectTransform>().rect.size;
        pdfSize = pdf.GetComponent<RectTransform>().rect.size;
        logoSize = logo.GetComponent<RectTransform>().rect.size;
        logoMiniSize = logoMini.GetComponent<RectTransform>().rect.size;
        // Until a logo is fitted, the getters report the full rect sizes.
        logoNewSize = logoSize;
        logoMiniNewSize = logoMiniSize;

        if (GameManager.Instance.GetLogo() != null)
        {
            // The GameManager logo replaces both start textures, so the delete button and Clear
            // later fall back to it rather than to the serialized ones.
            startLogoTexture2D = GameManager.Instance.GetLogo();
            startLogoMiniTexture2D = GameManager.Instance.GetLogo();
            ResizeLogo(startLogoTexture2D);
            ResizeLogoMini(startLogoMiniTexture2D);
            Debug.Log("Using saved logo from game manager");
        }
        else
        {

            Debug.Log("No logo found, using default logo.");
        }

        // With no GameManager logo, the logo statics hold the serialized textures while their
        // sizes stay the unfitted rect sizes.
        logoTexture = startLogoTexture2D;
        logoMiniTexture = startLogoMiniTexture2D;
        // Entries from index 3 on keep whatever texture they already had.
        for (int i = 0; i < imagesToSaveLoadArray.Length; i++)
        {
            if (i < 3) // Redimensionner les images de SW1 à SW3
            {
                ResizeImage(imagesToSaveLoadArray[i], defaultTexture);
            }
        }

        changeLogoButton.onClick.AddListener(() =>
        {
            ChangeLogo();
        });
        // Restores both logos to the start textures and overwrites the saved PNG with the start
        // logo. These are the same steps as Clear, without its event.
        deleteLogoButton.onClick.AddListener(() =>
        {
            ResizeLogoMini(startLogoMiniTexture2D);
            ResizeLogo(startLogoTexture2D);
            SaveLogoImage(startLogoTexture2D);
        });
        //Load logo image
        imageSaveDataPath = Path.Combine(Application.persistentDataPath, "LogoImageDP.png");
        // Returns null when no PNG has been saved, which leaves the logos chosen above.
        Texture2D logoImage = LoadTextureFromFile(imageSaveDataPath);
        if (logoImage != null)
        {
            _textureTemp = new Texture2D(logoImage.width, logoImage.height);
            _textureTemp = logoImage;
            // An image larger than 1920 wide or 1080 high gets a fitted size from
            // ResizeImagePreservingRatio. That size is handed to ImgUtils.Point, then Apply
            // commits the texture.
            if (_textureTemp.width > 1920 || _textureTemp.height > 1080)
            {

                Rect cam = Zalnorel.Tools.ImgUtils.ResizeImagePreservingRatio(_textureTemp.width, _textureTemp.height, 1920, 1080);
                Zalnorel.Tools.ImgUtils.Point(_textureTemp, (int)cam.width, (int)cam.height, true);
                _textureTemp.Apply();
            }
            ResizeLogo(_textureTemp);
            ResizeLogoMini(_textureTemp);
            // Rewrites the file, so a downscaled copy replaces an oversize one.
            SaveLogoImage(_textureTemp);
        }

    }



    /// <summary>
    /// Runs on every enable, and on the first one Unity calls it before Start. The two-second wait
    /// also lets Start fill size before ResizeImage reads it.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(WaitTillScreenshot());
    }


    private IEnumerator WaitTillScreenshot()
    {
        //Wait for few seconds so that Take screenshot and reset camera is been called.If not the camera perspective property affects.
        yield return new WaitForSeconds(2f);


        // imageWithoutPool is fitted into its own reference rect, originalImageDP7 into a box
        // bounded by its reference rect, and imageWithPool into size.
        ResizeImage(imageWithoutPool, texSource.GetTextureWithoutPool(), imageWithoutPoolSizeRefrence.rect.size);
        ResizeImageWithMaxConstraints(originalImageDP7, texSource.GetTextureWithoutPool(), imageSizeRefRectDP7.rect.size.x, imageSizeRefRectDP7.rect.size.y);
        ResizeImage(imageWithPool, texSource.GetTextureWithPool());
      

       

    }



    /// <summary>
    /// The static getters return whatever the latest ResizeLogo or ResizeLogoMini call stored, or
    /// the values set in Start.
    /// </summary>
    public static Vector2 GetLogoSize()
    {
      
        return logoNewSize;
        
    }

    public static Texture2D GetLogoTexture()
    {
        return logoTexture;

    }
    public static Vector2 GetLogoMiniSize()
    {
        
        return logoMiniNewSize;
       
    }

    public static Texture2D GetLogoMiniTexture()
    {
       return logoMiniTexture;

    }

    /// <summary>
    /// onCompleted gets false at once when the dialog returns no path. Otherwise, after loading, it
    /// gets whether the texture changed. A refRect, when given, switches sizing to
    /// ResizeImageWithMaxConstraints using its sizeDelta.
    /// </summary>
    public void ChangeImage(RawImage imageToReplace,Action<bool> onCompleted, RectTransform refRect =null)
    {
        string path = NativePanels.OpenFileDialog(
            new[]{
                "jpg",
                "jpeg",
                "png",
                "*"
            });

        if (!string.IsNullOrEmpty(path))
        {
           
            StartCoroutine(WaitLoadStandaloneImage(imageToReplace, path, refRect, onCompleted));
           
        }
        else
        {
            onCompleted?.Invoke(false);
        }
       
    }

    /// <summary>
    /// Waits for the loading of the image and passes callback for on completion of loading
    /// </summary>
    IEnumerator WaitLoadStandaloneImage(RawImage imageToReplace,string sOpenPath, RectTransform refRect, System.Action<bool> onCompleted)
    { 
        // Comparing references works because a successful load assigns a newly created texture,
        // while a request error leaves the old one, so a failed request reports false.
        Texture previous = imageToReplace.texture;
        yield return StartCoroutine(LoadStandaloneImg(sOpenPath, imageToReplace, refRect));
        onCompleted?.Invoke(imageToReplace.texture != previous);
    }

    /// <summary>
    /// Variant with no callback or reference rect; the image is sized by the 4:3 ResizeImage into
    /// size.
    /// </summary>
    public void ChangeImage(RawImage imageToReplace)
    {
        string path = NativePanels.OpenFileDialog(
            new[]{
                "jpg",
                "jpeg",
                "png",
                "*"
            });

        if (!string.IsNullOrEmpty(path))
        {
            StartCoroutine(LoadStandaloneImg(path, imageToReplace));
        }
    }

    /// <summary>
    /// Reads the local file through WWW by turning the path into a file URI. On a request error it
    /// only logs. In both cases it yields MemoryController.ClearMemory before finishing.
    /// </summary>
    IEnumerator LoadStandaloneImg(string s, RawImage imageToReplace, RectTransform refRect = null)
    {
        Uri uri = new Uri(s);
        using (WWW www = new WWW(uri.AbsoluteUri))
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("LoadStandaloneImg logo: " + www.error);
            }
            else
            {
                // A 1x1 texture is enough because LoadImageIntoTexture resizes it to the decoded
                // image.
                _textureTemp = new Texture2D(1, 1);
                www.LoadImageIntoTexture(_textureTemp);

                if (_textureTemp.width > 1920 || _textureTemp.height > 1080)
                {

                    Rect cam = Zalnorel.Tools.ImgUtils.ResizeImagePreservingRatio(_textureTemp.width, _textureTemp.height, 1920, 1080);
                    Zalnorel.Tools.ImgUtils.Point(_textureTemp, (int)cam.width, (int)cam.height, true);
                    _textureTemp.Apply();
                }

                if (refRect != null)
                {//double scale with max constraints  
                    // sizeDelta gives the rect's real size only when its anchors coincide, so
                    // refRect is expected to be sized that way.
                    ResizeImageWithMaxConstraints(imageToReplace, _textureTemp, refRect.sizeDelta.x, refRect.sizeDelta.y);
                }
                else
                {
                    ResizeImage(imageToReplace, _textureTemp);
                }

                www.Dispose();

                yield return new WaitForEndOfFrame();
            }

            yield return MemoryController.ClearMemory();
        }
        
        
        PC.objLightConfiguration.UpdateNightMode(DayNightModeEnum.Day);
    }
    /// <summary>
    /// Redimensionne l'image de la balise "imageMagasinDisplayManager" pour ne pas qu'elle soit deformée
    /// </summary>
    private void ResizeImage(RawImage rawImage,Texture2D tex)
    {
        RectTransform img = rawImage.GetComponent<RectTransform>();
        float ratioX = tex.width / aspectRatio.x;
        float ratioY = tex.height / aspectRatio.y;
        if (ratioX > ratioY)
        {
            newSize = new Vector2((int)size.x, (int)(size.y * ratioY / ratioX));
        }
        else
        {
            newSize = new Vector2((int)(size.x * ratioX / ratioY), (int)size.y);
        }
        img.sizeDelta = new Vector2(newSize.x, newSize.y);
        rawImage.texture = tex;

    }

    /// <summary>
    /// Same 4:3 fitting as the two-argument overload, but into customSize, and it leaves the shared
    /// newSize field alone.
    /// </summary>
    public void ResizeImage(RawImage rawImage, Texture2D tex, Vector2 customSize)
    {
        RectTransform img = rawImage.GetComponent<RectTransform>();
        float ratioX = tex.width / aspectRatio.x;
        float ratioY = tex.height / aspectRatio.y;

        Vector2 tempSize = Vector2.zero;
        if (ratioX > ratioY)
        {
            tempSize = new Vector2((int)customSize.x, (int)(customSize.y * ratioY / ratioX));
        }
        else
        {
            tempSize = new Vector2((int)(customSize.x * ratioX / ratioY), (int)customSize.y);
        }
        img.sizeDelta = new Vector2(tempSize.x, tempSize.y);
        rawImage.texture = tex;

    }


    /// <summary>
    /// Fits tex inside maxWidth by maxHeight while keeping the texture's own proportions. A texture
    /// wider than the box takes the full width; otherwise it takes the full height. For example, a
    /// 1000x500 texture in a 400x300 box has ratio 2 against 1.33, giving 400x200.
    /// </summary>
    public void ResizeImageWithMaxConstraints(RawImage rawImage, Texture2D tex,float maxWidth,float maxHeight)
    {
        RectTransform img = rawImage.GetComponent<RectTransform>();

        float aspectRatio = (float)tex.width / (float)tex.height;
        float setRatio=maxWidth/maxHeight;
        Vector2 newSize;

        if (aspectRatio > setRatio)
        {
            newSize = new Vector2(maxWidth, maxWidth / aspectRatio);
        }
        else
        { newSize = new Vector2(maxHeight * aspectRatio, maxHeight);
        }
        img.sizeDelta = newSize;
        rawImage.texture = tex;

    }


    /// <summary>
    /// Same dialog as ChangeImage, but it loads through LoadStandaloneImgDP3, which sizes with the
    /// 4:3 ResizeImage.
    /// </summary>
    [System.Obsolete("ChangeImageDP3 is obsolete, use ChangeImage with a different logic and pass onCompletion action instead")]
    public void ChangeImageDP3(RawImage imageToReplace)
    {
        string path = NativePanels.OpenFileDialog(
            new[]{
                "jpg",
                "jpeg",
                "png",
                "*"
            });

        if (!string.IsNullOrEmpty(path))
        {
            StartCoroutine(LoadStandaloneImgDP3(path, imageToReplace));
        }
    }

    [System.Obsolete("ChangeImageDP3 is obsolete, use ChangeImage with a different logic and pass onCompletion action instead")]
    IEnumerator LoadStandaloneImgDP3(string s, RawImage imageToReplace)
    {
        Uri uri = new Uri(s);
        using (WWW www = new WWW(uri.AbsoluteUri))
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("LoadStandaloneImg logo:" + www.error);
            }
            else
            {
                _textureTemp = new Texture2D(1, 1);
                www.LoadImageIntoTexture(_textureTemp);

                if (_textureTemp.width > 1920 || _textureTemp.height > 1080)
                {

                    Rect cam = Zalnorel.Tools.ImgUtils.ResizeImagePreservingRatio(_textureTemp.width, _textureTemp.height, 1920, 1080);
                    Zalnorel.Tools.ImgUtils.Point(_textureTemp, (int)cam.width, (int)cam.height, true);
                    _textureTemp.Apply();
                }

                ResizeImage(imageToReplace, _textureTemp);

                www.Dispose();

                yield return new WaitForEndOfFrame();
            }

            yield return MemoryController.ClearMemory();
        }
    }

    /// <summary>
    /// Changer PDF
    /// </summary>
    [System.Obsolete("ChangePDF is obsolete, no need to resize pdf anymore")]
    public void ChangePDF(int index)
    {
        string path = NativePanels.OpenFileDialog(
          new[]{
                "pdf",
                "*"
          });

        if (!string.IsNullOrEmpty(path))
        {
            StartCoroutine(LoadStandalonePDF(path, listPDFToRepalce[index - 1]));
            OnChangePDFImage?.Invoke(index);
        }
    }


    [System.Obsolete("LoadStandalonePDF is obsolete, no need to resize pdf anymore")]
    IEnumerator LoadStandalonePDF(string s, RawImage imageToReplace)
    {
        Uri uri = new Uri(s);
        using (WWW www = new WWW(uri.AbsoluteUri))
        {
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("LoadStandalonePDF logo:" + www.error);
            }
            else
            {
                PDFDocument doc;
                // If the file cannot be opened as a PDF, the EmptyPDF from streaming assets is
                // rendered instead, so the slot still receives a page.
                try
                {
                    doc = new PDFDocument(s, "");
                }
                catch
                {
                    doc = new PDFDocument(defaultPDFpath, "");
                }

                Texture2D tex = new PDFRenderer().RenderPageToTexture(doc.GetPage(0), (int)(pdfSize.x * qualityLevel), (int)(pdfSize.y * qualityLevel));
                tex.filterMode = FilterMode.Bilinear;
                tex.anisoLevel = 8;
                imageToReplace.texture = tex;

                www.Dispose();

                yield return new WaitForEndOfFrame();
            }

            yield return MemoryController.ClearMemory();
        }
        PC.objLightConfiguration.UpdateNightMode(DayNightModeEnum.Day);
    }

    /// <summary>
    /// Reads, downscales, fits and saves a logo the user picks. A cancelled dialog does nothing.
    /// </summary>
    public void ChangeLogo()
    {
        string path = NativePanels.OpenFileDialog(
          new[]{
                "jpg",
                "jpeg",
                "png",
                "*"
          });

        if (!string.IsNullOrEmpty(path))
        {
            StartCoroutine(LoadStandaloneLogo(path));
        }
    }

    IEnumerator LoadStandaloneLogo(string s)
    {
        Uri uri = new Uri(s);
        using (WWW www = new WWW(uri.AbsoluteUri))
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("LoadStandaloneImg logo:" + www.error);
            }
            else
            {
         
                _textureTemp = new Texture2D(1, 1);
                www.LoadImageIntoTexture(_textureTemp);

                if (_textureTemp.width > 1920 || _textureTemp.height > 1080)
                {

                    Rect cam = Zalnorel.Tools.ImgUtils.ResizeImagePreservingRatio(_textureTemp.width, _textureTemp.height, 1920, 1080);
                    Zalnorel.Tools.ImgUtils.Point(_textureTemp, (int)cam.width, (int)cam.height, true);
                    _textureTemp.Apply();
                }
            
                // Both logo sizes come from the same texture. The PNG on disk is then replaced, so
                // the next Start loads this logo.
                ResizeLogo(_textureTemp);
                ResizeLogoMini(_textureTemp);
                SaveLogoImage(_textureTemp);

                www.Dispose();

                yield return new WaitForEndOfFrame();
            }

            yield return MemoryController.ClearMemory();
        }
        PC.objLightConfiguration.UpdateNightMode(DayNightModeEnum.Day);
    }

    /// <summary>
    /// Fits the texture into logoSize while keeping the texture's proportions, and the side with
    /// the larger ratio takes the full rect length. For example, a 400x400 texture in a 200x100
    /// rect gives ratios 2 and 4, so the result is 100x100. It stores size and texture in the
    /// statics and asks tab_DP to refresh, so tab_DP has to be assigned.
    /// </summary>
    private void ResizeLogo(Texture2D tex)
    {
        RectTransform img = logo.GetComponent<RectTransform>();

        float ratioX = tex.width / logoSize.x;
        float ratioY = tex.height / logoSize.y;
        if (ratioX > ratioY)
        {
            newSize = new Vector2((int)logoSize.x, (int)(logoSize.y * ratioY / ratioX));
        }
        else
        {
            newSize = new Vector2((int)(logoSize.x * ratioX / ratioY), (int)logoSize.y);
        }
        logoNewSize = new Vector2(newSize.x,newSize.y);
        logoTexture = tex;
        tab_DP.RefreshLogoImages();
    }

    /// <summary>
    /// Writes tex as PNG to imageSaveDataPath, overwriting any earlier file; a null texture writes
    /// nothing. Formats other than RGBA32 and ARGB32 are first copied pixel by pixel into a new
    /// RGBA32 texture, and that copy is what gets encoded.
    /// </summary>
    private void SaveLogoImage(Texture2D tex)
    {
        if (tex != null)
        {
            if (tex.format != TextureFormat.RGBA32 && tex.format != TextureFormat.ARGB32)
            {
                Texture2D convertedTexture = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
                convertedTexture.SetPixels(tex.GetPixels());
                convertedTexture.Apply();
                tex = convertedTexture;
            }

            byte[] imageBytes = tex.EncodeToPNG(); // Convert the Texture2D to a byte array
            File.WriteAllBytes(imageSaveDataPath, imageBytes); // Write the byte array to a file
            Debug.Log("Texture logo saved to " + imageSaveDataPath);
        }
    }

    /// <summary>
    /// Returns a texture sized to the stored PNG, or null when the file does not exist.
    /// </summary>
    private Texture2D LoadTextureFromFile(string filePath)
    {
        if (File.Exists(filePath))
        {
            byte[] imageBytes = File.ReadAllBytes(filePath); // Read the byte array from the file
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(imageBytes); // Load the image into the Texture2D
            Debug.Log("Texture logo loaded from " + filePath);
            return tex;
        }
        else
        {
            Debug.Log("File logo not found at " + filePath);
            return null;
        }
    }

    /// <summary>
    /// Same fitting as ResizeLogo, but against logoMiniSize and storing into the mini statics.
    /// Instead of refreshing tab_DP, it raises OnChangeLogoMiniTexture with the fitted size and
    /// texture.
    /// </summary>
    private void ResizeLogoMini(Texture2D tex)
    {
        RectTransform img = logoMini.GetComponent<RectTransform>();

        float ratioX = tex.width / logoMiniSize.x;
        float ratioY = tex.height / logoMiniSize.y;
        if (ratioX > ratioY)
        {
            newSizeLogoMini = new Vector2((int)logoMiniSize.x, (int)(logoMiniSize.y * ratioY / ratioX));
        }
        else
        {
            newSizeLogoMini = new Vector2((int)(logoMiniSize.x * ratioX / ratioY), (int)logoMiniSize.y);
        }
        logoMiniNewSize = new Vector2(newSizeLogoMini.x,newSizeLogoMini.y);
        logoMiniTexture = tex;
        OnChangeLogoMiniTexture?.Invoke(new Vector2(newSizeLogoMini.x, newSizeLogoMini.y), tex);
    }

    /// <summary>
    /// Pushes PNG bytes into DataContainer in this order: the logo, the two PDF slots, then every
    /// entry of imagesToSaveLoadArray. Each slot has to hold a Texture2D. The images go through
    /// DeCompress before encoding, and the lengths array is parallel to the byte arrays, with one
    /// entry per image.
    /// </summary>
    public void Save()
    {
        byte[] logoTextureBytes = logoTexture.EncodeToPNG();
        DataContainer.SetLogo(logoTextureBytes.Length, logoTextureBytes);
        byte[] pdf1TextureBytes = (listPDFToRepalce[0].texture as Texture2D).EncodeToPNG();
        DataContainer.SetPDF1(pdf1TextureBytes.Length, pdf1TextureBytes);
        byte[] pdf2TextureBytes = (listPDFToRepalce[1].texture as Texture2D).EncodeToPNG();
        DataContainer.SetPDF2(pdf2TextureBytes.Length, pdf2TextureBytes);

  


        byte[][] images = new byte[imagesToSaveLoadArray.Length][];
        int[] image_lengths = new int[imagesToSaveLoadArray.Length];

        for (int i = 0; i < imagesToSaveLoadArray.Length; i++)
        {
            var texture = imagesToSaveLoadArray[i].texture as Texture2D;
            texture.DeCompress();
            byte[] imageData = texture.EncodeToPNG();
            image_lengths[i] = imageData.Length;
            images[i] = imageData;
        }

        DataContainer.SetImages(image_lengths, images);
    }

    /// <summary>
    /// Reads back the logo and both PDF slots from DataContainer. An array of length 0 or 1 counts
    /// as no data and leaves the current texture in place. Logo bytes go through ResizeLogo and
    /// ResizeLogoMini, so the statics and listeners update, but the PNG file on disk is not
    /// rewritten.
    /// </summary>
    public void Load()
    {
        byte[] logoBytes = DataContainer.GetLogo();
        if (logoBytes.Length > 1)
        {
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(logoBytes);
            ResizeLogo(tex);
            ResizeLogoMini(tex);
        }
        byte[][] pdfBytes = { DataContainer.GetDPF1(), DataContainer.GetDPF2() };
        for (int i = 0; i < pdfBytes.Length; i++)
        {
            if (pdfBytes[i].Length > 1)
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(pdfBytes[i]);
                listPDFToRepalce[i].texture = tex;
            }
        }
    }

    /// <summary>
    /// Returns both logos to the start textures and overwrites the saved PNG with the start logo,
    /// so the reset survives a restart. It then raises OnClearData.
    /// </summary>
    public void Clear()
    {
        ResizeLogoMini(startLogoMiniTexture2D);
        ResizeLogo(startLogoTexture2D);
        SaveLogoImage(startLogoTexture2D);
        OnClearData?.Invoke();
    }
}
