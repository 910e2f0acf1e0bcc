/*
 * Lets a user place, move, resize, rotate and recolour a text box on a 2D canvas, and save or
 * restore it. Awake wires the four corner handles to OnBeginDrag, OnDrag and OnEndDrag, each with
 * its own sign vector and fixed-corner vector, while Update polls the mouse: the left button
 * selects and drags, and the right button rotates. The shared _isResizingShape flag keeps the move
 * drag from running during a corner drag. With ignoreSelectionSystem set, the box works out its
 * own selection by raycast and reports it to a SectionTextInputHolder; otherwise it follows the
 * inherited _isSelected flag set through SetSelectedState.
 */
using System.Collections.Generic;
using RentaRa.Mode2d.GeoLocation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class ReSizableInputTextRect : ShapeDP
    {
        [Header("Settings")]
        [SerializeField]
        private Color bgcolor = Color.white;

        [SerializeField]
        private Color textDarkColor = Color.black;

        [SerializeField]
        private Color textBrightColor = Color.white;

        /// <summary>
        /// Minimum pointer travel in screen pixels, measured from the press position, before a held
        /// left button starts moving the box.
        /// </summary>
        [SerializeField]
        private float dragThreshold = 5f;

        /// <summary>
        /// Degrees per pixel of right-drag; Update multiplies by this and then divides by
        /// Application.targetFrameRate.
        /// </summary>
        [SerializeField]
        private float rotationSpeedValue = 10f;

        /// <summary>
        /// Upper clamp for sizeDelta during a corner drag; the lower clamp is fixed at 30 by 20 in
        /// OnDrag.
        /// </summary>
        [SerializeField]
        private Vector2 maxSize = new Vector2(400, 150);

        /// <summary>
        /// Area the pointer must stay inside for a move drag to apply, and the pin point that
        /// ResizeObjectToNewScale scales distances from; Start falls back to the parent's
        /// RectTransform.
        /// </summary>
        [Space]
        [SerializeField]
        private RectTransform parentRect;

        /// <summary>
        /// Camera for screen-to-rect conversions; Start falls back to the parent Canvas's
        /// worldCamera.
        /// </summary>
        [SerializeField]
        private Camera modeCamera;

        /// <summary>
        /// When true, the box decides its own selection in Update instead of relying on
        /// SetSelectedState; the holder turns it on for every box it spawns.
        /// </summary>
        [SerializeField]
        private bool ignoreSelectionSystem;

        [Space]
        [SerializeField]
        private RectTransform rectTransform;

        [SerializeField]
        private TMPro.TMP_InputField inputField;

        [Header("Size Handles")]
        [SerializeField]
        private GameObject handlesHolders;

        [SerializeField]
        private EventTrigger topLeft;

        [SerializeField]
        private EventTrigger topRight;

        [SerializeField]
        private EventTrigger bottomLeft;

        [SerializeField]
        private EventTrigger bottomRight;

        [Header("Buttons")]
        [SerializeField]
        private Button deleteButton;

        [SerializeField]
        private Button switchColorButton;

        //Drag
        private Vector2 _originalSizeDelta;
        /// <summary>
        /// Size and pointer position captured in OnBeginDrag; OnDrag measures the whole drag from
        /// these, not frame to frame.
        /// </summary>
        private Vector2 _originalMousePosition;
        private Vector2 _tempMousePosition;
        /// <summary>
        /// Screen position of the last left press, used for the dragThreshold check.
        /// </summary>
        private Vector3 _originalMouseDragPosition;
        /// <summary>
        /// Whether a held left button may move the box; set on press, cleared on release or
        /// deselection.
        /// </summary>
        private bool _canDrag;

        //Drag Size
        private bool _isResizingShape = false;
        /// <summary>
        /// Pointer-to-box offset in the parent's local space, taken at each press so a move keeps
        /// the grabbed point under the cursor.
        /// </summary>
        private Vector2 _originalOffset;
        /// <summary>
        /// Normalized corner that stays put during the current resize, as registered on the grabbed
        /// handle's BeginDrag.
        /// </summary>
        private Vector2 _selectedAnchor;
        private SectionTextInputHolder _sectionTextInputHolder;

        //Rotation
        private bool _isRightClicked = false;
        /// <summary>
        /// Pointer position in the previous frame of a rotation, so each frame rotates only by that
        /// frame's movement.
        /// </summary>
        private Vector3 _mouseLastRightClickPos;

        /// <summary>
        /// True selects textDarkColor and false selects textBrightColor; saved as colorIndex 1 or
        /// 0.
        /// </summary>
        private bool _selectedColorBlack = true;

        private GraphicRaycaster _graphicRaycaster;
        private EventSystem _eventSystem;
        /// <summary>
        /// Set by SetTextFromSavedData and consumed once in Start, so a restored box starts
        /// deselected instead of focusing its input field.
        /// </summary>
        private bool _isSaved;

        /// <summary>
        /// Scale seen on the last enable; zero means none has been recorded yet, so the first
        /// enable only stores it.
        /// </summary>
        private float _lastScale;
        /// <summary>
        /// Whether a changed scale on enable resizes the box; every SetUp or SetTextFromSavedData
        /// call overwrites it, so a call that passes only text sets it to false.
        /// </summary>
        private bool _changeToScale;

        public bool SelectedColorBlack
        {
            get { return _selectedColorBlack; }
        }

        private void Awake()
        {
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }

            // Each handle drags with a sign vector that turns pointer movement into growth, e.g.
            // topLeft (-1, 1) grows wider when moving left and taller when moving up, and begins
            // with the normalized opposite corner as the fixed anchor, e.g. topLeft fixes (1, 0),
            // the bottom right.
            AddEventTriggerOnDrag(topLeft, EventTriggerType.Drag, OnDrag, new Vector2(-1f, 1f));
            AddEventTrigger(topLeft, EventTriggerType.BeginDrag, OnBeginDrag, new Vector2(1f, 0f));
            AddEventTrigger(topLeft, EventTriggerType.EndDrag, OnEndDrag, Vector2.zero);

            AddEventTriggerOnDrag(topRight, EventTriggerType.Drag, OnDrag, new Vector2(1f, 1f));
            AddEventTrigger(topRight, EventTriggerType.BeginDrag, OnBeginDrag, new Vector2(0f, 0f));
            AddEventTrigger(topRight, EventTriggerType.EndDrag, OnEndDrag, Vector2.zero);

            AddEventTriggerOnDrag(bottomLeft, EventTriggerType.Drag, OnDrag, new Vector2(-1f, -1f));
            AddEventTrigger(bottomLeft, EventTriggerType.BeginDrag, OnBeginDrag, new Vector2(1f, 1f));
            AddEventTrigger(bottomLeft, EventTriggerType.EndDrag, OnEndDrag, Vector2.zero);

            AddEventTriggerOnDrag(bottomRight, EventTriggerType.Drag, OnDrag, new Vector2(1f, -1f));
            AddEventTrigger(bottomRight, EventTriggerType.BeginDrag, OnBeginDrag, new Vector2(0f, 1f));
            AddEventTrigger(bottomRight, EventTriggerType.EndDrag, OnEndDrag, Vector2.zero);

            // Snaps the handles onto the box corners before the first frame.
            PositionHandles();
        }

        /// <summary>
        /// Derives the current scale from the dropdown value read as a percentage, e.g. a
        /// HundredValue of 100 and a dropdown value of 200 give 100 / 2 = 50. A box enabled again
        /// under a different scale is resized by newScale / _lastScale, but only when its owner
        /// asked for that through _changeToScale.
        /// </summary>
        void OnEnable()
        {
            int value = GeoLocationView.Instance.GetDp2DropDownValue();
            float newScale = Tab_DP2.Instance.HundredValue / (value / 100f);

            if (_lastScale != 0 && _lastScale != newScale)
            {
                if (_changeToScale)
                {
                    ResizeObjectToNewScale(newScale);
                }
            }

            // Recorded even when no resize happened, so the next enable compares against this one.
            _lastScale = newScale;
        }

        /// <summary>
        /// When SetUp or SetTextFromSavedData is called right after Instantiate, it has already run
        /// by the time Start runs, so _isSaved is already set here.
        /// </summary>
        private void Start()
        {
            _graphicRaycaster = GetComponentInParent<GraphicRaycaster>();
            _eventSystem = EventSystem.current;

            deleteButton.onClick.AddListener(() => { Destroy(this.gameObject); });
            // Toggles between the two text colours; SelectedColorBlack and the saved colorIndex
            // follow this flag.
            switchColorButton.onClick.AddListener(() =>
            {
                _selectedColorBlack = !_selectedColorBlack;
                inputField.textComponent.color = _selectedColorBlack ? textDarkColor : textBrightColor;
            });

            if (modeCamera == null)
            {
                modeCamera = GetComponentInParent<Canvas>().worldCamera;
            }

            if (parentRect == null)
            {
                parentRect = transform.parent.GetComponent<RectTransform>();
            }

            // Handles and the background colour start visible, as for a freshly placed box; the
            // branch below hides the handles again for a restored one.
            handlesHolders.gameObject.SetActive(true);

            inputField.image.color = bgcolor;
            // Dragging is allowed only when the EventSystem already has this box's input field
            // selected.
            _canDrag = _eventSystem.currentSelectedGameObject == inputField.gameObject;

            if (_isSaved)
            {
                _isSaved = false;
                CallDeSelect();
            }
            else
            {
                // A new box takes focus at once, so typing goes straight into it.
                inputField.Select();
            }
        }

        /// <summary>
        /// Polls the mouse each frame in three stages: a left press decides selection and records
        /// where a move starts, a held left button moves the box, and a right press-and-hold
        /// rotates it.
        /// </summary>
        private void Update()
        {
            //Handling selection and unSelection
            if (Input.GetMouseButtonDown(0))
            {
                //set true if a child of Rect is clicked
                if (ignoreSelectionSystem)
                {
                    // In self-managed mode the box counts as clicked if the raycast hits it or any
                    // descendant, or, while its handles are shown, if the click lands on the
                    // holder's floating text input, so editing that field does not deselect the
                    // box.
                    bool isClickedOnChild = IsMouseOverChild();
                    if (_sectionTextInputHolder != null)
                    {
                        isClickedOnChild = isClickedOnChild ||
                                           (handlesHolders.gameObject.activeInHierarchy &&
                                            IsPointInSideRect(_sectionTextInputHolder.GetFloatingInputRect(),
                                                Input.mousePosition));
                    }

                    handlesHolders.gameObject.SetActive(isClickedOnChild);
                    inputField.image.color = isClickedOnChild ? bgcolor : Color.clear;
                    _canDrag = _eventSystem.currentSelectedGameObject == inputField.gameObject;

                    // Only a box whose input field is focused reports itself to the holder as the
                    // selected text.
                    if (_canDrag && _sectionTextInputHolder != null)
                    {
                        _sectionTextInputHolder.SetSelectedText(this);
                    }
                }
                else
                {
                    // Under the outside selection system, the inherited selected flag alone
                    // decides dragging.
                    _canDrag = _isSelected;
                }

                // Taken on every left press, selected or not, because the drag check below
                // compares against it.
                _originalMouseDragPosition = Input.mousePosition;

                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    rectTransform.parent as RectTransform, Input.mousePosition, modeCamera, out var localPointer);
                // The z component comes from the box itself so it cancels out; assigning to the
                // Vector2 field keeps only x and y.
                _originalOffset = new Vector3(localPointer.x, localPointer.y, transform.localPosition.z) -
                                  transform.localPosition;
            }

            //Handling drag
            if (Input.GetMouseButton(0) && !_isResizingShape && _canDrag &&
                RectTransformUtility.RectangleContainsScreenPoint(
                    parentRect, Input.mousePosition, modeCamera))
            {
                // Until the pointer has moved more than dragThreshold pixels from the press, a
                // click only selects. Past that, the box follows the pointer as long as the
                // pointer stays inside parentRect and no corner is being resized.
                if ((Input.mousePosition - _originalMouseDragPosition).magnitude >
                    dragThreshold)
                {
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(
                        rectTransform.parent as RectTransform, Input.mousePosition, modeCamera, out var localPointer);
                    // Subtracting the press offset keeps the grabbed point under the cursor rather
                    // than snapping the box position to it.
                    rectTransform.localPosition = localPointer - _originalOffset;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                _canDrag = false;
            }

            //Handling Rotation
            if (Input.GetMouseButtonDown(1))
            {
                if (ignoreSelectionSystem)
                {
                    // Rotation starts only when the right press is inside the box itself and the
                    // box is currently shown as selected.
                    _isRightClicked = handlesHolders.gameObject.activeInHierarchy && RectTransformUtility
                        .RectangleContainsScreenPoint(rectTransform, Input.mousePosition, modeCamera);
                }
                else
                {
                    _isRightClicked = _isSelected && RectTransformUtility
                        .RectangleContainsScreenPoint(rectTransform, Input.mousePosition, modeCamera);
                }

                _mouseLastRightClickPos = Input.mousePosition;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    rectTransform.parent as RectTransform, Input.mousePosition, modeCamera, out var localPointer);
                _originalOffset = new Vector3(localPointer.x, localPointer.y, transform.localPosition.z) -
                                  transform.localPosition;
            }

            if (Input.GetMouseButtonUp(1))
            {
                _isRightClicked = false;
            }

            // The sign is +1 if the pointer moved right or up at all, else -1, and the angle grows
            // with travel distance: 6 pixels to the right with speed 10 at a target of 60 frames
            // per second turns the box 6 × 10 / 60 = 1 degree about its z axis.
            if (_isRightClicked && _mouseLastRightClickPos != Input.mousePosition)
            {
                float deltaMovement = Vector3.Distance(Input.mousePosition, _mouseLastRightClickPos);
                int direction =
                    (Input.mousePosition.x > _mouseLastRightClickPos.x ||
                     Input.mousePosition.y > _mouseLastRightClickPos.y)
                        ? 1
                        : -1;

                transform.localRotation *= Quaternion.Euler(Vector3.forward * deltaMovement * direction *
                                                            rotationSpeedValue / Application.targetFrameRate);

                _mouseLastRightClickPos = Input.mousePosition;
            }
        }

        /// <summary>
        /// Hides the handles and stops any move drag without touching the background colour or the
        /// inherited selected flag.
        /// </summary>
        public void CallDeSelect()
        {
            handlesHolders.gameObject.SetActive(false);
            _canDrag = false;
        }

        public void SetIgnoreSelection(bool ignore)
        {
            ignoreSelectionSystem = ignore;
        }

        public void AddReference(SectionTextInputHolder sectionTextInputHolder)
        {
            _sectionTextInputHolder = sectionTextInputHolder;
        }

        /// <summary>
        /// Entry point for the outside selection system; handle visibility, the background colour
        /// and permission to drag all follow the one flag.
        /// </summary>
        public override void SetSelectedState(bool isSelected)
        {
            _isSelected = isSelected;
            handlesHolders.gameObject.SetActive(_isSelected);
            inputField.image.color = _isSelected ? bgcolor : Color.clear;
            _canDrag = _isSelected;
        }

        /// <summary>
        /// Replaces the box text; the holder calls this on every change of its floating input.
        /// </summary>
        public void SetUp(string text, bool changeToScale = false)
        {
            inputField.text = text;
            _changeToScale = changeToScale;
        }

        public string GetText()
        {
            return inputField.text;
        }

        public Vector2 GetSizeDelta()
        {
            return rectTransform.sizeDelta;
        }

        /// <summary>
        /// Scales the size, and the distance from parentRect's world position, by the same ratio
        /// while keeping the direction, so the layout grows or shrinks around that pin. From a last
        /// scale of 50 to 100 the ratio is 2: a 200 by 100 box becomes 400 by 200, and a box 30
        /// units from the pin moves to 60 units along the same line. A box sitting exactly on the
        /// pin stays there, because normalizing a zero vector gives zero.
        /// </summary>
        private void ResizeObjectToNewScale(float newScale)
        {
            if (_lastScale == 0) return;
            float ratio = newScale / _lastScale;

            rectTransform.sizeDelta = new Vector2(
                rectTransform.sizeDelta.x * ratio,
                rectTransform.sizeDelta.y * ratio
            );

            Vector2 pin = parentRect.position;
            Vector2 currentPosition = new Vector2(transform.position.x, transform.position.y);

            float distance = Vector3.Distance(currentPosition, pin);

            distance *= ratio;
            var direction = (currentPosition - pin).normalized;

            Vector2 newPosition = pin + (direction * distance);
            transform.position = new Vector3(newPosition.x, newPosition.y, transform.position.z);

            PositionHandles();
        }

        private bool IsPointInSideRect(RectTransform targetRect, Vector3 point)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(
                targetRect,
                point,
                modeCamera
            );
        }

        /// <summary>
        /// Raycasts the UI under the pointer through the parent's GraphicRaycaster and reports
        /// whether any hit is this box or one of its descendants; IsChildOf also counts the box
        /// itself.
        /// </summary>
        private bool IsMouseOverChild()
        {
            var pointerEventData = new PointerEventData(_eventSystem);
            pointerEventData.position = Input.mousePosition;

            List<RaycastResult> results = new List<RaycastResult>();
            _graphicRaycaster.Raycast(pointerEventData, results);

            foreach (RaycastResult result in results)
            {
                if (result.gameObject.transform.IsChildOf(rectTransform))
                {
                    return true;
                }
            }

            return false;
        }

        #region Resizing

        /// <summary>
        /// GetWorldCorners fills corners clockwise from bottom left, so indices 0 to 3 map to
        /// bottom left, top left, top right and bottom right. Every resize here calls this so the
        /// handles follow the new corners.
        /// </summary>
        private void PositionHandles()
        {
            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);

            bottomLeft.transform.position = corners[0];
            topLeft.transform.position = corners[1];
            topRight.transform.position = corners[2];
            bottomRight.transform.position = corners[3];
        }

        /// <summary>
        /// Registers one EventTrigger entry whose callback passes along the captured vector with
        /// the event data, so each handle keeps its own value.
        /// </summary>
        private void AddEventTriggerOnDrag(EventTrigger trigger, EventTriggerType eventType,
            System.Action<BaseEventData, Vector2> action, Vector2 dragMultiplayer)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = eventType };
            entry.callback.AddListener((data) => { action((BaseEventData)data, dragMultiplayer); });
            trigger.triggers.Add(entry);
        }

        /// <summary>
        /// Same registration as AddEventTriggerOnDrag, used for the begin and end events.
        /// </summary>
        private void AddEventTrigger(EventTrigger trigger, EventTriggerType eventType,
            System.Action<BaseEventData, Vector2> action, Vector2 vector)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = eventType };
            entry.callback.AddListener((data) => { action((BaseEventData)data, vector); });
            trigger.triggers.Add(entry);
        }

        /// <summary>
        /// Snapshots the size and pointer position, and blocks the move drag in Update until
        /// OnEndDrag clears _isResizingShape.
        /// </summary>
        public void OnBeginDrag(BaseEventData data, Vector2 anchor)
        {
            PointerEventData pointerData = (PointerEventData)data;
            _originalSizeDelta = rectTransform.sizeDelta;
            _originalMousePosition = pointerData.position;

            _selectedAnchor = anchor;
            _isResizingShape = true;
        }

        public void OnEndDrag(BaseEventData data, Vector2 anchor)
        {
            _isResizingShape = false;
        }

        /// <summary>
        /// The new size is the total pointer delta since OnBeginDrag times the handle's sign
        /// vector, clamped to 30..maxSize.x by 20..maxSize.y; e.g. from 200 by 100, a pointer move
        /// of (-20, 10) on the top left handle gives 220 by 110. The change against the current
        /// size is then split by the fixed anchor: with anchor (1, 0), widening by 10 moves the box
        /// 5 left and heightening by 10 moves it 5 up, so with a centred pivot the bottom right
        /// corner stays in place.
        /// </summary>
        public void OnDrag(BaseEventData data, Vector2 dragMultiplier)
        {
            PointerEventData pointerData = (PointerEventData)data;
            Vector2 currentMousePosition = pointerData.position;

            Vector2 mouseDelta = currentMousePosition - _originalMousePosition;
            Vector2 newSizeDelta = _originalSizeDelta + new Vector2(mouseDelta.x, mouseDelta.y) * dragMultiplier;

            newSizeDelta = new Vector2(Mathf.Clamp(newSizeDelta.x, 30, maxSize.x), Mathf.Clamp(newSizeDelta.y, 20,
                maxSize.y));

            Vector2 oldSize = rectTransform.sizeDelta;
            Vector2 sizeDiff = newSizeDelta - oldSize;
            Vector2 offset = new Vector2(
                sizeDiff.x * (0.5f - _selectedAnchor.x),
                sizeDiff.y * (0.5f - _selectedAnchor.y)
            );

            rectTransform.anchoredPosition += offset;
            rectTransform.sizeDelta = newSizeDelta;
            PositionHandles();
        }

        #endregion

        #region SaveAndSpawn

        /// <summary>
        /// Packs the text, colour and local transform through DataContainer's byte helpers;
        /// colorIndex is 1 for the dark colour and 0 for the bright one, and sizeDelta is stored as
        /// a Vector3 with a z of 0.
        /// </summary>
        public DataContainer.FloatingTextData GetSaveData()
        {
            return new DataContainer.FloatingTextData()
            {
                text = inputField.text,
                colorIndex = _selectedColorBlack ? 1 : 0,
                transformData = new DataContainer.UiShapeTransform()
                {
                    position = DataContainer.FormatVector3ToBytesStatic(rectTransform.localPosition),
                    rotation = DataContainer.FormatVector3ToBytesStatic(rectTransform.localRotation.eulerAngles),
                    sizeDelta = DataContainer.FormatVector3ToBytesStatic(rectTransform.sizeDelta)
                }
            };
        }

        /// <summary>
        /// Restores the state written by GetSaveData and marks the box as saved, which makes Start
        /// leave it deselected; this only takes effect when called before the box's first Start.
        /// </summary>
        public void SetTextFromSavedData(DataContainer.FloatingTextData floatingText, bool changeToScale = false)
        {
            _changeToScale = changeToScale;
            inputField.text = floatingText.text;
            _selectedColorBlack = floatingText.colorIndex == 1;
            inputField.textComponent.color = _selectedColorBlack ? textDarkColor : textBrightColor;
            inputField.textComponent.color = _selectedColorBlack ? textDarkColor : textBrightColor;
            rectTransform.localPosition = DataContainer.FormatBytesToVector3Static(floatingText.transformData.position);
            rectTransform.localRotation =
                Quaternion.Euler(DataContainer.FormatBytesToVector3Static(floatingText.transformData.rotation));
            rectTransform.sizeDelta = DataContainer.FormatBytesToVector3Static(floatingText.transformData.sizeDelta);

            _isSaved = true;
        }

        #endregion
    }
}
