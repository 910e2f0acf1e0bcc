/*
 * Pans and zooms a map image inside a fixed container. Holding Space and pressing a mouse button
 * starts a coroutine that, one frame later, arms panning if the cursor is inside the container and
 * the tab reports that object selection is free. Each held frame then shifts the map by the mouse
 * delta. The scroll wheel zooms around the cursor between minZoom and maxZoom. After both pan and
 * zoom the map is clamped so its edges never come inside the container's edges, and ResetSize
 * returns scale, size and position to their defaults.
 */
using System.Collections;
using RentaRa.Mode2d.GeoLocation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DP2_MapController : MonoBehaviour
{
    [Header("OBJECTS")]
    [SerializeField] private Tab_DP2 tab_DP2;
    [SerializeField] private float zoomSpeed = .5f;
    
    [Space]
    [SerializeField] private RectTransform mapContainer;
    [SerializeField] private RectTransform mapRect;
    [SerializeField] private RawImage rawImage;
    [SerializeField] private Canvas parentCanvas;

    [Header("ZOOM SETTINGS")]
    [Space]
    [SerializeField] private bool zoomEnabled;
    [SerializeField] private float minZoom = 1f;
    [SerializeField] private float maxZoom = 2f;
    
    [Header("CURSOR")]
    [Space]
    [SerializeField] private Texture2D mouseIcon;

    /// <summary>
    /// Map size at zoom factor 1; zooming multiplies sizeDelta by the current factor, and ResetSize
    /// restores this size.
    /// </summary>
    private Vector2 defaultImageSize = new Vector2(552.7f, 596.5f);
    
    private bool _isMouseDown;
    private Vector2 _lastMousePosition;

    /// <summary>
    /// Current zoom factor, kept between minZoom and maxZoom by HandleZoom and set back to 1 by
    /// ResetSize.
    /// </summary>
    private float currentScaleValue = 1;
    
    void Start()
    {
        if (parentCanvas == null)
        {
            parentCanvas = GetComponentInParent<Canvas>();
        }
    }
    
    
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // The pan cursor is set only when zoomed in beyond 1, but UnSelectShapeUi is called on
            // every Space press whatever the zoom.
            if (currentScaleValue > 1)
            {
                Cursor.SetCursor(mouseIcon, Vector2.zero, CursorMode.Auto);
            }
            
            this.tab_DP2.UnSelectShapeUi();
        }
        
        if (Input.GetKey(KeyCode.Space))
        {
            if (Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(0))
            {
                // The coroutine does its test on the next frame, so _isMouseDown and the start
                // point are set one frame after the press.
                StartCoroutine(MousePressed());
                
            }
        }
        
        if (Input.GetKeyUp(KeyCode.Space))
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        // Runs every held frame but moves the map only after MousePressed has set _isMouseDown;
        // releasing either button clears it, so a pan ends on the first release even while Space
        // is still down.
        if (Input.GetMouseButton(1) || Input.GetMouseButton(0))
        {
            MouseDown();
        }

        if (Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(0))
        {
            MouseUp();
       }
        
        HandleZoom();
    }

    private void OnDisable()
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        RenderTexture rt = RenderTexture.GetTemporary(targetWidth, targetHeight);
        Graphics.Blit(source, rt);

        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = rt;

        Texture2D newTexture = new Texture2D(targetWidth, targetHeight, source.format, false);
        newTexture.ReadPixels(new Rect(0, 0, targetWidth, targetHeight), 0, 0);
        newTexture.Apply();

        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(rt);

        return newTexture;
    }

    private IEnumerator MousePressed()
    {
        yield return null;
        if (RectTransformUtility.RectangleContainsScreenPoint(mapContainer, Input.mousePosition, parentCanvas.worldCamera) && tab_DP2.IsObjectSelectionFree()
            && (Input.GetMouseButton(0) || Input.GetMouseButton(1)))
        {
            this._isMouseDown = true;
            this._lastMousePosition = Input.mousePosition;
        }
    }

    private void MouseDown()
    {
        if (this._isMouseDown)
        {
            Vector2 mousePosition = Input.mousePosition;
            Vector2 mouseOffset = mousePosition - this._lastMousePosition;
            this._lastMousePosition = mousePosition;

            Vector3 rectPosition = this.mapRect.localPosition + new Vector3(mouseOffset.x, mouseOffset.y);
            // Clamp range per axis: with a container spanning -100 to 100 and a map spanning -150
            // to 150 about its pivot, outer is 50 and inner is -50, so the position stays in
            // -50..50 and the map keeps covering the container.
            Vector3 outerEdgesPosition = mapContainer.rect.min - mapRect.rect.min;
            Vector3 innerEdgesPosition = mapContainer.rect.max - mapRect.rect.max;
            rectPosition.x = Mathf.Clamp(rectPosition.x, innerEdgesPosition.x, outerEdgesPosition.x);
            rectPosition.y = Mathf.Clamp(rectPosition.y, innerEdgesPosition.y, outerEdgesPosition.y);
            this.mapRect.localPosition = rectPosition;
        }
    }

    private void MouseUp()
    {
        if (this._isMouseDown)
        {
            this._isMouseDown = false;
        }
    }

    private void HandleZoom()
    {
        if (RectTransformUtility.RectangleContainsScreenPoint(mapContainer, Input.mousePosition, parentCanvas.worldCamera))
        {
            float wheelValue = Input.GetAxis("Mouse ScrollWheel");
            if (wheelValue != 0)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(mapRect, Input.mousePosition,
                    parentCanvas.worldCamera, out Vector2 mouseCanvasPostion);

                // The wheel step is scaled by zoomSpeed; with zoomSpeed 0.5, a
                // wheel value of 0.1 adds 0.05 to the factor.
                float scaleValue = Mathf.Clamp(currentScaleValue + (wheelValue * this.zoomSpeed), minZoom,
                    maxZoom);

                // Zoom about the cursor: the cursor point in map-local space is pushed outward by
                // the growth ratio, so the map moves back by that point times ratio minus one;
                // going from 1 to 1.5 with the cursor at local (100, 0) shifts the map 50 to the
                // left.
                float delta = scaleValue / this.currentScaleValue;
                Vector2 offset = mouseCanvasPostion * (delta - 1);
                this.mapRect.localPosition -= new Vector3(offset.x,offset.y, 0);

                this.currentScaleValue = scaleValue;

                this.mapRect.sizeDelta = this.defaultImageSize * this.currentScaleValue;

                // Edges are clamped again with the new size so zooming out cannot leave a gap
                // inside the container.
                Vector3 outerEdgesPosition = mapContainer.rect.min - mapRect.rect.min;
                Vector3 innerEdgesPosition = mapContainer.rect.max - mapRect.rect.max;

                mapRect.localPosition = new Vector3(
                    Mathf.Clamp(mapRect.localPosition.x, innerEdgesPosition.x, outerEdgesPosition.x),
                    Mathf.Clamp(mapRect.localPosition.y, innerEdgesPosition.y, outerEdgesPosition.y),
                    mapRect.localPosition.z
                );
            }
        }
    }

    /// <summary>
    /// Puts the map back at factor 1, default size and centred position, so the next wheel step
    /// starts from 1.
    /// </summary>
    public void ResetSize()
    {
        Debug.Log("Reset Map Size");
        this.mapRect.localScale = Vector3.one;
        this.mapRect.sizeDelta = this.defaultImageSize;
        this.mapRect.localPosition = Vector3.zero;

        this.currentScaleValue = 1;
    }
}
