/*
 * Lets a UI handle be dragged with the left mouse button inside a parent rectangle, and reports
 * the start, each move and the end of the drag through events. A press on the handle's own rect
 * marks it selected and fires OnPointStartMove. While the button is held, the handle follows the
 * pointer, but only after SetupCanMove has supplied the camera and the bounds. Releasing the
 * button fires OnPointEndMove if the handle was selected, then clears the selection.
 */
using UnityEngine;

namespace RentaRa.Mode2d
{
    public class FreeFormShapePoint : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        private bool _canMove;
        private Camera _canvasCamera;
        private RectTransform _parentRect;
        private bool _isSelected;
        public event System.Action OnPointMoved, OnPointEndMove, OnPointStartMove;

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                _isSelected = RectTransformUtility.RectangleContainsScreenPoint (rectTransform, Input.mousePosition, _canvasCamera);
                if (_isSelected)
                {
                    OnPointStartMove?.Invoke();
                }
            }

            if (_canMove)
            {
                if (Input.GetMouseButton(0) && _isSelected)
                {
                    // When the pointer leaves the parent rect, the handle stays at its last
                    // position rather than being clamped to the border.
                    if (IsPointInSideParentrect(Input.mousePosition))
                    {
                        Vector2 worldPosition = _canvasCamera.ScreenToWorldPoint(Input.mousePosition);
                        transform.position = worldPosition;
                        OnPointMoved?.Invoke();
                    }
                }
            }
            if (Input.GetMouseButtonUp(0))
            {
                if (_isSelected)
                {
                    OnPointEndMove?.Invoke();
                }
                _isSelected = false;
            }
        }

        /// <summary>
        /// Dragging only works after this call; before it, a press and release still raise the
        /// start and end events.
        /// </summary>
        public void SetupCanMove(Camera canvasCamera, RectTransform parentRect)
        {
            _parentRect = parentRect;
            _canvasCamera = canvasCamera;
            _canMove = true;
        }
        
        private bool IsPointInSideParentrect(Vector3 point)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(_parentRect, Input.mousePosition, _canvasCamera);
        }
    }
}
