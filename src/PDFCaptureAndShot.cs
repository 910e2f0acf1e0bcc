/*
 * Captures the page image from tabMasse at print resolution and saves it as a JPG at a path the
 * user picks. MakeScrenshot hides the main menu behind a white background, scales the page to fill
 * the screen height, renders the camera into an offscreen texture, crops a resWidth by resHeight
 * region, then restores the menu and the page scale.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

public class PDFCaptureAndShot : MonoBehaviour
{
    [SerializeField] private Camera localCamera;
    [SerializeField] private GameObject mainMenuObj;
    [SerializeField] private Image whiteBG;
    private Texture2D texture;
    public Tab_DP2 tabMasse;
    public int resWidth = 2479;
    public int resHeight = 3508;

    private string MakeImageSrcData(string imageName)
	{
		// Reads a PNG from the first cache location and returns it as a base64 data URI string.
		FileStream fileStream = new FileStream(Caching.GetCacheAt(0).path + "/" + imageName + ".png", FileMode.Open, FileAccess.Read);
		byte[] array = new byte[fileStream.Length];
		fileStream.Read(array, 0, Convert.ToInt32(fileStream.Length));
		return "data:image/png;base64," + Convert.ToBase64String(array, Base64FormattingOptions.None);
	}

    private void ClearBackground(bool _clear)
	{
		whiteBG.gameObject.SetActive(_clear);
		mainMenuObj.SetActive(!_clear);
	}

    public static string AskPathDialog()
    {
        return NativePanels.SaveFileDialog(TextManager.GetText("Files.TmpName"),"jpg");
    }

    public void MakeScrenshot()
    {
        // screenToTex converts screen pixels to render-texture pixels; e.g. a 1920x1080 screen
        // with resHeight 3508 gives about 3.25.
        var xRatio = (float)Screen.width / (float)Screen.height;
        var screenToTex = (float)resHeight * xRatio/ (float)Screen.width;
        var PDFScaleToScreen = Screen.height / tabMasse.GetPdf().rectTransform.rect.height;
        // Screen.width times screenToTex lands on the horizontal centre of the double-width render
        // texture, so xPos is the scaled page's left edge measured from that centre.
        var xPos = (Screen.width + tabMasse.GetPdf().transform.localPosition.x - tabMasse.GetPdf().rectTransform.rect.width * PDFScaleToScreen/2)*screenToTex;
        
        ClearBackground(true);

        tabMasse.GetPdf().transform.localScale = new Vector3(PDFScaleToScreen, PDFScaleToScreen, PDFScaleToScreen);

        RenderTexture rt = new RenderTexture((int)(resHeight * xRatio)*2, resHeight, 24);
        localCamera.targetTexture = rt;
        Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);

        localCamera.Render();
        // ReadPixels reads from the active render texture, so rt must be active before the read;
        // Apply then uploads the pixels.
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(xPos, 0, resWidth , resHeight), 0, 0);
        screenShot.Apply();

        localCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);
        byte[] bytes= screenShot.EncodeToJPG();
        Destroy(screenShot);
        // A cancelled dialog (null or empty path) discards the image, but the menu and scale are
        // still restored below.
        var path = AskPathDialog();
        if (!string.IsNullOrEmpty(path))
        {
            System.IO.File.WriteAllBytes(path, bytes);
            Debug.Log(string.Format("Took screenshot to: {0}", path));
        }
        
        ClearBackground(false);
        tabMasse.GetPdf().transform.localScale = new Vector3(1,1,1);
    }
}
