/*
 * Drives the DP1 situation-plan page: a header with the current scale, a background that switches
 * between the geo map and a custom picture, a bottom caption, a movable circle and an editor for
 * shapes inside pdfInnerRect. SpawnShape puts the page into add mode one frame later, and Update
 * then follows the mouse with an icon and spawns the shape on a click inside the inner rect.
 * Outside add mode, clicks raycast UI graphics and 2D colliders to find a shape. Selection then
 * runs a frame later through SelectShapeUi, which fills the matching property panel. The circle is
 * frozen while adding or selecting and released when either ends.
 */
using System.Collections;
using RentaRa.Mode2d;
using RentaRa.Mode2d.GeoLocation;
using RentaRa.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class Tab_DP1 : DpShapeSpawner
{
    [SerializeField] private RawImage pdfImg;
    private float A4_ratio = 0.7070707f;

    private Vector2 A4;

    [SerializeField] MovableObjectScript movableCircleObject;


    [Space(10)]
    [SerializeField] TMP_InputField inputFieldText;
    [SerializeField] TMP_Text textFromInputField;

    [Space(10)]
    [SerializeField] TMP_Text headerText;

    [SerializeField] GeoLocationView geoLocationView;

    [Header("Geo Map")]
    [SerializeField] RawImage mapRawImage;

    [SerializeField] GeoMapUiController geoMapUiController;

    [Header("Dp0 button")]
    [SerializeField] Button dp0Button;
    [SerializeField] Mode2D_mapCanvas mode2D_MapCanvas;

    [Header("UI")]
    [SerializeField] Toggle circleToggle;
    [SerializeField] Toggle bgImageToggle;
    [SerializeField] Button changeImageButton;
    [SerializeField] LaodPhoto loadPhoto;
    [SerializeField] RawImage customRawImage;
    [SerializeField] RectTransform customRawImageRect;

    [Header("Shapes")]
    [SerializeField] PdfInnerRect pdfInnerRect;
    [SerializeField] Camera mode2DCamera;
    [SerializeField] SelectUiBase[] shapeSelectUi;

    [SerializeField] float shapesMoveRange = 0.2f;

    [Header("Mouse icon")]
    [SerializeField] Image mouseIconImage;
    [SerializeField] Sprite addAvailbleIcon;
    [SerializeField] Sprite addNotAvailbleIcon;

    /// <summary>
    /// Remove mode is set only by a click outside the inner rect during add mode, and it is cleared
    /// on the next release.
    /// </summary>
    private bool _isInAddMode = false;
    private bool _isInRemoveMode = false;
    private ShapeType _shapeTypeToAdd;
    private Color _colorToAdd;

    private SelectUiBase _shapeSelectedUi;
    private ShapeDP _selectedShapeDp;


    private GraphicRaycaster _graphicRaycaster;
    private EventSystem _eventSystem;
    private Camera _canvasCamera;

    private void Awake()
    {
        // A4 takes the screen height and a width of height times A4_ratio: a 1000-pixel-high
        // screen gives about 707 by 1000.
        A4 = new Vector2(Screen.height * A4_ratio, Screen.height);
        // Circle movement is stopped on wake and again on disable, through ResetMovableObjects.
        ResetMovableObjects();
    }

    void Start()
    {
        // The caption preview mirrors the input field on every edit.
        inputFieldText.onValueChanged.AddListener((value) =>
        {
            textFromInputField.text = value;
        });

        dp0Button.onClick.AddListener(() => { mode2D_MapCanvas.InvokeDp0Button(); });

        circleToggle.onValueChanged.AddListener((value) =>
        {
            movableCircleObject.gameObject.SetActive(value);
        });

        // Toggle on shows the map image and off shows the custom image; this listener never shows
        // both.
        bgImageToggle.onValueChanged.AddListener((value) =>
        {
            customRawImage.gameObject.SetActive(!value);
            mapRawImage.gameObject.SetActive(value);
        });

        changeImageButton.onClick.AddListener(() =>
        {
            // When the load reports true, switching the toggle off lets its listener swap to the
            // custom image.
            loadPhoto.ChangeImage(customRawImage, (value) =>
            {
                Debug.Log($"Change Image value {value}");
                if (value)
                {
                    bgImageToggle.isOn = false;
                }
            }, customRawImageRect);
        });

        _graphicRaycaster = GetComponentInParent<GraphicRaycaster>();
        _eventSystem = EventSystem.current;
        // Point tests and the 2D ray use the parent canvas camera, while shape placement and the
        // mouse icon use mode2DCamera.
        _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
    }

    private void OnEnable()
    {
        // The header is rebuilt with the current DP1 scale each time the page is enabled.
        headerText.text = $"<b>DP1\r\nPLAN DE SITUATION</b>\r\n\r\n<size=8>Echelle: 1/{geoLocationView.GetCurrentDp1Scale()}</size>";

        if(geoLocationView.GetActiveDpType() == GeoLocationView.ActiveDpType.DP1)
        {
            // Copies the map controller's image size, position and scale so this page shows the
            // same map framing.
            RectTransform rt = geoMapUiController.GetImageRect();
            mapRawImage.rectTransform.sizeDelta = rt.sizeDelta;
            mapRawImage.rectTransform.anchoredPosition = rt.anchoredPosition;
            mapRawImage.rectTransform.localScale = rt.localScale;
        }
    }

    public bool GetCircleToggleValue()
    {
        return circleToggle.isOn;
    }

    public void SetCircleToggleValue(bool value)
    {
        // Setting isOn raises onValueChanged only when the value changes, so the object is shown
        // or hidden here as well to keep both in step either way.
        circleToggle.isOn = value;
        movableCircleObject.gameObject.SetActive(value);
    }

    public bool GetBgImageToggleValue()
    {
        return bgImageToggle.isOn;
    }

    public void SetBgImageToggleValue(bool value)
    {
        bgImageToggle.isOn = value;
        customRawImage.gameObject.SetActive(!value);
        mapRawImage.gameObject.SetActive(value);
    }

    public byte[] GetCustomImageBytes()
    {
        Texture2D texture = customRawImage.texture as Texture2D;
        if (texture != null)
        {
            // Serialize the Texture2D to a byte array
            return texture.EncodeToPNG();
        }
        else
        {
            // Without a Texture2D, a one-element array is returned instead of PNG data.
            return new byte[1];
        }
    }

    public void SetBgImageTexture(Texture2D texture)
    {
        bgImageToggle.isOn = false;
        customRawImage.gameObject.SetActive(true);
        mapRawImage.gameObject.SetActive(false);

        // Fits the texture into the custom image's rect size through loadPhoto.
        loadPhoto.ResizeImageWithMaxConstraints(customRawImage, texture, customRawImageRect.sizeDelta.x, customRawImageRect.sizeDelta.y);
    }

    public void Clear()
    {
        pdfInnerRect.ClearShapesList();
        customRawImage.texture = null;
        SetBottomText("");
        // Both toggles set to on restore the defaults: circle shown and the map as background,
        // applied by the toggle listeners when the value changes.
        circleToggle.isOn = true;
        bgImageToggle.isOn = true;
    }

    public void SetBottomText(string value)
    {
        inputFieldText.text = value;
        textFromInputField.text = value;
    }

    public string GetBottomText()
    {
        return inputFieldText.text;
    }

    public void ResetMovableObjects()
    {
        movableCircleObject.DisableObjectMovement();
    }

    public RawImage GetPdf()
    {
        return pdfImg;
    }

    private void OnDisable()
    {
        ResetMovableObjects();
    }

    void Update()
    {
        // Detects whether a TMP or legacy input field has keyboard focus, so Delete and the arrow
        // keys edit text instead of the selected shape.
        GameObject focusedObject = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        TMP_InputField focusedTmpField = focusedObject != null ? focusedObject.GetComponent<TMP_InputField>() : null;
        InputField focusedUiField = focusedObject != null ? focusedObject.GetComponent<InputField>() : null;
        bool isTyping = (focusedTmpField != null && focusedTmpField.isFocused) || (focusedUiField != null && focusedUiField.isFocused);

        if (!isTyping && Input.GetKeyUp(KeyCode.Delete))
        {
            DeleteSelectedShape();
        }

        // Escape first clears a selection. Only with nothing selected does it leave add mode, and
        // then the rest of the frame is skipped.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (_selectedShapeDp != null)
            {
                UnSelectShapeUi();
            }
            else if (_isInAddMode)
            {
                StopAddingMode();
                return;
            }
        }

        // Held arrows nudge the selected shape by shapesMoveRange local units every frame. Up wins
        // over Down, and Right over Left, when both are held.
        if (!isTyping && Input.GetKey(KeyCode.UpArrow))
        {
            if (_selectedShapeDp != null)
            {
                _selectedShapeDp.transform.localPosition += Vector3.up * shapesMoveRange;
            }
        }
        else if (!isTyping && Input.GetKey(KeyCode.DownArrow))
        {
            if (_selectedShapeDp != null)
            {
                _selectedShapeDp.transform.localPosition -= Vector3.up * shapesMoveRange;

            }
        }

        if (!isTyping && Input.GetKey(KeyCode.RightArrow))
        {
            if (_selectedShapeDp != null)
            {
                _selectedShapeDp.transform.localPosition += Vector3.right * shapesMoveRange;
            }
        }
        else if (!isTyping && Input.GetKey(KeyCode.LeftArrow))
        {
            if (_selectedShapeDp != null)
            {
                _selectedShapeDp.transform.localPosition -= Vector3.right * shapesMoveRange;
            }
        }

        // Clicks made while Space is held are ignored by this block.
        if (Input.GetMouseButtonDown(0) && !Input.GetKey(KeyCode.Space))
        {
            if (_isInAddMode)
            {
                // In add mode, a click inside the inner rect places the shape, and a click outside
                // sets remove mode so the release ends add mode. Either way, selection is skipped
                // this frame.
                if (IsPointInSideRect(pdfInnerRect.RectTransform, Input.mousePosition))
                {
                    AddShapeToPosition(Input.mousePosition);
                }
                else
                {
                    _isInRemoveMode = true;
                }
                return;
            }
            else
            {
                bool didCLickOnSliders = false;

                // A click on the open property panel leaves the selection as it is.
                if (_shapeSelectedUi != null && IsPointInSideRect(_shapeSelectedUi.GetComponent<RectTransform>(), Input.mousePosition))
                {
                    return;
                }

                PointerEventData pEventData = new PointerEventData(_eventSystem)
                {
                    position = Input.mousePosition,
                };
                var results = new System.Collections.Generic.List<RaycastResult>();
                _graphicRaycaster.Raycast(pEventData, results);
                // The first UI hit whose parent has a UiButton ends the search as handled, and the
                // first hit inside a ShapeDP selects that shape. Lines, measure arrows, points of
                // view and text return at once, while other shape types still go on to the 2D ray
                // below.
                foreach (var result in results)
                {
                    UiButton uiButton = result.gameObject.transform.parent.GetComponent<UiButton>();
                    if (uiButton != null)
                    {
                        didCLickOnSliders = true;
                        break;
                    }

                    ShapeDP shapeDp = result.gameObject.GetComponentInParent<ShapeDP>();
                    if (shapeDp != null)
                    {
                        WaitFrameToSelectShape(shapeDp.shapeType, shapeDp, false);
                        didCLickOnSliders = true;
                        if (shapeDp.shapeType == ShapeType.Line || shapeDp.shapeType == ShapeType.MeasureArrow
                            || shapeDp.shapeType == ShapeType.PointOfView || shapeDp.shapeType == ShapeType.Text)
                        {
                            return;
                        }
                        break;
                    }
                }

                // Completed lines are also found through their 2D colliders, so they can be picked
                // where no UI graphic is hit.
                RaycastHit2D raycastHit = Physics2D.GetRayIntersection(_canvasCamera.ScreenPointToRay(Input.mousePosition));
                if (raycastHit.collider != null)
                {
                    Debug.Log(raycastHit.collider.gameObject.name);
                    LineShape lineShape = raycastHit.collider.gameObject.GetComponentInParent<LineShape>();
                    if (lineShape != null && lineShape.IsLineCompleted())
                    {
                        WaitFrameToSelectShape(lineShape.shapeType, lineShape, false);
                        didCLickOnSliders = true;
                    }
                }

                // A click that hit no button or shape clears the selection.
                if (!didCLickOnSliders)
                {
                    UnSelectShapeUi();
                }


            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            // A release after a click outside the inner rect leaves add mode and skips the icon
            // update for this frame.
            if (_isInRemoveMode)
            {
                _isInRemoveMode = false;
                StopAddingMode();
                return;
            }
        }

        if (_isInAddMode)
        {
            Vector2 localPosition;
            // The icon follows the mouse in its parent's local space at z -5 and shows whether a
            // click here can add the shape.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(mouseIconImage.rectTransform.parent as RectTransform, Input.mousePosition, mode2DCamera, out localPosition);

            mouseIconImage.rectTransform.localPosition = new Vector3(localPosition.x, localPosition.y, -5);
            if (IsPointInSideRect(pdfInnerRect.RectTransform, Input.mousePosition))
            {
                mouseIconImage.sprite = addAvailbleIcon;
            }
            else
            {
                mouseIconImage.sprite = addNotAvailbleIcon;
            }
        }
    }

    public override ShapeDP GetSelectedShape()
    {
        return _selectedShapeDp;
    }

    private bool IsPointInSideRect(RectTransform targetRect, Vector3 point)
    {
        return RectTransformUtility.RectangleContainsScreenPoint(targetRect, point, _canvasCamera);
    }

    private void AddShapeToPosition(Vector3 mousePosition)
    {
        // The shape is placed at the mouse's viewport point of mode2DCamera: on a 1920×1080 view,
        // (960, 540) gives (0.5, 0.5). Add mode ends after this one placement.
        pdfInnerRect.SpawnShape(_shapeTypeToAdd, _colorToAdd, mode2DCamera.ScreenToViewportPoint(mousePosition), true);
        mouseIconImage.gameObject.SetActive(false);
        _isInAddMode = false;
        movableCircleObject.SetCanMove(true);
    }

    private void StopAddingMode()
    {
        Debug.Log("Stop adding mode");
        mouseIconImage.gameObject.SetActive(false);
        _isInAddMode = false;
        // Only the panel whose ShapeType matches the pending type stops flashing its add button;
        // if none matches, nothing is stopped.
        SelectUiBase shapeSelectUi = System.Array.Find(this.shapeSelectUi, x => x.ShapeType == _shapeTypeToAdd);
        if (shapeSelectUi != null)
        {
            shapeSelectUi.StopFlashingAddButton();
        }
        movableCircleObject.SetCanMove(true);
    }

    public override void SpawnShape(ShapeType shapeType, Color shapeColor)
    {
        // Asking again for the type already pending acts as a toggle and cancels add mode.
        if (_isInAddMode && _shapeTypeToAdd == shapeType)
        {
            StopAddingMode();
            return;
        }

        movableCircleObject.SetCanMove(false);
        // The add-mode flags are set a frame later, so this frame's Update does not yet treat
        // clicks as placements.
        StartCoroutine(WaitFrameToAddShape(shapeType, shapeColor));
    }

    IEnumerator WaitFrameToAddShape(ShapeType shapeType, Color shapeColor)
    {
        yield return null;
        _shapeTypeToAdd = shapeType;
        _colorToAdd = shapeColor;
        mouseIconImage.gameObject.SetActive(true);
        _isInAddMode = true;
    }

    /// <summary>
    /// Clears both the panel and the shape selection and lets the circle move again; with nothing
    /// selected, only the circle is released.
    /// </summary>
    public override void UnSelectShapeUi()
    {
        if (_shapeSelectedUi != null)
        {
            _shapeSelectedUi.DeSelect();
        }

        if (_selectedShapeDp != null)
        {
            _selectedShapeDp.SetSelectedState(false);
        }

        _selectedShapeDp = null;
        _shapeSelectedUi = null;
        movableCircleObject.SetCanMove(true);
    }

    public override void WaitFrameToSelectShape(ShapeType shapeType, ShapeDP shapeDP, bool addShapeProperties = false)
    {
        // For a newly added shape, its properties go to the matching panel right away, while the
        // selection itself waits a frame.
        if (addShapeProperties)
        {
            SelectUiBase shapeSelectUi = System.Array.Find(this.shapeSelectUi, x => x.ShapeType == shapeType);
            shapeSelectUi.AddShapeProperties(shapeDP);
            shapeSelectUi.StopFlashingAddButton();
        }

        movableCircleObject.SetCanMove(false);
        StartCoroutine(WaitToSelectShapeRoutine(shapeType, shapeDP, addShapeProperties));
    }

    public override void DeleteSelectedShape()
    {
        if (_selectedShapeDp != null)
        {
            // Pool shapes are never destroyed here; Delete only deselects them.
            if (_selectedShapeDp.shapeType == ShapeType.Pool)
            {
                UnSelectShapeUi();
                return;
            }
            Destroy(_selectedShapeDp.gameObject);
            // Cleared before UnSelectShapeUi so that call does not change the selected state of
            // the object being destroyed.
            _selectedShapeDp = null;
            UnSelectShapeUi();
        }
    }

    IEnumerator WaitToSelectShapeRoutine(ShapeType shapeType, ShapeDP shapeDP, bool addShapeProperties = false)
    {
        yield return null;
        SelectShapeUi(shapeType, shapeDP, addShapeProperties);
    }

    public void SelectShapeUi(ShapeType shapeType, ShapeDP shapeDP, bool addShapeProperties = false)
    {
        SelectUiBase shapeSelectUi = System.Array.Find(this.shapeSelectUi, x => x.ShapeType == shapeType);

        // The previous panel and shape are deselected before the new ones are marked, so the old
        // ones do not stay selected. shapeDP must not be null.
        if (_shapeSelectedUi != null)
        {
            _shapeSelectedUi.DeSelect();
        }

        if (shapeSelectUi != null)
        {
            shapeSelectUi.Select();
            _shapeSelectedUi = shapeSelectUi;
        }

        if (_selectedShapeDp != null)
        {
            _selectedShapeDp.SetSelectedState(false);
        }

        _selectedShapeDp = shapeDP;
        _selectedShapeDp.SetSelectedState(true);

        // Fills the panel from the shape: width and length for rectangles, width as the diameter
        // for circles, thickness for lines and the text for text shapes. Other types set no
        // values.
        switch (shapeType)
        {
            case ShapeType.Rectangle:
                RectangleShapeSelectUi shapeUi = shapeSelectUi.GetComponent<RectangleShapeSelectUi>();
                StandardShape standardShape = shapeDP.GetComponent<StandardShape>();
                shapeUi.SetWidthLengthValue(standardShape.GetWidth(), standardShape.GetLength(), standardShape.IsTextEnabled());

                // Only a freshly added rectangle resets its panel to the default colour.
                if (addShapeProperties)
                {
                    shapeSelectUi.ResetDefaultColor();
                }
                break;

            case ShapeType.Circle:
                CircleShapeSelectUi circleShapeSelectUi = shapeSelectUi.GetComponent<CircleShapeSelectUi>();
                circleShapeSelectUi.SetDiameterInputFieldValue(shapeDP.GetComponent<StandardShape>().GetWidth());
                break;

            case ShapeType.Line:
                LineShape lineShape = shapeDP.GetComponent<LineShape>();
                LineShapeSelectUi lineShapeSelectUi = shapeSelectUi.GetComponent<LineShapeSelectUi>();
                lineShapeSelectUi.SetInputFieldValue(lineShape.GetLineThickness());
                break;
            case ShapeType.Text:
                ReSizableInputTextRect reSizableInputTextRect = shapeDP.GetComponent<ReSizableInputTextRect>();
                DP2_TextInputHolder shapeTextUi = shapeSelectUi.GetComponent<DP2_TextInputHolder>();
                shapeTextUi.SetInputFieldValue(reSizableInputTextRect.GetText());
                break;
            case ShapeType.FreeForm:
                break;
            case ShapeType.MeasureArrow:
                break;
                
            case ShapeType.PointOfView:
                break;
            default:
                break;
        }
    }

    public void UpdateRectangleUIData(float width, float length, bool isTextEnabled)
    {
        // Pushes new rectangle values into the rectangle panel, which is found by its ShapeType.
        SelectUiBase shapeSelectUi = System.Array.Find(this.shapeSelectUi, x => x.ShapeType == ShapeType.Rectangle);
        RectangleShapeSelectUi rectangleShapeSelectUi = shapeSelectUi.GetComponent<RectangleShapeSelectUi>();
        rectangleShapeSelectUi.SetWidthLengthValue(width, length, isTextEnabled);
    }

    public void UpdateMeasureArrowUIData(string length)
    {
        SelectUiBase shapeSelectUi = System.Array.Find(this.shapeSelectUi, x => x.ShapeType == ShapeType.MeasureArrow);
        MeasureArrowSelectUi measureArrowSelectUi = shapeSelectUi.GetComponent<MeasureArrowSelectUi>();
        measureArrowSelectUi.SetText(length);
    }

    public void UpdateCircleUIData(float diameter)
    {
        SelectUiBase shapeSelectUi = System.Array.Find(this.shapeSelectUi, x => x.ShapeType == ShapeType.Circle);
        CircleShapeSelectUi circleShapeSelectUi = shapeSelectUi.GetComponent<CircleShapeSelectUi>();
        circleShapeSelectUi.SetDiameterInputFieldValue(diameter);
    }

    public override void UpdatePointDeVueUiData(string text)
    {
        SelectUiBase shapeSelectUi = System.Array.Find(this.shapeSelectUi, x => x.ShapeType == ShapeType.PointOfView);
        PointOfViewSelectUI circleShapeSelectUi = shapeSelectUi.GetComponent<PointOfViewSelectUI>();
        circleShapeSelectUi.SetText(text);
    }

    public ShapeDP[] GetPointOfViewShapes()
    {
        // Inactive children are included, so hidden point-of-view shapes are returned too.
        return pdfInnerRect.pointOfViewSpawnParent.GetComponentsInChildren<ShapeDP>(true);
    }

    public void SpawnPointOfViewShapes(DataContainer.PointOfViewData[] pointOfViewData)
    {
        for (int i = 0; i < pointOfViewData.Length; i++)
        {
            // Each saved entry respawns at its position decoded from bytes, in white. It gets its
            // saved data back when it carries a PointOfViewObject, and an empty array spawns
            // nothing.
            ShapeDP spawnedShape = pdfInnerRect.SpawnShape(ShapeType.PointOfView, Color.white, DataContainer.FormatBytesToVector3Static(pointOfViewData[i].position), false);

            PointOfViewObject pointOfViewObject = spawnedShape.GetComponent<PointOfViewObject>();
            if (pointOfViewObject != null)
            {
                pointOfViewObject.SetSavedData(pointOfViewData[i]);
            }
        }
    }

    public override void ChangeShapeColor(Color color)
    {
        // Without a selected shape, the colour change is ignored.
        if (_selectedShapeDp != null)
        {
            _selectedShapeDp.SetColor(color);
        }
    }
}
