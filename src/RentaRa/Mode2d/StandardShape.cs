/*
 * Turns a UI rectangle or circle into an editable shape on a canvas: a left-drag moves it, a
 * right-drag rotates it, and four corner handles resize it while the opposite corner stays put.
 * Size is kept in two forms, the RectTransform's sizeDelta and the measured width and length. They
 * convert into each other through _lastScale, which OnEnable derives from two external settings,
 * and a factor of 0.99. Pressing a handle sets _isResizingShape, which stops Update from moving
 * the shape. Releasing it clears the flag and pushes the new measures to Tab_DP2. After any size
 * change, PositionHandles must run, because the measures and the resize math read the handle
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaRa.Mode2d.GeoLocation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class StandardShape : ShapeDP
    {
        /// <summary>
        /// How far, in screen pixels, the pointer must travel from the press point before a
        /// left-drag starts moving the shape.
        /// </summary>
        [Header("Settings")] [SerializeField] private float dragThreshold = 5f;
        /// <summary>
        /// Multiplies the per-frame rotation in Update, which is also divided by
        /// Application.targetFrameRate.
        /// </summary>
        [SerializeField] private float rotationSpeedValue = 15f;

        /// <summary>
        /// Handle drags and the SetAnchorDistance methods clamp sizeDelta to these limits.
        /// ResizeObjectToNewScale and SetSavedData assign sizeDelta without clamping.
        /// </summary>
        [Space] [SerializeField] private Vector2 maxSize = new Vector2(550, 600);
        [SerializeField] private Vector2 minSize = new Vector2(20, 20);

        [Space, SerializeField] private Button deleteButton;
        [SerializeField] private RectTransform rectTransform;

        /// <summary>
        /// Shown while the shape is selected and kept hidden by Start when saved data was restored.
        /// </summary>
        [Header("Size Handles")] [SerializeField]
        private GameObject handlesHolders;

        /// <summary>
        /// PositionHandles places these handles on the rect's world corners. The distances between
        /// them are then read as the shape's current width and length.
        /// </summary>
        [SerializeField] private EventTrigger topLeft;
        [SerializeField] private EventTrigger topRight;
        [SerializeField] private EventTrigger bottomLeft;
        [SerializeField] private EventTrigger bottomRight;
        
        [Space, SerializeField] private Transform lengthTextHolder;
        [SerializeField] private TMPro.TMP_Text lengthText;
        [SerializeField] private Transform widthTextHolder;
        [SerializeField] private TMPro.TMP_Text widthText;
        
        [Space, SerializeField] private Image shapeImage;
        [SerializeField] private GameObject outlineImage;

    
        private GraphicRaycaster _graphicRaycaster;
        private EventSystem _eventSystem;
    
        private Camera _canvasCamera;

        private RectTransform _parentRect;
        private float _cameraDistance;

        // Drag button
        private Vector2 _originalSizeDelta;
        /// <summary>
        /// Pointer position and sizeDelta captured when a handle is pressed. OnDrag measures the
        /// whole drag from them, not frame by frame.
        /// </summary>
        private Vector2 _originalMousePosition;

        // Moving Shape
        private Vector3 _originalMouseDragPosition;
        /// <summary>
        /// Set on a left press only when the shape is selected and under the pointer, so a press
        /// elsewhere never moves it.
        /// </summary>
        private bool _canDrag = false;
        /// <summary>
        /// The pointer's position in the parent's local space minus the shape's local position at
        /// press time. Subtracting it while dragging keeps the grabbed point under the cursor. A
        /// right-button press overwrites it as well.
        /// </summary>
        private Vector2 _originalOffset;

        // Rotation
        private bool _isRightClicked = false;
        /// <summary>
        /// Updated every frame while rotating, so each frame turns the shape only by the movement
        /// since the previous frame.
        /// </summary>
        private Vector3 _mouseLastRightClickPos;
    
        // Shape manipulate
        private bool _isResizingShape = false;


        // Initials
        private Vector2 _selectedAnchor = Vector2.zero;
        /// <summary>
        /// Per-axis sign chosen by OnBeginDrag from the pressed handle's quadrant. _selectedAnchor
        /// is set at the same time and holds the normalized position of the corner that stays
        /// fixed.
        /// </summary>
        private Vector2 _selectedMultiplayer = Vector2.zero;

        /// <summary>
        /// The current factor from measures to handle distance. A value of 0 means OnEnable has not
        /// run yet, and ResizeObjectToNewScale then has nothing to rescale.
        /// </summary>
        private float _lastScale = 0;

        private float _width, _length;

        /// <summary>
        /// Set by SetSavedData. It makes Start derive the measures from the restored rect without
        /// sending them to Tab_DP2.
        /// </summary>
        private bool _isSaved;

        public float GetWidth() => _width;
        public float GetLength() => _length;

        private bool _isTextEnabled;
        public bool IsTextEnabled() => _isTextEnabled;

        #region UNITY EVENTS

        /// <summary>
        /// Unity calls OnEnable before the first Start, so _lastScale is already set when the saved
        /// path below divides by it.
        /// </summary>
        void Start()
        {
            _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
            _cameraDistance = Vector3.Distance(_canvasCamera.transform.position, transform.position);

            _parentRect = transform.parent.GetComponent<RectTransform>();
            _graphicRaycaster = GetComponentInParent<GraphicRaycaster>();
            _eventSystem = EventSystem.current;

            deleteButton.onClick.AddListener(() => OnDeleteButtonPressed());

            // Each handle gets Drag, PointerDown and PointerUp entries. OnBeginDrag works out the
            // fixed corner and the signs from where the handle currently sits relative to the
            // centroid of the four handles.
            AddEventTriggerOnDrag(topLeft, EventTriggerType.Drag, OnDrag, new Vector2(-1, 1));
            AddEventTrigger(topLeft, EventTriggerType.PointerDown, OnBeginDrag, new Vector2(1, 0), topLeft.transform);
            AddEventTrigger(topLeft, EventTriggerType.PointerUp, OnEndDrag, Vector2.zero, topLeft.transform);

            AddEventTriggerOnDrag(topRight, EventTriggerType.Drag, OnDrag, new Vector2(1, 1));
            AddEventTrigger(topRight, EventTriggerType.PointerDown, OnBeginDrag, new Vector2(0, 0), topRight.transform);
            AddEventTrigger(topRight, EventTriggerType.PointerUp, OnEndDrag, Vector2.zero, topRight.transform);

            AddEventTriggerOnDrag(bottomLeft, EventTriggerType.Drag, OnDrag, new Vector2(-1, -1));
            AddEventTrigger(bottomLeft, EventTriggerType.PointerDown, OnBeginDrag, new Vector2(1, 1), bottomLeft.transform);
            AddEventTrigger(bottomLeft, EventTriggerType.PointerUp, OnEndDrag, Vector2.zero, bottomLeft.transform);

            AddEventTriggerOnDrag(bottomRight, EventTriggerType.Drag, OnDrag, new Vector2(1, -1));
            AddEventTrigger(bottomRight, EventTriggerType.PointerDown, OnBeginDrag, new Vector2(0, 1),
                bottomRight.transform);
            AddEventTrigger(bottomRight, EventTriggerType.PointerUp, OnEndDrag, Vector2.zero, bottomRight.transform);

            // The handles must match the rect before the saved path measures the distances between
            // them.
            PositionHandles();

            // A restored shape only recomputes its measures and returns, so the handles are not
            // shown here.
            if (_isSaved)
            {
                UpdateLengthAndWidthToNewSize(false);
                return;
            }
            else
            {
                handlesHolders.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The scale is HundredValue divided by the dropdown value over 100. For example,
        /// HundredValue 50 with a dropdown value of 200 gives 50 / 2 = 25 per measured unit.
        /// </summary>
        private void OnEnable()
        {
            int dp2Value = GeoLocationView.Instance.GetDp2DropDownValue();
            float newScale = Tab_DP2.Instance.HundredValue / (dp2Value / 100f);

            // ResizeObjectToNewScale reads the old _lastScale, so it must run before the new value
            // is stored. The first enable only records the scale.
            if (_lastScale != 0 && _lastScale != newScale)
            {
                ResizeObjectToNewScale(newScale);
            }

            _lastScale = newScale;
        }

    
        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                // A graphic raycast confirms that the press hit the shape itself or one of its
                // children, not just any point inside its bounds.
                bool isMouseOverUi = IsMouseOverChild();
            
                _canDrag = _isSelected && isMouseOverUi;
                _originalMouseDragPosition = Input.mousePosition;

                //To Drag Shape Object
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    (rectTransform.transform.parent as RectTransform),
                    Input.mousePosition, _canvasCamera, out var point);

                // The offset is computed on every left press, even when dragging will not be
                // allowed.
                _originalOffset = (Vector2)(new Vector3(point.x, point.y, transform.localPosition.z) -
                                            transform.localPosition);
            }

            // Moving is suppressed while a handle is being dragged, so a resize never also drags
            // the shape.
            if (Input.GetMouseButton(0) && _isResizingShape == false)
            {
                // The move happens only while the pointer stays inside the parent rect. Outside
                // it, the shape stays where it was last placed.
                if (_isSelected && _canDrag && RectTransformUtility.RectangleContainsScreenPoint(_parentRect,
                        Input.mousePosition, _canvasCamera))
                {
                    // The threshold is measured from the press point, not from the previous frame.
                    // Once exceeded, the shape tracks the cursor every frame.
                    if (((Vector2)(Input.mousePosition - _originalMouseDragPosition)).magnitude > dragThreshold)
                    {
                        //To Drag Shape Object
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(
                            (rectTransform.transform.parent as RectTransform),
                            Input.mousePosition, _canvasCamera, out var localPoint);
                        rectTransform.transform.localPosition = (Vector3)localPoint - (Vector3)_originalOffset;
                    }
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                _canDrag = false;
            }

            //Rotate Shape
            if (Input.GetMouseButtonDown(1))
            {
                // Rotation arms only when the selected shape's image rect contains the pointer at
                // the right-button press.
                _isRightClicked = _isSelected && RectTransformUtility.RectangleContainsScreenPoint(
                    shapeImage.rectTransform,
                    Input.mousePosition, _canvasCamera);

                _mouseLastRightClickPos = Input.mousePosition;

                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    (rectTransform.transform.parent as RectTransform),
                    Input.mousePosition, _canvasCamera, out var localPoint);
                _originalOffset = (Vector2)(new Vector3(localPoint.x, localPoint.y, transform.localPosition.z) -
                                            transform.localPosition);
            }

            if (Input.GetMouseButtonUp(1))
            {
                if (_isRightClicked)
                {
                    // After a rotation ends, the delete button is moved above the new highest
                    // corner.
                    CalculateDeleteButtonPosition();
                }
            
                _isRightClicked = false;
            }

            if (_isRightClicked && _mouseLastRightClickPos != Input.mousePosition)
            {
                // The angle per frame is distance × sign × rotationSpeedValue / targetFrameRate.
                // For example, 10 px to the right with speed 15 at 60 fps turns the shape 2.5
                // degrees about z.
                float dragSpeed = Vector3.Distance(Input.mousePosition, _mouseLastRightClickPos);
                // Only horizontal movement decides the direction. Movement with no rightward x
                // component, including purely vertical movement, counts as leftward.
                int isDragLeftOrRight = Input.mousePosition.x > _mouseLastRightClickPos.x ? 1 : -1;
                transform.localRotation *=
                    Quaternion.Euler(Vector3.forward * dragSpeed * isDragLeftOrRight * rotationSpeedValue / Application.targetFrameRate);

                _mouseLastRightClickPos = Input.mousePosition;

                if (shapeType == ShapeType.Rectangle)
                {
                    // The world rotation of the labels is reset so the measurement text stays
                    // upright while the rectangle turns.
                    lengthText.transform.rotation = Quaternion.identity;
                    widthText.transform.rotation = Quaternion.identity;
                }
            }
        }

        #endregion

        #region SCALING

        /// <summary>
        /// Keeps the shape at the same real-world size and place when the scale changes. Both its
        /// size and its distance from the parent's position are multiplied by newScale /
        /// _lastScale.
        /// </summary>
        private void ResizeObjectToNewScale(float newScale)
        {
            if (_lastScale == 0) return;
        
            float scaleRatio = newScale / _lastScale;

            // Scale shape
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x * scaleRatio,
                rectTransform.sizeDelta.y * scaleRatio);

            // Position it to the same place
            Vector2 pivot = _parentRect.position;
            Vector2 point = new Vector2(transform.position.x, transform.position.y);

            // For example, going from scale 25 to 50 gives a ratio of 2. A shape 3 world units
            // from the parent's position moves to 6 units along the same direction. A shape
            // exactly at that position stays there, because the normalized zero vector is zero.
            float newDistance = Vector3.Distance(point, pivot) * scaleRatio;
            Vector2 direction = (point - pivot).normalized;
            Vector2 newPoint = pivot + direction * newDistance;

            transform.position = new Vector3(newPoint.x, newPoint.y, transform.position.z);

            PositionHandles();
        }

        #endregion

        #region SETTERS

        /// <summary>
        /// Width is the top-left to top-right handle distance × 0.99 / _lastScale, rounded to one
        /// decimal. For example, 200 × 0.99 / 25 = 7.92, which becomes 7.9. Length uses the
        /// top-left to bottom-left distance the same way.
        /// </summary>
        private void UpdateLengthAndWidthToNewSize(bool changeUI = true)
        {
            _width = (float)Math.Round(Vector2.Distance(topLeft.transform.localPosition,
                topRight.transform.localPosition) * 0.99 / _lastScale,1);
            
            _length = (float)Math.Round(Vector2.Distance(topLeft.transform.localPosition,
                bottomLeft.transform.localPosition) * 0.99 / _lastScale,1);

            if (changeUI)
            {
                if (shapeType == ShapeType.Circle)
                {
                    Tab_DP2.Instance.UpdateCircleUIData(_length);
                }
                else if (shapeType == ShapeType.Rectangle)
                {
                    // The rectangle panel is also told whether the measurement labels are
                    // currently visible.
                    Tab_DP2.Instance.UpdateRectangleUIData(_width, _length, lengthTextHolder.gameObject.activeInHierarchy);
                }
            }
            
            UpdateSizeText();
        }

        /// <summary>
        /// This is the inverse of UpdateLengthAndWidthToNewSize: target handle distance = measure ×
        /// _lastScale / 0.99. For example, 7.9 at scale 25 gives about 199.5. PositionHandles runs
        /// first so the current distances reflect the rect.
        /// </summary>
        public virtual void SetWidthLength(float width, float length)
        {
            PositionHandles();

            _width = width;
            _length = length;

            float newWidth = (_width * _lastScale) / 0.99f;
            SetAnchorDistanceWidth(newWidth);

            float newLength = (_length * _lastScale) / 0.99f;
            SetAnchorDistanceLength(newLength);

            UpdateSizeText();
        }

        /// <summary>
        /// Unlike SetWidthLength, this does not call PositionHandles first. It relies on the
        /// handles already matching the rect.
        /// </summary>
        public virtual void SetWidth(float width)
        {
            _width = width;

            float newWidth = (_width * _lastScale) / 0.99f;
            SetAnchorDistanceWidth(newWidth);
        
            UpdateSizeText();
        }

        public virtual void SetLength(float length)
        {
            _length = length;

            float newLength = (_length * _lastScale) / 0.99f;
            SetAnchorDistanceLength(newLength);
        
            UpdateSizeText();
        }

        public virtual void SetSizeTextState(bool isEnabled)
        {
            if (shapeType == ShapeType.Rectangle)
            {
                lengthTextHolder.gameObject.SetActive(isEnabled);
                widthTextHolder.gameObject.SetActive(isEnabled);
                _isTextEnabled = isEnabled;
            }
        }
    
        /// <summary>
        /// Scales sizeDelta.x by the ratio of the target to the current handle distance. For
        /// example, a target of 300 against a current 200 turns a width of 100 into 150, clamped to
        /// minSize.x through maxSize.x.
        /// </summary>
        public void SetAnchorDistanceWidth(float targetDistance)
        {
            float previousDistance = Vector2.Distance(topLeft.transform.localPosition, topRight.transform.localPosition);
            float scaleFactor = targetDistance / previousDistance;

            float newWidth = Mathf.Clamp(rectTransform.sizeDelta.x * scaleFactor, minSize.x, maxSize.x);
        
            Vector2 newSize = rectTransform.sizeDelta;
            newSize.x = newWidth;

            rectTransform.sizeDelta = newSize;
        
            PositionHandles();
        }

        public void SetAnchorDistanceLength(float targetDistance)
        {
            float previousDistance = Vector2.Distance(topLeft.transform.localPosition, bottomLeft.transform.localPosition);
            float scaleFactor = targetDistance / previousDistance;

            float newLength = Mathf.Clamp(rectTransform.sizeDelta.y * scaleFactor, minSize.y, maxSize.y);

            Vector2 newSize = rectTransform.sizeDelta;
            newSize.y = newLength;

            rectTransform.sizeDelta = newSize;
        
            PositionHandles();
        }
    
    
        /// <summary>
        /// The handles are visible exactly while the shape is selected, and Update checks
        /// _isSelected before moving or rotating.
        /// </summary>
        public override void SetSelectedState(bool isSelected)
        {
            _isSelected = isSelected;
            handlesHolders.gameObject.SetActive(isSelected);
        }

        #region COLOR

        /// <summary>
        /// The fill keeps the given alpha, while the comparison and _selectedColor use the opaque
        /// version. So a translucent white fill still shows the outline.
        /// </summary>
        public override void SetColor(Color color)
        {
            shapeImage.color = color;
            color.a = 1;
            outlineImage.SetActive(color == Color.white);
            
            _selectedColor = color;
        }

        #endregion
    
        #endregion

        #region PRIVATES

        /// <summary>
        /// Places the button 1 world unit above the highest corner, horizontally at the corners'
        /// average, with its world rotation reset to upright.
        /// </summary>
        private void CalculateDeleteButtonPosition()
        {
            var (highestPoint, centerPoint) = GetHighestPointPosition();

            deleteButton.transform.position = new Vector3(centerPoint.x, highestPoint.y + 1,
                deleteButton.transform.position.z);
            deleteButton.transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// The comparison is strict, so when two corners share the top height the first in list
        /// order wins.
        /// </summary>
        private (Vector3 highestPoint, Vector3 centerPoint) GetHighestPointPosition()
        {
            List<Vector3> positions = new List<Vector3>()
            {
                topLeft.transform.position, topRight.transform.position, bottomLeft.transform.position,
                bottomRight.transform.position
            };

            Vector3 highestPoint = Vector3.zero;
            float maxY = float.MinValue;

            foreach (Vector3 point in positions)
            {
                if (point.y > maxY)
                {
                    maxY = point.y;
                    highestPoint = point;
                }
            }

            var average = positions.Aggregate(Vector3.zero, (acc, point) => acc + point) / positions.Count;

            return (highestPoint, average);
        }

        private bool IsMouseOverChild()
        {
            PointerEventData pointerEventData = new PointerEventData(_eventSystem);
            pointerEventData.position = Input.mousePosition;
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            _graphicRaycaster.Raycast(pointerEventData, raycastResults);

            // Iterate through the raycast results
            foreach (RaycastResult result in raycastResults)
            {
                // IsChildOf is also true for the shape's own transform, so a hit on the shape
                // itself counts.
                if (result.gameObject.transform.IsChildOf(rectTransform))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// GetWorldCorners returns bottom-left, top-left, top-right and bottom-right corners. It
        /// includes the rect's rotation, so the handles follow a rotated shape.
        /// </summary>
        private void PositionHandles()
        {
            Vector3[] worldPos = new Vector3[4];
            rectTransform.GetWorldCorners(worldPos);
            bottomLeft.transform.position = worldPos[0];
            topLeft.transform.position = worldPos[1];
            topRight.transform.position = worldPos[2];
            bottomRight.transform.position = worldPos[3];
        }

        /// <summary>
        /// The multiplier is captured in the closure when the listener is added.
        /// </summary>
        private void AddEventTriggerOnDrag(EventTrigger trigger, EventTriggerType eventType,
            Action<BaseEventData, Vector2> action, Vector2 dragMultiplayer)
        {
            EventTrigger.Entry entry = new()
            {
                eventID = eventType
            };

            entry.callback.AddListener((data) => { action.Invoke(data, dragMultiplayer); });

            trigger.triggers.Add(entry);
        }

        private void AddEventTrigger(EventTrigger trigger, EventTriggerType eventType,
            Action<BaseEventData, Vector2, Transform> action, Vector2 vector, Transform trans)
        {
            EventTrigger.Entry entry = new()
            {
                eventID = eventType
            };

            entry.callback.AddListener((data) => { action.Invoke(data, vector, trans); });

            trigger.triggers.Add(entry);
        }

        /// <summary>
        /// Records the starting size and pointer position. It then derives the fixed corner and the
        /// axis signs from the handle's world position. Setting _isResizingShape blocks the shape
        /// from moving in Update until OnEndDrag.
        /// </summary>
        public void OnBeginDrag(BaseEventData data, Vector2 anchor, Transform trans)
        {
            PointerEventData pointerEventData = (PointerEventData)data;
            _originalSizeDelta = rectTransform.sizeDelta;
            _originalMousePosition = pointerEventData.position;

            _selectedAnchor = CalculateAnchor(trans.position);

            _isResizingShape = true;

            _selectedMultiplayer = CalculateMultiplier(trans.position);

            Debug.Log($"{_selectedAnchor} : {_selectedMultiplayer}");
        }

        /// <summary>
        /// Releasing a handle repositions the delete button and recomputes the measures, this time
        /// sending them to Tab_DP2.
        /// </summary>
        public void OnEndDrag(BaseEventData data, Vector2 anchor, Transform trans)
        {
            _isResizingShape = false;
            CalculateDeleteButtonPosition();
            UpdateLengthAndWidthToNewSize();
        }

        /// <summary>
        /// The new size is the starting size plus the total pointer delta since the press. The
        /// delta is multiplied per axis by _selectedMultiplayer and rotated through the shape's
        /// transform.
        /// </summary>
        public void OnDrag(BaseEventData data, Vector2 dragMultiplier)
        {
            Vector2 dragPositionDelta = (((PointerEventData)data).position - _originalMousePosition);

            // For example, with the bottom-left handle the multiplier is (-1, -1). Dragging 20 px
            // left gives -20 × -1 = +20 of width before clamping.
            Vector2 draggedSize = (_originalSizeDelta +
                                   (Vector2)transform.TransformDirection(new Vector2(dragPositionDelta.x,
                                       dragPositionDelta.y) * _selectedMultiplayer));

            Vector2 newSize = new Vector2(Mathf.Clamp(draggedSize.x, this.minSize.x, this.maxSize.x),
                Mathf.Clamp(draggedSize.y, this.minSize.y, this.maxSize.y));
            // A circle takes the larger of the two clamped sides on both axes, so it stays round.
            if (shapeType == ShapeType.Circle)
            {
                float maxSize = Mathf.Max(newSize.x, newSize.y);
                newSize = new Vector2(maxSize, maxSize);
            }

            Vector3 currentSize = rectTransform.sizeDelta;

            Vector2 sizeDelta = newSize - (Vector2)currentSize;
            // Only the change since the current size is applied. Each axis shifts by change × (0.5
            // − anchor) so the fixed corner holds for a centre pivot. For example, dragging
            // top-right (anchor 0,0) and growing width by 10 moves the rect right 5, leaving its
            // left edge in place.
            Vector3 offset = new Vector2(sizeDelta.x * (0.5f - _selectedAnchor.x),
                sizeDelta.y * (0.5f - _selectedAnchor.y));
            var newOffset = transform.TransformDirection(offset);

            rectTransform.anchoredPosition += (Vector2)newOffset;
            rectTransform.sizeDelta = newSize;

            PositionHandles();
        }

        /// <summary>
        /// Picks the sign by quadrant around the centroid: above-right (1,1), above-left (-1,1),
        /// below-right (1,-1), below-left (-1,-1). A point level with the centre counts as below.
        /// </summary>
        private Vector2 CalculateMultiplier(Vector3 pointPosition)
        {
            List<Vector3> points = new List<Vector3>()
            {
                topLeft.transform.position, topRight.transform.position, bottomLeft.transform.position,
                bottomRight.transform.position
            };

            Vector3 center = ComputeCentroid(points);

            if (pointPosition.y > center.y)
            {
                if (pointPosition.x > center.x)
                {
                    return new Vector2(1f, 1);
                }

                return new Vector2(-1f, 1);
            }
            else
            {
                if (pointPosition.x > center.x)
                {
                    return new Vector2(1f, -1);
                }

                return new Vector2(-1f, -1);
            }
        }

        /// <summary>
        /// Returns the normalized position of the diagonally opposite corner. For example, a handle
        /// above and right of the centre yields (0,0), so the bottom-left corner stays fixed.
        /// </summary>
        private Vector2 CalculateAnchor(Vector3 pointPosition)
        {
            List<Vector3> points = new List<Vector3>()
            {
                topLeft.transform.position, topRight.transform.position, bottomLeft.transform.position,
                bottomRight.transform.position
            };

            Vector3 center = ComputeCentroid(points);

            if (pointPosition.y > center.y)
            {
                if (pointPosition.x > center.x)
                {
                    return new Vector2(0, 0f);
                }

                return new Vector2(1, 0);
            }
            else
            {
                if (pointPosition.x > center.x)
                {
                    return new Vector2(0, 1);
                }

                return new Vector2(1, 1);
            }
        }

        /// <summary>
        /// Averages only x and y, and the returned z is 0. Callers compare only those two axes.
        /// </summary>
        private Vector3 ComputeCentroid(List<Vector3> points)
        {
            float centerX = 0;
            float centerY = 0;

            foreach (Vector3 point in points)
            {
                centerX += point.x;
                centerY += point.y;
            }

            return new Vector3(centerX / points.Count, centerY / points.Count);
        }

        /// <summary>
        /// Labels show one decimal followed by " m", and only rectangles have them.
        /// </summary>
        private void UpdateSizeText()
        {
            if (shapeType == ShapeType.Rectangle)
            {
                lengthText.text = _length.ToString("F1") + " m";
                widthText.text = _width.ToString("F1") + " m";
            }
        }

        #endregion

        #region PUBLICS

        public override Vector2 GetSizeDelta()
        {
            return rectTransform.sizeDelta;
        }

        /// <summary>
        /// Decodes the stored colour into RGB with a fixed alpha of 0.7. It restores the world
        /// position, the local rotation from Euler angles and the sizeDelta, whose z is dropped.
        /// Setting _isSaved changes what Start does only if this runs before Start.
        /// </summary>
        public void SetSavedData(DataContainer.StandardShapeData standardShape)
        {
            Vector3 colorData = DataContainer.FormatBytesToVector3Static(standardShape.color);
            SetColor(new Color(colorData.x, colorData.y, colorData.z, 0.7f));

            rectTransform.position = DataContainer.FormatBytesToVector3Static(standardShape.transformData.position);
            rectTransform.localRotation =
                Quaternion.Euler(DataContainer.FormatBytesToVector3Static(standardShape.transformData.rotation));
            rectTransform.sizeDelta =
                DataContainer.FormatBytesToVector3Static(standardShape.transformData.sizeDelta);
            _isSaved = true;
        }

        /// <summary>
        /// Same restore as the standard-shape overload, plus the stored visibility of the
        /// measurement labels.
        /// </summary>
        public void SetSavedData(DataContainer.RectangleShapeData standardShape)
        {
            Vector3 colorData = DataContainer.FormatBytesToVector3Static(standardShape.color);
            SetColor(new Color(colorData.x, colorData.y, colorData.z, 0.7f));

            rectTransform.position = DataContainer.FormatBytesToVector3Static(standardShape.transformData.position);
            rectTransform.localRotation =
                Quaternion.Euler(DataContainer.FormatBytesToVector3Static(standardShape.transformData.rotation));
            rectTransform.sizeDelta =
                DataContainer.FormatBytesToVector3Static(standardShape.transformData.sizeDelta);
            SetSizeTextState(standardShape.showMeasurement);
            _isSaved = true;
        }

        #endregion
    }
}
