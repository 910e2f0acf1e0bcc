/*
 * Passes a UI rectangle's screen area to the line renderer's material as a "_Rect" vector, so its
 * shader can clip the line to that area. Start caches the material and parent canvas and computes
 * the first value. UpdateMask maps the rect's corners through the canvas camera into normalized
 * screen coordinates.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LineRenderer))]
public class LineRendererUIMaskClipper : MonoBehaviour
{
    [SerializeField]
    public RectTransform uiMaskRectTransform;
    private Material _uiMaterial;
    private Canvas _canvas;

    void Start()
    {
        // Renderer.material gives this renderer its own material instance, so setting _Rect
        // affects only this line.
        _uiMaterial = GetComponent<LineRenderer>().material;
        _canvas = GetComponentInParent<Canvas>();
        UpdateMask();
    }

    void Update()
    {
        // Update mask only if changes have occurred
        if (uiMaskRectTransform.hasChanged || 
            (_canvas != null && _canvas.renderMode == RenderMode.ScreenSpaceCamera)) 
        {
            UpdateMask();
        }
    }

    void UpdateMask()
    {
        if (uiMaskRectTransform == null || _uiMaterial == null) return;

        // Assume a canvas in ScreenSpaceCamera mode, use the canvas camera
        Camera uiCamera = _canvas?.worldCamera ?? Camera.main;

        // Convert mask's position and size to screen space
        Vector2 screenPoint0 = WorldToNormalizedScreen(uiMaskRectTransform.TransformPoint(uiMaskRectTransform.rect.min), uiCamera);
        Vector2 screenPoint1 = WorldToNormalizedScreen(uiMaskRectTransform.TransformPoint(uiMaskRectTransform.rect.max), uiCamera);
        
        // Packed as (x, y, width, height) in screen fractions, e.g. corners at pixels (100, 50)
        // and (300, 250) on a 1000x500 screen give (0.1, 0.1, 0.2, 0.4).
        Vector4 rect = new Vector4(screenPoint0.x, screenPoint0.y, screenPoint1.x - screenPoint0.x, screenPoint1.y - screenPoint0.y);
        _uiMaterial.SetVector("_Rect", rect);
    }

    private Vector2 WorldToNormalizedScreen(Vector3 worldPos, Camera camera)
    {
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(camera, worldPos);
        screenPos.x /= Screen.width;
        screenPos.y /= Screen.height;
        return screenPos;
    }
}
