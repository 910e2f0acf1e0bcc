/*
 * Lets the user drag a compass image around its parent rectangle with the left mouse button while
 * the shape is selected. A press stores the screen start point and the offset from the compass to
 * the cursor in parent-local space. While the button is held, once the cursor has moved past a
 * screen-pixel threshold, the compass is placed at the cursor minus that offset, so it doesn't
 * jump to centre under the cursor. Release ends the drag.
 */
using UnityEngine;
using RentaRa.Mode2d;
using static RentaRa.Mode2d.CustomAssets.CustomAssetListenersHandler;

public class CompassImage: ShapeDP
{
    [SerializeField] private RectTransform compassRect;
    [SerializeField] private float dragThreshold = 5f;

    private RectTransform _parentRect;

    private Camera _canvasCamera;

    private bool _canDrag;

    private Vector2 _originalOffset;
    private Vector3 _originalMouseDragPosition;

    void Start()
    {
        this._canvasCamera = GetComponentInParent<Canvas>().worldCamera;
        this._parentRect = transform.parent.GetComponent<RectTransform>();
    }

    
    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Dragging is armed only when the shape is selected and the press lands inside the
            // compass rectangle itself.
            this._canDrag = _isSelected && RectTransformUtility.RectangleContainsScreenPoint(compassRect, Input.mousePosition, this._canvasCamera);
            this._originalMouseDragPosition = Input.mousePosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRect, Input.mousePosition, _canvasCamera, out Vector2 currentMousePosition);
            this._originalOffset = (Vector2) new Vector3(currentMousePosition.x, currentMousePosition.y, compassRect.localPosition.z) - (Vector2) compassRect.localPosition; 
        }

        if (Input.GetMouseButton(0))
        {
            if (this._canDrag)
            {
                if (RectTransformUtility.RectangleContainsScreenPoint(_parentRect, Input.mousePosition, _canvasCamera))
                {
                    // The threshold is measured from the press point, not from the previous frame,
                    // so once it is exceeded every later frame moves the compass; with 5, a
                    // 3-pixel wobble leaves it in place.
                    if (((Vector2) (Input.mousePosition - _originalMouseDragPosition)).magnitude > dragThreshold)
                    {
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRect, Input.mousePosition, _canvasCamera, out Vector2 currentMousePosition);
                        compassRect.localPosition = currentMousePosition - _originalOffset;
                    }
                }
            }
            else if (_isSelected)
            {
                // If the shape becomes selected during a hold, the hit test is repeated each frame
                // so a drag can begin once the cursor is over the compass; the start point and
                // offset still come from the original press.
                this._canDrag = _isSelected && RectTransformUtility.RectangleContainsScreenPoint(compassRect, Input.mousePosition, this._canvasCamera); 
            }
        }
       
        if (Input.GetMouseButtonUp(0))
        {
            this._canDrag = false;
        }
    }
    
}
