/*
 * Shows a live webcam preview on a RawImage and saves one shot as photo.png in persistent storage.
 * StartCamera sets the target size to 46% of the display, activates the object and asks for webcam
 * permission. Once permission is granted, InitializeCamera starts the texture, mirrors the preview
 * for the current landscape side and disables StartMontageManager. While the preview runs, Update
 * keeps the mirror and the remembered orientation in step with the device. The capture button runs
 * TakePhoto, which scales the frame and turns it 180° for LandscapeRight. It then writes the PNG,
 * releases the camera, opens a new montage on the photo (GameManager.LoadMontageFromImageTexture),
 * restores StartMontageManager and deactivates the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;

public class CanvasCameraCapture : MonoBehaviour
{
    /// <summary>
    /// This default is replaced by StartCamera, and TakePhoto scales every photo to this size.
    /// </summary>
    private Vector2Int referenceResolution = new Vector2Int(2160, 1620);

    /// <summary>
    /// A y of -1 flips the preview vertically for LandscapeLeft, and an x of -1 flips it
    /// horizontally for LandscapeRight. InitializeCamera and Update both apply these.
    /// </summary>
    Vector3 landScapeLeftScale = new Vector3(1, -1, 1);
    Vector3 landScapeRightScale = new Vector3(-1, 1, 1);

    [SerializeField] private RawImage rawImage;
    [SerializeField] private CanvasScaler canvas;
    [SerializeField] private Button captureButton;
    [SerializeField] private Text debugText;

    /// <summary>
    /// This is null whenever no preview is running. InitializeCamera creates it, and TakePhoto or
    /// OnDisable stop, destroy and null it.
    /// </summary>
    private WebCamTexture webCamTexture;

    private StartMontageManager _GUIStart;
    /// <summary>
    /// This is true from InitializeCamera until TakePhoto finishes, and only then does Update track
    /// the device orientation.
    /// </summary>
    private bool isCapturing = false;

    /// <summary>
    /// TakePhoto reads this to choose whether to turn the photo 180°, and Update refreshes it from
    /// the device's landscape pose.
    /// </summary>
    private ScreenOrientation screenOrientation;

    private void Start()
    {
        captureButton.onClick.AddListener(() =>
        {
            Debug.Log("Take Photo button pressed");
            OnTakePhotoButtonPressed();
        });

        screenOrientation = Screen.orientation;
    }

    private void OnDisable()
    {
        // TakePhoto nulls the texture before it deactivates the object, so the OnDisable that
        // deactivation triggers skips this block.
        if (webCamTexture != null)
        {
            webCamTexture.Stop();
            Destroy(webCamTexture);
            webCamTexture = null;
        }
    }

    public void StartCamera()
    {
        Vector2Int pixel = new Vector2Int(Display.main.systemWidth, Display.main.systemHeight);
        // For example, a 2732×2048 display gives (int)1256.72 = 1256 and (int)942.08 = 942.
        pixel.x = (int)(pixel.x * 0.46f);
        pixel.y = (int)(pixel.y * 0.46f);
        referenceResolution = pixel;

        Debug.Log($"ScreenSize: ({Display.main.systemWidth},{Display.main.systemHeight}) : ({Screen.width},{Screen.height}) ");
        // The object is activated first because StartCoroutine cannot run on an inactive
        // GameObject.
        this.gameObject.SetActive(true);
        // If permission is already held, the callback runs at once. If it is denied after asking,
        // InitializeCamera never runs and only a warning is logged.
        StartCoroutine(AskForPermissionIfRequired(UserAuthorization.WebCam, () =>
        {
            InitializeCamera();
        }));
    }

    void InitializeCamera()
    {
        if (_GUIStart == null)
        {
            _GUIStart = FindObjectOfType<StartMontageManager>();
        }

        // The requested size is only a hint to the device, which is why TakePhoto reads the actual
        // width and height of the texture.
        webCamTexture = new WebCamTexture(Display.main.systemWidth, Display.main.systemHeight, 16);
        rawImage.material.mainTexture = webCamTexture;
        screenOrientation = Screen.orientation;
        Debug.Log(screenOrientation);

        // Portrait orientations leave the scale as it was before.
        switch (Screen.orientation)
        {
            case ScreenOrientation.LandscapeLeft:
                rawImage.transform.localScale = landScapeLeftScale;
                break;
            case ScreenOrientation.LandscapeRight:
                rawImage.transform.localScale = landScapeRightScale;
                break;
        }

        webCamTexture.Play();
        Debug.Log("Initializing Camera");
        // This requires a StartMontageManager to exist in the scene, because _GUIStart is looked
        // up only when it is null.
        _GUIStart.enabled = false;
        isCapturing = true;
    }

    IEnumerator WaitFrameToAdjustSize()
    {
        yield return null;
        canvas.referenceResolution = new Vector2(referenceResolution.x, referenceResolution.y);
        Debug.Log($"webcam {webCamTexture.width} , {webCamTexture.height} : {referenceResolution.x} , {referenceResolution.y}");

        // iPads match the screen width to the texture width, and other devices match the heights.
        // For example, Screen.width 2732 over a texture width of 1920 gives a ratio of about
        // 1.423, so 1256×942 becomes about 1787×1340.
        if (SystemInfo.deviceModel.Contains("iPad"))
        {
            float ratio = (float)Screen.width / (float)webCamTexture.width;
            rawImage.rectTransform.sizeDelta = new Vector2(referenceResolution.x, referenceResolution.y) * ratio;
        }
        else
        {
            float ratio = (float)Screen.height / (float)webCamTexture.height;
            rawImage.rectTransform.sizeDelta = new Vector2(referenceResolution.x, referenceResolution.y) * ratio;
        }
    }

    private void Update()
    {
        if (isCapturing)
        {
            // Face-up, face-down and portrait poses change nothing, so a photo follows the last
            // landscape pose.
            switch (Input.deviceOrientation)
            {
                case DeviceOrientation.LandscapeLeft:
                    rawImage.transform.localScale = landScapeLeftScale;
                    screenOrientation = ScreenOrientation.LandscapeLeft;
                    break;
                case DeviceOrientation.LandscapeRight:
                    rawImage.transform.localScale = landScapeRightScale;
                    screenOrientation = ScreenOrientation.LandscapeRight;
                    break;
            }
        }

    }

    public void OnTakePhotoButtonPressed()
    {
        StartCoroutine(TakePhoto());
    }

    /// <summary>
    /// The action runs only when permission is granted, so the same helper can check both before
    /// and after the request.
    /// </summary>
    private bool CheckPermissionAndRaiseCallbackIfGranted(UserAuthorization authenticationType, Action authenticationGrantedAction)
    {
        if (Application.HasUserAuthorization(authenticationType))
        {
            authenticationGrantedAction?.Invoke();
            return true;
        }
        return false;
    }

    private IEnumerator AskForPermissionIfRequired(UserAuthorization authenticationType, Action authenticationGrantedAction)
    {
        if (!CheckPermissionAndRaiseCallbackIfGranted(authenticationType, authenticationGrantedAction))
        {
            yield return Application.RequestUserAuthorization(authenticationType);

            if (!CheckPermissionAndRaiseCallbackIfGranted(authenticationType, authenticationGrantedAction))
            {
                Debug.LogWarning($"Permission {authenticationType} Denied");
            }
        }
    }

    IEnumerator TakePhoto()
    {
        // This needs a running camera, because webCamTexture is null before InitializeCamera and
        // after an earlier capture.
        yield return new WaitForEndOfFrame();
        Debug.Log($"Camera capture size tex : {webCamTexture.width} / {webCamTexture.height}");

        // The new texture is sized from the live texture so that the array from GetPixels fits it
        // exactly.
        Texture2D photo = new Texture2D(webCamTexture.width, webCamTexture.height);
        photo.SetPixels(webCamTexture.GetPixels());
        photo.Apply();

        // The returned texture replaces photo, so the flip and the PNG both use the scaled image.
        Texture2D scaled = CropScale.ScaleTexture(photo, referenceResolution.x, referenceResolution.y, 1.1f);
        if (scaled != photo)
        {
            Destroy(photo);
        }
        photo = scaled;

        switch (screenOrientation)
        {
            case ScreenOrientation.LandscapeLeft:
                break;
            case ScreenOrientation.LandscapeRight:
                Texture2D flipped = FlipTexture(photo);
                Destroy(photo);
                photo = flipped;
                break;
        }

        byte[] photoBytes = photo.EncodeToPNG();
        // Each capture overwrites the same file.
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "photo.png"), photoBytes);

        // Destroy the WebCamTexture to free up camera resources
        webCamTexture.Stop();
        Destroy(webCamTexture);
        // The photo becomes the background of a new montage.
        RentaRa.Managers.GameManager.Instance.LoadMontageFromImageTexture(photo);
        webCamTexture = null;
        // The flag is cleared so that Update stops, and deactivation comes last.
        _GUIStart.enabled = true;
        isCapturing = false;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Flipping both axes turns the image 180°. In a 4×2 image, the pixel at (0,0), index 0, ends
    /// up at (3,1), index 1·4+3 = 7. The result is a new texture, and the original is left
    /// unchanged.
    /// </summary>
    Texture2D FlipTexture(Texture2D original)
    {
        // Flip the image upside down (invert vertically)
        Color32[] originalPixels = original.GetPixels32();
        int width = original.width;
        int height = original.height;

        for (int y = 0; y < height / 2; y++)
        {
            // With a height of 5, row 0 swaps with row 4 and row 1 with row 3, while the middle
            // row 2 stays in place.
            int bottomY = height - 1 - y;
            for (int x = 0; x < width; x++)
            {
                Color32 temp = originalPixels[y * width + x];
                originalPixels[y * width + x] = originalPixels[bottomY * width + x];
                originalPixels[bottomY * width + x] = temp;
            }
        }

        // Flip the image horizontally (invert horizontally)
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width / 2; x++)
            {
                int rightX = width - 1 - x;
                Color32 temp = originalPixels[y * width + x];
                originalPixels[y * width + x] = originalPixels[y * width + rightX];
                originalPixels[y * width + rightX] = temp;
            }
        }

        // Set the flipped pixel data to a new texture
        Texture2D result = new Texture2D(original.width, original.height);
        result.SetPixels32(originalPixels);
        result.Apply();
        return result;
    }
}
