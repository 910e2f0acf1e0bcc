/*
 * Gives the 2D mode the pictures of the montage: the background photo alone (without the pool, for
 * DP6 "before" and DP7) and the montage's objects rendered by the 3D camera and laid over the
 * photo (with the pool, for the DP6 simulation). LaodPhoto asks for them a moment after the DP pages are shown.
 */
using UnityEngine;

public class TextureSource : MonoBehaviour
{
    [SerializeField] private Camera montageCamera;
    [SerializeField] private BgImgManager bgImgManager;

    private Texture2D _textureWithPool;

    public Texture2D GetTextureWithoutPool()
    {
        BgImgManager background = GetBgImgManager();
        return background != null ? background.GetBackGroundTexture() : null;
    }

    public Texture2D GetTextureWithPool()
    {
        Camera camera = montageCamera != null ? montageCamera : Camera.main;
        if (camera == null)
        {
            Debug.LogError("TextureSource: no montage camera to render the montage picture");
            return null;
        }

        // The montage camera is framed on the photo, so its viewport on the screen has the picture's size.
        int width = camera.pixelWidth;
        int height = camera.pixelHeight;
        if (width <= 0 || height <= 0)
        {
            return null;
        }

        if (_textureWithPool != null)
        {
            Destroy(_textureWithPool);
        }
        _textureWithPool = RenderObjects(camera, width, height);

        // The photo is drawn by the UI, not by the montage camera: lay the objects over it.
        Texture2D photo = GetTextureWithoutPool();
        if (photo != null)
        {
            Texture2D readablePhoto = photo.DeCompress();
            Texture2D scaledPhoto = CropScale.ScaleTexture(readablePhoto, width, height);
            Color32[] below = scaledPhoto.GetPixels32();
            Color32[] above = _textureWithPool.GetPixels32();
            for (int i = 0; i < above.Length; i++)
            {
                float t = above[i].a / 255f;
                above[i] = new Color32(
                    (byte)Mathf.RoundToInt(below[i].r + (above[i].r - below[i].r) * t),
                    (byte)Mathf.RoundToInt(below[i].g + (above[i].g - below[i].g) * t),
                    (byte)Mathf.RoundToInt(below[i].b + (above[i].b - below[i].b) * t),
                    255);
            }
            _textureWithPool.SetPixels32(above);
            _textureWithPool.Apply();
            Destroy(readablePhoto);
            Destroy(scaledPhoto);
        }

        return _textureWithPool;
    }

    /// <summary>Renders the montage camera alone, on a transparent background.</summary>
    private static Texture2D RenderObjects(Camera camera, int width, int height)
    {
        RenderTexture renderTexture = new RenderTexture(width, height, 24);
        RenderTexture previousTarget = camera.targetTexture;
        RenderTexture previousActive = RenderTexture.active;
        Rect previousViewport = camera.rect;
        Color previousBackground = camera.backgroundColor;

        camera.targetTexture = renderTexture;
        camera.rect = new Rect(0, 0, 1, 1);
        camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        camera.Render();
        RenderTexture.active = renderTexture;

        Texture2D picture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        picture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        picture.Apply();

        RenderTexture.active = previousActive;
        camera.backgroundColor = previousBackground;
        camera.rect = previousViewport;
        camera.targetTexture = previousTarget;
        Destroy(renderTexture);

        return picture;
    }

    private BgImgManager GetBgImgManager()
    {
        if (bgImgManager == null)
        {
            bgImgManager = FindObjectOfType<BgImgManager>();
        }
        return bgImgManager;
    }
}
