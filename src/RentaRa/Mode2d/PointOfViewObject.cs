/*
 * A point-of-view marker on a UI canvas that the user can drag and rotate, with an editable text
 * label that follows the rotation. Update polls the mouse every frame. A left press inside the
 * marker, followed by a drag past a pixel threshold, moves it within its parent. A right press on
 * the shape image, followed by mouse movement, rotates the image; SetPositionToRotation then moves
 * the label to one of four anchors, and CheckToChangeTextPosition flips the label to the opposite
 * side when the parent masks it. OnEnable rescales the marker's distance from its parent when the
 * scale derived from GeoLocationView and Tab_DP2 has changed.
 */
using System.Collections.Generic;
using RentaRa.Mode2d.GeoLocation;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace RentaRa.Mode2d
{
    public class PointOfViewObject : ShapeDP
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private Image shapeImage;
        [SerializeField] private TMP_InputField textIF;
        [SerializeField] private Button deleteButton;
        /// <summary>
        /// Label positions indexed by rotation range: 0 for rotations up to 45° or from 315°, 1 up
        /// to 135°, 2 up to 225°, 3 below 315°. At least four entries are required.
        /// </summary>
        [SerializeField] private List<Transform> anchors;

        /// <summary>
        /// Pixels the cursor must travel from the press point before a left drag moves the marker,
        /// so a plain click does not nudge it.
        /// </summary>
        [Space, SerializeField] private float dragThreshold = 5f;
        /// <summary>
        /// Degrees per pixel of mouse travel, before the division by Application.targetFrameRate in
        /// Update.
        /// </summary>
        [SerializeField] private float rotationSpeedValue = 10F;

        private bool _canDrag = false;
        private bool _isRightClicked = false;
    
        private Camera _canvasCamera;
        private RectTransform _parentRect;
        /// <summary>
        /// Parent-local cursor position minus marker position at the press. Dragging subtracts it
        /// so the marker keeps its grip point instead of snapping its pivot to the cursor.
        /// </summary>
        private Vector2 _originalOffset;
        private Vector3 _originalMouseDragPosition;
        private Vector3 _mouseLastRightClickPos;
        private float _rotationValue;

        //Raycast variables.
        private GraphicRaycaster _graphicRaycaster;
        private EventSystem _eventSystem;

        /// <summary>
        /// Scale recorded by the previous OnEnable; 0 means none has been recorded yet.
        /// </summary>
        private float _lastScale;

        private void Start()
        {
            // The canvas camera and the parent rect are cached here because every screen-to-local
            // conversion in Update needs them.
            _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
            _parentRect = rectTransform.parent.GetComponent<RectTransform>();

            //Add listeners.
            deleteButton.onClick.AddListener(() => OnDeleteButtonPressed());
        
            //Raycast variables.
            _graphicRaycaster = GetComponentInParent<GraphicRaycaster>();
            _eventSystem = EventSystem.current;
        }

        private void OnEnable()
        {
            // Worked example: HundredValue 200 with a dropdown value of 50 gives 200 / 0.5 = 400.
            // If the dropdown later reads 100, the new scale is 200, and the resize halves the
            // marker's distance from the parent.
            float dpValue = GeoLocationView.Instance.GetDp2DropDownValue();
            float HvalueNewScale = Tab_DP2.Instance.HundredValue / (dpValue / 100);
        
            // The first enable only records the scale. _lastScale is assigned after the resize
            // because ResizeObjectToNewScale reads it as the old value.
            if (_lastScale != 0 && _lastScale != HvalueNewScale)
            {
                ResizeObjectToNewScale(HvalueNewScale);
            }

            _lastScale = HvalueNewScale;
        }

        private void Update()
        {
            //Dragging
            if (Input.GetMouseButtonDown(0))
            {
                // Each marker instance runs this check on its own. _canDrag is true only when the
                // press lands on the marker rect or on its shape image.
                _originalMouseDragPosition = Input.mousePosition;
                _canDrag = RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition,
                    _canvasCamera)
                    || RectTransformUtility.RectangleContainsScreenPoint(shapeImage.rectTransform, Input.mousePosition,
                        _canvasCamera);
            
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRect,
                    Input.mousePosition,
                    _canvasCamera, out Vector2 localMousePosition);

                _originalOffset = new Vector3(localMousePosition.x, localMousePosition.y,
                    rectTransform.localPosition.z) - rectTransform.localPosition;
            }

            if (Input.GetMouseButton(0))
            {
                // Movement needs the marker selected, the press started on it, and the cursor
                // inside the parent rect; the marker stops following once the cursor leaves the
                // parent.
                if (_isSelected && _canDrag &&
                    RectTransformUtility.RectangleContainsScreenPoint(_parentRect, Input.mousePosition, _canvasCamera))
                {
                    var distance = (Vector2)(Input.mousePosition - _originalMouseDragPosition);
                    // The distance is measured from the press point, not from the last frame. With
                    // the default of 5, a 3-pixel wobble does nothing; past 5 pixels the marker
                    // follows the cursor every frame.
                    if (distance.magnitude > dragThreshold)
                    {
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRect, Input.mousePosition,
                            _canvasCamera, out Vector2 localMousePosition);
                        rectTransform.localPosition = localMousePosition - _originalOffset;
                    }
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                _canDrag = false;
                // A finished drag may leave the label masked by the parent, so its side is checked
                // again.
                CheckToChangeTextPosition();
            }

            if (Input.GetMouseButtonDown(1))
            {
                // Rotation can start only from a right press on the shape image itself, not from
                // anywhere in the marker rect.
                _isRightClicked = RectTransformUtility.RectangleContainsScreenPoint(shapeImage.rectTransform,
                    Input.mousePosition,
                    _canvasCamera);
                _mouseLastRightClickPos = Input.mousePosition;

                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform.parent as RectTransform,
                    Input.mousePosition,
                    _canvasCamera, out Vector2 localMousePosition);
                _originalOffset = new Vector3(localMousePosition.x, localMousePosition.y,
                    transform.localPosition.z) - transform.localPosition;
            }

            if (Input.GetMouseButtonUp(1))
            {
                // Only a right drag that began on this marker rechecks the label placement on
                // release.
                if (_isRightClicked)
                {
                    CalculateDeleteButtonPosition();

                    CheckToChangeTextPosition();
                }

                _isRightClicked = false;
            }

            if (_isSelected && _isRightClicked && _mouseLastRightClickPos != Input.mousePosition)
            {
                float distance = Vector3.Distance(Input.mousePosition, _mouseLastRightClickPos);
                // The sign comes only from horizontal movement, but the amount is the full
                // distance, so a purely vertical move rotates in the negative direction. Example:
                // 6 px to the right at speed 10 and a target frame rate of 60 adds 6 * 10 / 60 = 1
                // degree.
                int directionValue = Input.mousePosition.x > _mouseLastRightClickPos.x ? 1 : -1;
                shapeImage.transform.localRotation *= Quaternion.Euler(
                    Vector3.forward * (distance * directionValue * rotationSpeedValue / Application.targetFrameRate));
                // Resetting the reference point means each frame adds only its own movement.
                _mouseLastRightClickPos = Input.mousePosition;

                if (shapeImage.transform.localRotation.eulerAngles.z < 0)
                {
                    shapeImage.transform.localRotation = Quaternion.Euler(0, 0,
                        shapeImage.transform.localRotation.eulerAngles.z + 360);
                }

                // Placement uses the image's world rotation, so any parent rotation is included.
                SetPositionToRotation(shapeImage.transform.rotation.eulerAngles.z);
            }
        }

        public void SetText(string message)
        {
            textIF.text = message;
        }

        /// <summary>
        /// The final call, made with the normalized angle, decides the label's position. Example:
        /// with no parent rotation, -90 first lands in the else branch (anchor 0), then the applied
        /// rotation reads back as 270, which moves the label to anchor 3 and stores 270 in
        /// _rotationValue.
        /// </summary>
        public void SetRotationValue(float rotation)
        {
            SetPositionToRotation(rotation);
            shapeImage.transform.localRotation = Quaternion.Euler(Vector3.forward * rotation);
            SetPositionToRotation(shapeImage.transform.rotation.eulerAngles.z);
        }

        /// <summary>
        /// Moves the marker along the line from the parent's world position, scaling that distance
        /// by newScale / _lastScale. Example: a marker 10 units from the pivot with a factor of 0.5
        /// ends up 5 units away in the same direction. A marker exactly at the pivot stays put.
        /// </summary>
        private void ResizeObjectToNewScale(float newScale)
        {
            if (_lastScale == 0)
            {
                return; // Avoid division by zero
            }

            // Calculate scale factor
            float scaleFactor = newScale / _lastScale;

            // Use the parent's position as the pivot
            Vector2 pivotPosition = _parentRect.position;

            // Calculate direction from pivot to the object
            Vector2 currentObjectPosition = new Vector2(transform.position.x, transform.position.y);

            // Calculate new position relative to the pivot
            float distanceFromPivot = Vector3.Distance(currentObjectPosition, pivotPosition) * scaleFactor;
            Vector2 directionToObject = (currentObjectPosition - pivotPosition).normalized;
            Vector2 newPosition = pivotPosition + directionToObject * distanceFromPivot;

            // Update the object's position
            transform.position = new Vector3(newPosition.x, newPosition.y, transform.position.z);
        }

        private void CalculateDeleteButtonPosition()
        {
        }

        /// <summary>
        /// Unselects the shape UI through the DpShapeSpawner found in the parents, then destroys
        /// this marker's GameObject.
        /// </summary>
        public override void OnDeleteButtonPressed()
        {
            GetComponentInParent<DpShapeSpawner>().UnSelectShapeUi();
            Destroy(gameObject);
        }

        /// <summary>
        /// Raycasts the canvas graphics under the cursor and returns true if any hit is this
        /// marker's rect or one of its descendants.
        /// </summary>
        private bool IsMouseOverChild()
        {
            PointerEventData pointerData = new PointerEventData(_eventSystem)
            {
                position = Input.mousePosition
            };

            List<RaycastResult> results = new List<RaycastResult>();
            _graphicRaycaster.Raycast(pointerData, results);

            foreach (var result in results)
            {
                if (result.gameObject.transform.IsChildOf(rectTransform))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Selecting shows the delete button and sends the label text to the spawner's UI.
        /// Deselecting only hides the button.
        /// </summary>
        public override void SetSelectedState(bool isSelected)
        {
            _isSelected = isSelected;
            deleteButton.gameObject.SetActive(isSelected);

            if (_isSelected)
            {
                GetComponentInParent<DpShapeSpawner>().UpdatePointDeVueUiData(textIF.text);
            }
        }

        /// <summary>
        /// Boundaries are inclusive at 135 and 225 and exclusive at 45 and 315. For example, 135
        /// goes to anchor 1 with left alignment, and exactly 45 or 315 goes to anchor 0.
        /// </summary>
        private void SetPositionToRotation(float rotationValue)
        {
            _rotationValue = rotationValue;
            if (rotationValue is > 45 and < 315)
            {
                if (rotationValue <= 135)
                {
                    textIF.transform.position = anchors[1].position;
                    textIF.textComponent.alignment = TextAlignmentOptions.MidlineLeft;
                }
                else if (rotationValue <= 225)
                {
                    textIF.transform.position = anchors[2].position;
                    textIF.textComponent.alignment = TextAlignmentOptions.Center;
                }
                else
                {
                    textIF.transform.position = anchors[3].position;
                    textIF.textComponent.alignment = TextAlignmentOptions.MidlineRight;
                }
            }
            else
            {
                textIF.transform.position = anchors[0].position;
                textIF.textComponent.alignment = TextAlignmentOptions.Center;
            }
        }

        /// <summary>
        /// Acts only when the label is partially masked by the parent. It then moves the label to
        /// the anchor opposite the one SetPositionToRotation chose (1 and 3 swap, 0 and 2 swap),
        /// nudged a few units outward. It never moves an unmasked label back.
        /// </summary>
        private void CheckToChangeTextPosition()
        {
            var textRectTransform = textIF.GetComponent<RectTransform>();
            if (RentaRa.Utilities.Utils.IsPartiallyMasked(textRectTransform, transform.parent.GetComponent<RectTransform>()))
            {
                if (_rotationValue is > 45 and < 315)
                {
                    if (_rotationValue <= 135)
                    {
                        textIF.transform.position = anchors[3].position + new Vector3(-10f, 0, 0);
                        textIF.textComponent.alignment = TextAlignmentOptions.MidlineRight;
                    }
                    else if (_rotationValue <= 225)
                    {
                        textIF.transform.position = anchors[0].position + new Vector3(0, -7f, 0);
                        textIF.textComponent.alignment = TextAlignmentOptions.Center;
                    }
                    else
                    {
                        textIF.transform.position = anchors[1].position + new Vector3(10f, 0, 0);
                        textIF.textComponent.alignment = TextAlignmentOptions.MidlineLeft;
                    }
                }
                else
                {
                    textIF.transform.position = anchors[2].position + new Vector3(0, 7f, 0);
                    textIF.textComponent.alignment = TextAlignmentOptions.Center;
                }
            }
        }

        public override void SetColor(Color color)
        {
            // Alpha is forced to 1 whatever the caller passes, so the image and the label text are
            // drawn opaque.
            color.a = 1f;

            _selectedColor = color;
            shapeImage.color = color;
            textIF.textComponent.color = color;
        }

        /// <summary>
        /// Returns the image's local Euler angles and the label text; position and colour are not
        /// part of this tuple.
        /// </summary>
        public (Vector3 shapeRotationValue, string text) GetSaveData()
        {
            return (shapeImage.transform.localRotation.eulerAngles, textIF.text);
        }

        public void SetSavedData(DataContainer.PointOfViewData pointOfViewData)
        {
            // Position is restored before rotation because SetRotationValue places the label at
            // anchor positions that move with the marker.
            transform.position = DataContainer.FormatBytesToVector3Static(pointOfViewData.position);

            SetRotationValue(DataContainer.FormatBytesToVector3Static(pointOfViewData.rotation).z);
            SetText(pointOfViewData.text);
            SetSelectedState(false);
            // The colour is stored as a vector with no alpha, so it is rebuilt as opaque.
            var color = DataContainer.FormatBytesToVector3Static(pointOfViewData.color);
            SetColor(new Color(color.x, color.y, color.z, 1f));
        }
    }
}
