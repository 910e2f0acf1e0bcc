/*
 * The montage's background photo, on the RawImage "MainWithLibs/Background/backgroundImage". The
 * photo is fitted into the screen with its ratio kept and centred; the 3D cameras
 * (MainCamManager) are then given the same rectangle, so the scene lies exactly over the photo.
 * The rectangle follows the window size.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class BgImgManager : MonoBehaviour
{
    [SerializeField] private RawImage bgRawImage;

    private Texture2D _texture;
    private int _screenWidth;
    private int _screenHeight;

    private void Awake()
    {
        if (bgRawImage == null)
        {
            bgRawImage = GetComponent<RawImage>();
        }
    }

    private void Update()
    {
        if (Screen.width != _screenWidth || Screen.height != _screenHeight)
        {
            FitToScreen();
            UpdateCameras();
        }
    }

    public RawImage GetBgRawImage()
    {
        if (bgRawImage == null)
        {
            bgRawImage = GetComponent<RawImage>();
        }
        return bgRawImage;
    }

    /// <summary>The photo shown (null when none is set).</summary>
    public Texture2D GetBackGroundTexture()
    {
        if (_texture != null)
        {
            return _texture;
        }
        return GetBgRawImage().texture as Texture2D;
    }

    /// <summary>Shows texture as the background, fitted into the screen, and re-frames the 3D cameras.</summary>
    public void SetBackGroundTexture(Texture2D texture)
    {
        _texture = texture;
        RawImage raw = GetBgRawImage();
        raw.texture = texture;
        raw.enabled = texture != null;
        FitToScreen();
        UpdateCameras();
    }

    /// <summary>Hides the photo (start screen); SetBackGroundTexture shows one again.</summary>
    public void DisableBackGroundImage()
    {
        RawImage raw = GetBgRawImage();
        raw.texture = null;
        raw.enabled = false;
        _texture = null;
        UpdateCameras();
    }

    /// <summary>Size of the photo on the screen, in pixels (the whole screen when there is none).</summary>
    public Vector2 GetImageSizeToScreen()
    {
        Rect r = GetImageRectOnScreen();
        return new Vector2(r.width, r.height);
    }

    /// <summary>Rectangle of the photo on the screen, in pixels, origin bottom-left (as Camera.pixelRect).</summary>
    public Rect GetImageRectOnScreen()
    {
        Texture tex = GetBackGroundTexture();
        float sw = Screen.width, sh = Screen.height;
        if (tex == null || tex.width <= 0 || tex.height <= 0 || sw <= 0 || sh <= 0)
        {
            return new Rect(0f, 0f, sw, sh);
        }
        float scale = Mathf.Min(sw / tex.width, sh / tex.height);
        float w = tex.width * scale;
        float h = tex.height * scale;
        return new Rect((sw - w) / 2f, (sh - h) / 2f, w, h);
    }

    /// <summary>Rectangle of the photo on the screen, in pixels, origin top-left (as IMGUI rects).</summary>
    public Rect GetBgImageRect()
    {
        Rect r = GetImageRectOnScreen();
        return new Rect(r.x, Screen.height - r.yMax, r.width, r.height);
    }

    /// <summary>Sizes and centres the RawImage on the fitted rectangle.</summary>
    private void FitToScreen()
    {
        _screenWidth = Screen.width;
        _screenHeight = Screen.height;
        RawImage raw = GetBgRawImage();
        RectTransform rt = raw.rectTransform;
        if (rt == null)
        {
            return;
        }
        Canvas canvas = raw.GetComponentInParent<Canvas>();
        float scaleFactor = canvas != null && canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
        Vector2 size = GetImageSizeToScreen();
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = size / scaleFactor;
    }

    private static void UpdateCameras()
    {
        foreach (MainCamManager camManager in FindObjectsOfType<MainCamManager>())
        {
            camManager.SetRectsOnResize();
        }
    }
}
