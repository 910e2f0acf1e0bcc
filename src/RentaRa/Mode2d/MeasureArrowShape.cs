/*
 * Draws a two-headed measuring arrow on a UI canvas and shows the distance between its heads as a
 * label in metres. Start wires drag callbacks onto each head. Update handles two things: placing
 * the right head just after spawn, and dragging the whole shape by its body. Every head move runs
 * ResetBody and then UpdateText, so the body stretches between the heads and the label follows.
 * The pixels-per-unit ratio lives in _lastScale, read on each OnEnable. The inherited _isSelected
 * flag gates all editing, and SetSelectedState toggles it together with the delete button and the
 * head colours.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class MeasureArrowShape : ShapeDP
    {
        #region Serialized Fields

        [SerializeField] 
        private Button deleteButton;
        [SerializeField] 
        private TMP_Text measureText;

        [SerializeField] 
        private RectTransform rectTransform;
        [Space]
        [SerializeField] 
        private RectTransform leftArrow;
        [SerializeField] 
        private RectTransform rightArrow;
        [SerializeField] 
        private RectTransform arrowBody;
        [SerializeField] 
        private Image leftArrowImage;
        [SerializeField] 
        private Image rightArrowImage;
        
        [SerializeField] 
        private Color selectedColor;
        [SerializeField] 
        private Color normalColor;
        
        [Space]
        [SerializeField] 
        private EventTrigger leftArrowEventTrigger;
        [SerializeField] 
        private EventTrigger rightArrowEventTrigger;

        #endregion

        #region Private Fields

        /// <summary>
        /// Pixels per measured unit, zero until the first OnEnable. SetLength multiplies by it;
        /// UpdateText and SetSelectedState divide by it.
        /// </summary>
        private float _lastScale;
        private float _arrowPartsSize;
        /// <summary>
        /// Set by EnableAddMode right after spawning. While true, Update makes the right head
        /// follow the cursor, and the first click inside the parent rect ends it.
        /// </summary>
        private bool _isInAddMode;


        private Camera _canvasCamera;
        private RectTransform _parentRect;
        [SerializeField]
        private float dragThreshold = 5f;
        /// <summary>
        /// True between a head's BeginDrag and EndDrag. It blocks body dragging in Update, so
        /// moving a head does not also move the whole arrow.
        /// </summary>
        private bool _isPointMoving;
        /// <summary>
        /// Armed only by a press that lands on the body, and cleared on any mouse release.
        /// </summary>
        private bool _canDrag;
        private Vector3 _originalMouseDragPosition;
        /// <summary>
        /// Press point minus the shape's local position in parent space. Subtracting it while
        /// dragging keeps the grab point under the cursor.
        /// </summary>
        private Vector2 _originalOffset;

        // Cached references for child button detection
        private GraphicRaycaster _graphicRaycaster;
        private EventSystem _eventSystem;

        #endregion

        #region MonoBehaviour Methods

        private void Start()
        {
            // The canvas camera is used for every screen-to-canvas conversion in this class.
            _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
            _parentRect = rectTransform.parent.GetComponent<RectTransform>();
            deleteButton.onClick.AddListener(() =>
            {
                Debug.Log("Delete button pressed");
                OnDeleteButtonPressed();
            });

            // Cache raycaster references
            _graphicRaycaster = GetComponentInParent<GraphicRaycaster>();
            _eventSystem = EventSystem.current;

            // Each head gets three entries. BeginDrag sets _isPointMoving, Drag moves that head to
            // the cursor, and EndDrag clears the flag and repositions the delete button.
            AddEventTrigger(leftArrowEventTrigger, EventTriggerType.BeginDrag, OnStartPointDrag);
            AddEventTrigger(rightArrowEventTrigger, EventTriggerType.BeginDrag, OnStartPointDrag);
            AddEventTrigger(leftArrowEventTrigger, EventTriggerType.Drag, MoveLeftArrow);
            AddEventTrigger(rightArrowEventTrigger, EventTriggerType.Drag, MoveRightArrow);
            AddEventTrigger(leftArrowEventTrigger, EventTriggerType.EndDrag, OnEndPointDrag);
            AddEventTrigger(rightArrowEventTrigger, EventTriggerType.EndDrag, OnEndPointDrag);
        }

        private void OnEnable()
        {
            var dp2Dropdown = GeoLocation.GeoLocationView.Instance.GetDp2DropDownValue();
            // For example, HundredValue 200 with a dropdown value of 50 gives 200 / 0.5 = 400.
            var newScale = Tab_DP2.Instance.HundredValue / ((float)dp2Dropdown / 100f);
        
            // On the first enable _lastScale is still 0, so the scale is only recorded. Later
            // enables with a different scale resize the arrow instead.
            if (_lastScale != 0f && _lastScale != newScale)
            {
                // Resize the object relative to its center when the scale changes
                ResizeObjectToNewScale(newScale);
            }
            // ResizeObjectToNewScale already stores newScale; this line covers the first enable
            // and the unchanged-scale case.
            _lastScale = newScale;
            UpdateText();
        }

        private void Update()
        {
            // Add-mode path. It returns early so the body-drag logic below never runs while the
            // arrow is being placed.
            if (_isInAddMode)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    // Only a click inside the parent rect ends add mode; a click outside leaves it
                    // on.
                    if (IsPointInSideRect(_parentRect))
                    {
                        _isInAddMode = false;
                        CalculateDeleteButtonPosition();
                    }
                }
                else
                {
                    if (IsPointInSideRect(_parentRect))
                    {
                        // MoveRightArrow acts only while _isSelected, so the head follows the
                        // cursor only once the spawner has selected this shape.
                        MoveRightArrow(null);
                    }
                }
                return;
            }
        
            // Handle dragging updates (mouse drag on body)
            if (Input.GetMouseButtonDown(0) && _isSelected && !_isPointMoving)
            {
                // A press on the body arms dragging. A press anywhere else, including on a head,
                // disarms it.
                if (IsPointInSideRect(arrowBody))
                {
                    _canDrag = true;
                    _originalMouseDragPosition = Input.mousePosition;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform.parent as RectTransform, Input.mousePosition, _canvasCamera, out Vector2 localPoint);
                    // For example, a press at local (120,40) with the shape at (100,30) stores the
                    // offset (20,10); the z part is dropped by the Vector2 field.
                    _originalOffset = new Vector3(localPoint.x, localPoint.y, transform.localPosition.z) - transform.localPosition;
                }
                else
                {
                    _canDrag = false;
                }
            }
            
            if (Input.GetMouseButton(0) && _canDrag && _isSelected && !_isPointMoving)
            {
                if (RectTransformUtility.RectangleContainsScreenPoint(_parentRect, Input.mousePosition, _canvasCamera))
                {
                    // With the offset (20,10) and the cursor at local (150,60), the shape moves to
                    // (130,50) with z set to -1. Nothing moves while the cursor is outside the
                    // parent rect.
                    if ((Input.mousePosition - _originalMouseDragPosition).magnitude > dragThreshold)
                    {
                        // Calculate the new position based on the mouse's current position and the original offset
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform.parent as RectTransform, Input.mousePosition, _canvasCamera, out Vector2 localPoint);
                    
                        // Update the anchored position to the new position
                        // Set the Z position to -1 to bring the object to the front
                        Vector3 newLocalPosition = new Vector3(localPoint.x, localPoint.y, -1f);
                        rectTransform.localPosition = newLocalPosition - (Vector3)_originalOffset;
                    }
                }
            }

            // Handle drag ending
            if (Input.GetMouseButtonUp(0))
            {
                // A release anywhere ends a body drag.
                _canDrag = false;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts length to pixels as length * _lastScale / 0.99; for example, 5 at scale 40
        /// gives about 202.02. It widens the body to that width, then snaps each head to the middle
        /// of the body's matching edge. The label is read back from the head positions, so it shows
        /// the rounded measured value rather than length itself.
        /// </summary>
        public void SetLength(float length)
        {
            var lengthInPixels = length * _lastScale / 0.99f;
            var newArrowBodySize = arrowBody.sizeDelta;
            newArrowBodySize.x = lengthInPixels;
            arrowBody.sizeDelta = newArrowBodySize;
            
            // Calculate the edge centers of the arrow body rect in world position
            var arrowBodyCornersWorldPos = new Vector3[4];
            arrowBody.GetWorldCorners(arrowBodyCornersWorldPos);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0
            // and 1 form the left edge and corners 2 and 3 form the right edge.
            Vector3 arrowBodyLeftCenterWorldPos = (arrowBodyCornersWorldPos[0] + arrowBodyCornersWorldPos[1]) / 2; // middle of the left edge
            Vector3 arrowBodyRightCenterWorldPos = (arrowBodyCornersWorldPos[2] + arrowBodyCornersWorldPos[3]) / 2; // middle of the right edge

            // Set the position of the left and right arrows based on the new size of the arrow body
            leftArrow.transform.position = new Vector3(arrowBodyLeftCenterWorldPos.x, arrowBodyLeftCenterWorldPos.y, leftArrow.transform.position.z);
            rightArrow.transform.position = new Vector3(arrowBodyRightCenterWorldPos.x, arrowBodyRightCenterWorldPos.y, rightArrow.transform.position.z);
            
            // The same formula as UpdateText. Heads 200 local units apart at scale 40 give (200 +
            // _arrowPartsSize) * 0.99 / 40, which is 4.95 when _arrowPartsSize is zero, rounded to
            // two decimals.
            var distance = ((float)Math.Round((((Vector2.Distance(leftArrow.transform.localPosition, rightArrow.transform.localPosition)) + _arrowPartsSize) * 0.99 / _lastScale), 2));
            measureText.text = distance.ToString() + " m";
            CalculateDeleteButtonPosition();
        }

        /// <summary>
        /// Called by the spawner right after instantiating the arrow.
        /// </summary>
        public void EnableAddMode()
        {
            _isInAddMode = true;
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Scales the head-to-head distance by newScale / _lastScale around its midpoint. It then
        /// scales the midpoint's distance from the parent rect's world position by the same factor,
        /// keeping all directions. For example, going from scale 40 to 80 gives a factor of 2:
        /// heads 1 world unit apart end up 2 apart, and a midpoint 3 units from the parent ends up
        /// 6 away.
        /// </summary>
        private void ResizeObjectToNewScale(float newScale)
        {
            if (_lastScale == 0f) return; // Prevent division by zero
            // Step 1: Find the arrow end points
            Vector2 startPoint = new Vector2(leftArrow.position.x, leftArrow.position.y);
            Vector2 endPoint  = new Vector2(rightArrow.position.x, rightArrow.position.y);
            
            // Step 2: Calculate scale factor
            float scaleFactor = newScale / _lastScale;
            // _lastScale is stored here so that the UpdateText call at the end already divides by
            // the new scale.
            _lastScale = newScale;
            // Step 3: Calculate the new distance between the two end points
            float newDistance = Vector3.Distance(startPoint, endPoint) * scaleFactor;
            // Step 4: Calculate the center point
            var centerPoint = (startPoint + endPoint) * 0.5f; // Calculate the midpoint of the original line segment

            // Step 5: Calculate the direction vector of the original line segment
            Vector2 direction = (endPoint - startPoint).normalized;
            // A near-zero difference normalises to a zero vector, so this catches coincident heads
            // and falls back to horizontal.
            if (direction.sqrMagnitude < 0.001f)
            {
                // Handle the case where the transforms are too close
                direction = Vector2.right; // or any default direction
                Debug.LogWarning("Transforms are too close, using default direction");
            }
            // Step 6: Calculate the new end points for the line segment
            var newStart = centerPoint - direction * (newDistance * 0.5f);
            var newEnd = centerPoint + direction * (newDistance * 0.5f);

            // Step 7: Apply these new start and end points to the transforms
            leftArrow.position = new Vector3(newStart.x, newStart.y, leftArrow.position.z);
            rightArrow.position = new Vector3(newEnd.x, newEnd.y, rightArrow.position.z);
            // Step 8: Correct the distance from parent transform
            // Find the center point between the start and end
            centerPoint = (newStart + newEnd) / 2;
            float distanceToCenter = Vector2.Distance(newStart, centerPoint);
            Vector2 directionToLeft = (newStart - centerPoint).normalized;
            float distanceToRight = Vector2.Distance(newEnd, centerPoint);
            Vector2 directionToRight = (newEnd - centerPoint).normalized;

            // Calculate the distance from the parent transform to the center point
            var parentTransformWorldPos = (Vector2)_parentRect.position;
            var currentDistanceToStart = Vector3.Distance(centerPoint, parentTransformWorldPos);
            // If the midpoint sits exactly on the parent's position, this direction is zero and
            // the midpoint stays there.
            var direction2 = (centerPoint - parentTransformWorldPos).normalized;
            // Scale the distance by the scale factor
            var newDistanceToStart = currentDistanceToStart * scaleFactor;

            centerPoint = parentTransformWorldPos + direction2 * newDistanceToStart;

            var newPosToLeft = centerPoint + directionToLeft * distanceToCenter;
            leftArrow.position = new Vector3(newPosToLeft.x, newPosToLeft.y, leftArrow.position.z);
            var newPosToRight = centerPoint + directionToRight * distanceToRight;
            rightArrow.position = new Vector3(newPosToRight.x, newPosToRight.y, rightArrow.position.z);
            
            // The body and label are rebuilt from the final head positions.
            ResetBody();
            UpdateText();
        }
        
        /// <summary>
        /// Appends a new entry on every call. After Start, each head trigger holds three entries.
        /// </summary>
        private void AddEventTrigger(EventTrigger trigger, EventTriggerType eventType, Action<BaseEventData> action)
        {
            var entry = new EventTrigger.Entry { eventID = eventType };
            entry.callback.AddListener((data) => { action.Invoke(data); });
            trigger.triggers.Add(entry);
        }

        /// <summary>
        /// Places the button at the heads' world midpoint, then 48 units up in anchored space. If
        /// it ends up within 46 of the left head, it shifts 42 left; otherwise, if it is within 46
        /// of the right head, it shifts 42 right.
        /// </summary>
        private void CalculateDeleteButtonPosition()
        {
            var middlePointWorldPos = (leftArrow.transform.position + rightArrow.transform.position) / 2f;
            var deleteButtonRect = deleteButton.GetComponent<RectTransform>();
            deleteButton.transform.position = middlePointWorldPos;

            var offsetPos = new Vector2(0, 48);
            deleteButtonRect.anchoredPosition += offsetPos;
            // Set the minimum distance to disable delete button in certain positions
            var minDistance = 46f;
            var distanceToLeftArrow = Mathf.Abs(Vector2.Distance(deleteButtonRect.anchoredPosition, leftArrow.anchoredPosition));
            var distanceToRightArrow = Mathf.Abs(Vector2.Distance(deleteButtonRect.anchoredPosition, rightArrow.anchoredPosition));
            if (distanceToLeftArrow < minDistance)
            {
                offsetPos = new Vector2(-42,0);
                deleteButtonRect.anchoredPosition += offsetPos;
            }else if (distanceToRightArrow < minDistance)
            {
                offsetPos = new Vector2(42,0);
                deleteButtonRect.anchoredPosition += offsetPos;
            }
        }

        private void OnStartPointDrag(BaseEventData data)
        {
            _isPointMoving = true;
        }

        private void OnEndPointDrag(BaseEventData data)
        {
            _isPointMoving = false;
            CalculateDeleteButtonPosition();
        }
        
        /// <summary>
        /// Raycasts the cursor through the parent's GraphicRaycaster and through the delete
        /// button's own raycaster, then merges the hits. It returns true if any hit is this shape's
        /// rect or one of its descendants.
        /// </summary>
        private bool IsMouseOverChild()
        {
            PointerEventData pointerData = new PointerEventData(_eventSystem)
            {
                position = Input.mousePosition
            };

            List<RaycastResult> results = new List<RaycastResult>();
            _graphicRaycaster.Raycast(pointerData, results);

            List<RaycastResult> results2 = new List<RaycastResult>();
            var selectWithDeleteRaycaster = deleteButton.GetComponent<GraphicRaycaster>();
            selectWithDeleteRaycaster.Raycast(pointerData, results2);
            results.AddRange(results2);
            foreach (RaycastResult result in results)
            {
                if (result.gameObject.transform.IsChildOf(rectTransform))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the delete button only while selected and tints both heads. When selecting, it
        /// pushes the current rounded distance to Tab_DP2.
        /// </summary>
        public override void SetSelectedState(bool isSelected)
        {
            _isSelected = isSelected;
            deleteButton.gameObject.SetActive(isSelected);
            leftArrowImage.color = isSelected ? selectedColor : normalColor;
            rightArrowImage.color = isSelected ? selectedColor : normalColor;
            if (_isSelected)
            {
                var distance = ((float)Math.Round((((Vector2.Distance(leftArrow.transform.localPosition, rightArrow.transform.localPosition)) + _arrowPartsSize) * 0.99 / _lastScale), 2));
                Tab_DP2.Instance.UpdateMeasureArrowUIData(distance.ToString());
            }
        }
        
        /// <summary>
        /// The event data is ignored. The head follows Input.mousePosition converted through the
        /// canvas camera and keeps its own z. Nothing happens while the shape is unselected or the
        /// cursor is outside the parent rect.
        /// </summary>
        private void MoveLeftArrow(BaseEventData data)
        {
            if (_isSelected)
            {
                if (IsPointInSideRect(_parentRect))
                {
                    var worldPos = _canvasCamera.ScreenToWorldPoint(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
                    leftArrow.transform.position = new Vector3(worldPos.x, worldPos.y, leftArrow.transform.position.z);
                    ResetBody();
                    UpdateText();
                }
            }
        }
        
        private void MoveRightArrow(BaseEventData data)
        {
            if (_isSelected)
            {
                if (IsPointInSideRect(_parentRect))
                {
                    var worldPos = _canvasCamera.ScreenToWorldPoint(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
                    rightArrow.transform.position = new Vector3(worldPos.x, worldPos.y, rightArrow.transform.position.z);
                    ResetBody();
                    UpdateText();
                }
            }
        }
        
        /// <summary>
        /// The parameter hides the field of the same name, so this tests whichever rect is passed
        /// in.
        /// </summary>
        private bool IsPointInSideRect(RectTransform rectTransform)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition, _canvasCamera);
        }

        private void UpdateText()
        {
            var distance = ((float)Math.Round((((Vector2.Distance(leftArrow.transform.localPosition, rightArrow.transform.localPosition)) + _arrowPartsSize) * 0.99 / _lastScale), 2));
            measureText.text = distance.ToString() + " m";
            // The null check lets the label update even when no Tab_DP2 instance exists.
            if (Tab_DP2.Instance)
            {
                Tab_DP2.Instance.UpdateMeasureArrowUIData(distance.ToString());
            }
        }

        /// <summary>
        /// Aligns the body to the left-to-right head direction; a right head up and to the right at
        /// 45 degrees gives a Z rotation of 45. The body is then centred between the heads and
        /// sized to their local distance, and both heads take its rotation so their tips point
        /// along it.
        /// </summary>
        private void ResetBody()
        {
            var direction = rightArrow.transform.position - leftArrow.transform.position;
            direction.Normalize();
            arrowBody.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
            arrowBody.transform.position = (leftArrow.transform.position + rightArrow.transform.position) / 2f;
            arrowBody.sizeDelta = new Vector2(Vector2.Distance(leftArrow.transform.localPosition, rightArrow.transform.localPosition), arrowBody.sizeDelta.y);
            rightArrow.transform.rotation = arrowBody.transform.rotation;
            leftArrow.transform.rotation = arrowBody.transform.rotation;
        }

        #endregion

        #region DataContainer

        /// <summary>
        /// Stores world positions for the root and both heads only. Body, rotations and label are
        /// not saved, because SetSavedData rebuilds them.
        /// </summary>
        public DataContainer.MeasuringArrowData GetSaveData()
        {
            return new DataContainer.MeasuringArrowData()
            {
                position = DataContainer.FormatVector3ToBytesStatic(transform.position),
                leftArrowPosition = DataContainer.FormatVector3ToBytesStatic(leftArrow.position),
                rightArrowPosition = DataContainer.FormatVector3ToBytesStatic(rightArrow.position)
            };
        }
        
        public void SetSavedData(DataContainer.MeasuringArrowData data)
        {
            transform.position = DataContainer.FormatBytesToVector3Static(data.position);
            // Heads are written after the root, so their saved world positions are the final ones.
            leftArrow.position = DataContainer.FormatBytesToVector3Static(data.leftArrowPosition);
            rightArrow.position = DataContainer.FormatBytesToVector3Static(data.rightArrowPosition);
            ResetBody();
            UpdateText();
            // Restored arrows start deselected, with the delete button hidden and the heads in
            // normalColor.
            SetSelectedState(false);
        }
        
        #endregion
    }
}
