/*
 * Captures the DP page laid on the PDF parent rectangle, for the PDF export (ExportDPController).
 * PrepareRectVariables measures the rectangle and sets the screenshot camera's aspect and the size
 * of the picture to it (A4 height at 300 dpi); CaptureScreenshot renders the camera into that
 * picture and returns it as JPEG bytes; ReturnNormalScale gives the camera back its former aspect
 * and target and frees the picture.
 */
using UnityEngine;

public class UICapture : MonoBehaviour
{
    [SerializeField] private Camera captureCamera;
    [SerializeField] private RectTransform captureRect;
    [SerializeField] private int outputHeight = 3508;
    [SerializeField] private int jpgQuality = 95;

    private RenderTexture _renderTexture;
    private Vector2Int _outputSize;
    private bool _prepared;
    private float _normalAspect;
    private RenderTexture _normalTarget;

    public void PrepareRectVariables()
    {
        RectTransform rect = captureRect != null ? captureRect : transform as RectTransform;
        if (captureCamera == null || rect == null)
        {
            Debug.LogError("UICapture: capture camera or rectangle not assigned");
            return;
        }

        if (!_prepared)
        {
            _normalAspect = captureCamera.aspect;
            _normalTarget = captureCamera.targetTexture;
            _prepared = true;
        }

        Vector3[] corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        float width = Vector3.Distance(corners[0], corners[3]);
        float height = Vector3.Distance(corners[0], corners[1]);
        float aspect = height > 0 ? width / height : 1f;

        captureCamera.aspect = aspect;

        Vector2Int size = new Vector2Int(Mathf.Max(1, Mathf.RoundToInt(outputHeight * aspect)), outputHeight);
        if (_renderTexture == null || size != _outputSize)
        {
            if (_renderTexture != null)
            {
                Destroy(_renderTexture);
            }
            _renderTexture = new RenderTexture(size.x, size.y, 24);
            _outputSize = size;
        }
    }

    public byte[] CaptureScreenshot()
    {
        if (!_prepared || _renderTexture == null)
        {
            PrepareRectVariables();
            if (_renderTexture == null)
            {
                return null;
            }
        }

        RenderTexture previousActive = RenderTexture.active;
        RenderTexture previousTarget = captureCamera.targetTexture;

        captureCamera.targetTexture = _renderTexture;
        captureCamera.Render();
        RenderTexture.active = _renderTexture;

        Texture2D picture = new Texture2D(_outputSize.x, _outputSize.y, TextureFormat.RGB24, false);
        picture.ReadPixels(new Rect(0, 0, _outputSize.x, _outputSize.y), 0, 0);
        picture.Apply();

        RenderTexture.active = previousActive;
        captureCamera.targetTexture = previousTarget;

        byte[] bytes = picture.EncodeToJPG(jpgQuality);
        Destroy(picture);
        return bytes;
    }

    public void ReturnNormalScale()
    {
        if (_prepared && captureCamera != null)
        {
            captureCamera.aspect = _normalAspect;
            captureCamera.targetTexture = _normalTarget;
        }
        _prepared = false;

        if (_renderTexture != null)
        {
            Destroy(_renderTexture);
            _renderTexture = null;
        }
    }
}
