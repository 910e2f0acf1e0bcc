/*
 * Runs an editing surface where the user places, selects, nudges and deletes shapes over a
 * background that shows either the map image or a loaded photo, with a pool shape selected by
 * default. Update polls input every frame: Delete and the arrow keys act on the selected shape,
 * Escape clears the selection or cancels adding, and a left click either places the pending shape
 * inside the inner rect or hit-tests UI graphics and 2D colliders to pick a shape. Adding and
 * selecting both go through one-frame coroutines, so the mode flags and the selection change only
 * after the current frame's input handling. Shared state is the add/remove flags plus the selected
 * shape and its properties panel. The Spawn* and Get* methods rebuild shapes from saved data and
 * read shapes and compass data back out, and static events hooked in Start are removed in
 * OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static DataContainer;
using RentaRa.Mode2d;
using RentaRa.Mode2d.GeoLocation;
using RentaRa.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Tab_DP2 : DpShapeSpawner
{
  /// <summary>
  /// Static singleton set by the first instance that runs SetupInstance; later instances leave it
  /// pointing at the first one and only log.
  /// </summary>
  public static Tab_DP2 Instance;
  [SerializeField]
  private PdfInnerRect pdfInnerRect;
  [SerializeField]
  private SaveLoadDP2 saveLoadDP2;
  [SerializeField]
  private RawImage pdfImg;
  private MovableInstantiatedObjectScript movablePool;
  [SerializeField]
  private GameObject clampImage;
  [SerializeField]
  private Slider poolSlider;
  [Space]
  [SerializeField]
  private float shapesMoveRange = 0.2f;
  [SerializeField]
  private float pressDetectThreshold = 5f;
  [SerializeField]
  private Camera mode2DCamera;
  [Header("Geo Map")]
  [SerializeField]
  private RawImage mapRawImage;
  [SerializeField]
  private GeoMapUiController geoMapUiController;
  [Space]
  [SerializeField]
  private TMP_Text headerText;
  [SerializeField]
  private GeoLocationView geoLocationView;
  [Header("Change bg photo")]
  [SerializeField]
  private Toggle bgImageToggle;
  [SerializeField]
  private Button changeImageButton;
  [SerializeField]
  private LaodPhoto loadPhoto;
  [SerializeField]
  private RawImage customRawImage;
  [SerializeField]
  private RectTransform customRawImageRect;
  [Header("Shapes")]
  [SerializeField]
  private GraphicRaycaster pdfGraphicRayCaster;
  [SerializeField]
  private SelectUiBase[] shapeSelectUi;
  [SerializeField]
  private CompassSelectUI compassSelectUI;
  [Header("Mouse icon")]
  [SerializeField]
  private Image mouseIconImage;
  [SerializeField]
  private Sprite addAvailbleIcon;
  [SerializeField]
  private Sprite addNotAvailbleIcon;
  [Space]
  [SerializeField]
  private DP2_TextInputHolder textInputHolder;
  [SerializeField]
  private TMP_Text bottomText;
  [Space]
  [SerializeField]
  private Button dp0Button;
  [SerializeField]
  private Mode2D_mapCanvas mode2D_MapCanvas;
  [Header("Pool Image")]
  [SerializeField]
  private PoolRenderedShape poolRenderedShape;
  readonly float _hundredValue = 29.7f;
  public float HundredValue => _hundredValue;
  Color defaultPoolColor = new Color(0.6f, 0.76f, 0.85f, 1f);
  [SerializeField]
  private DP2_MapController mapController;
  /// <summary>
  /// True from the frame after SpawnShape until the shape is placed or adding is cancelled.
  /// </summary>
  private bool _isInAddMode = false;
  /// <summary>
  /// Set when a click lands outside the inner rect while adding; the matching mouse release then
  /// cancels adding.
  /// </summary>
  private bool _isInRemoveMode = false;

  /// <summary>
  /// Type and color of the shape waiting to be placed by the next valid click.
  /// </summary>
  private ShapeType _shapeTypeToAdd;
  private Color _colorToAdd;


  /// <summary>
  /// Properties panel for the current selection; it stays null when the shape type has no matching
  /// panel.
  /// </summary>
  private SelectUiBase _shapeSelectedUi;
  /// <summary>
  /// Starts as the pool, and UnSelectShapeUi sets it to null; Update, Delete and the color change
  /// all act on it.
  /// </summary>
  private ShapeDP _selectedShapeDp;
  private Vector3 _pressMousePos;

  private GraphicRaycaster _graphicRaycaster;
  private EventSystem _eventSystem;
  private Camera _canvasCamera;

  private void Awake()
  {
    SetupInstance();
  }

  public void SetupInstance()
  {
    if (Instance == null)
    {
      Instance = this;
    }
    else
    {
      Debug.Log("Tab_DP2 instance setuped");
    }
  }

  private void Start()
  {
    // Width is height times the ratio, so a 1080-pixel-high screen gives about 763.6 by 1080.
    A4 = new Vector2(Screen.height * A4_ratio, Screen.height);
    RefreshPool();

    // The pool begins selected, so arrow keys move it until something else is selected or the
    // selection is cleared.
    _selectedShapeDp = poolRenderedShape;
    poolRenderedShape.SetSelectedState(true);

    // These are static events, so the handlers stay attached past this object's lifetime unless
    // OnDestroy removes them.
    GeoLocationView.OnChangedScaleDP2 += ChangeDropdownScale;
    SaveLoadDP2.OnLoadedPoolDP2 += LoadPoolPosAndRot;
    QuitButtonController.OnQuitMode2D += TurnOffMode2D;

    // The raycaster, event system and canvas camera are cached for the click hit-tests in Update
    // and IsPointInSideRect.
    _graphicRaycaster = GetComponentInParent<GraphicRaycaster>();
    _eventSystem = EventSystem.current;
    _canvasCamera = GetComponentInParent<Canvas>().worldCamera;

    dp0Button.onClick.AddListener(() =>
    {
      mode2D_MapCanvas.InvokeDp0Button();
    });

    // Toggle on shows the map image, toggle off shows the custom photo.
    bgImageToggle.onValueChanged.AddListener((value) =>
    {
      customRawImage.gameObject.SetActive(!value);
      mapRawImage.gameObject.SetActive(value);
    });

    changeImageButton.onClick.AddListener(() =>
    {
      // When the load reports success, turning the toggle off triggers the listener above, which
      // shows the custom photo.
      loadPhoto.ChangeImage(customRawImage, (value) =>
      {
        Debug.Log($"Change Image value {value}");
        if (value)
          bgImageToggle.isOn = false;
      }, customRawImageRect);
    });
  }

  /// <summary>
  /// Clears the selection and map zoom so the tab reopens in a neutral state.
  /// </summary>
  private void OnDisable()
  {
    UnSelectShapeUi();
    ResetZoomMap();
  }

  private void Update()
  {
    // Skipped while a text field has focus, so pressing Delete inside a field doesn't remove the
    // shape.
    if (Input.GetKeyUp(KeyCode.Delete) && !IsEditingInputField())
    {
      DeleteSelectedShape();
    }

    // A selection takes priority over add mode; only the cancel-adding branch returns early and
    // skips the rest of this frame.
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

    // Up/Down and Right/Left are separate if-chains, so holding one of each moves the shape
    // diagonally; within a pair, Up wins over Down and Right wins over Left.
    if (Input.GetKey(KeyCode.UpArrow) && !IsEditingInputField())
    {
      if (_selectedShapeDp != null)
        _selectedShapeDp.transform.localPosition += Vector3.up * shapesMoveRange;
    }
    else if (Input.GetKey(KeyCode.DownArrow) && !IsEditingInputField())
    {
      if (_selectedShapeDp != null)
        _selectedShapeDp.transform.localPosition -= Vector3.up * shapesMoveRange;
    }
    if (Input.GetKey(KeyCode.RightArrow) && !IsEditingInputField())
    {
      if (_selectedShapeDp != null)
        _selectedShapeDp.transform.localPosition += Vector3.right * shapesMoveRange;
    }
    else if (Input.GetKey(KeyCode.LeftArrow) && !IsEditingInputField())
    {
      if (_selectedShapeDp != null)
        _selectedShapeDp.transform.localPosition -= Vector3.right * shapesMoveRange;
    }

    // Clicks made while Space is held are ignored here.
    if (Input.GetMouseButtonDown(0) && !Input.GetKey(KeyCode.Space))
    {
      if (_isInAddMode)
      {
        // A click inside the inner rect places the shape; a click outside arms remove mode, and
        // the release cancels adding.
        if (IsPointInSideRect(pdfInnerRect.RectTransform, Input.mousePosition))
        {
          AddShapeToPosition(Input.mousePosition);
          return;
        }
        else
        {
          _isInRemoveMode = true;
          return;
        }
      }
      else
      {
        bool detectShapeUI = false;
        // A click inside the open properties panel keeps the current selection.
        if (_shapeSelectedUi != null && IsPointInSideRect(_shapeSelectedUi.GetComponent<RectTransform>(),
          Input.mousePosition))
        {
          return;
        }

        PointerEventData eventData = new PointerEventData(_eventSystem);
        eventData.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();
        // Graphic hits are walked in the order the raycaster returns them, and the first matching
        // hit decides.
        _graphicRaycaster.Raycast(eventData, results);
        foreach (var rayResult in results)
        {
          // A hit whose parent has a UiButton counts as handled without changing the selection.
          if (rayResult.gameObject.transform.parent.GetComponent<UiButton>() != null)
          {
            detectShapeUI = true;
            break;
          }

          var shape = rayResult.gameObject.GetComponentInParent<ShapeDP>();
          if (shape != null)
          {
            WaitFrameToSelectShape(shape.shapeType, shape, false);
            detectShapeUI = true;
            // For lines, measure arrows, points of view and text, the method returns here. Other
            // types break out and still run the collider test below, so a completed line under the
            // click can also queue its selection.
            if (shape.shapeType != ShapeType.Line && shape.shapeType != ShapeType.MeasureArrow &&
              shape.shapeType != ShapeType.PointOfView && shape.shapeType != ShapeType.Text)
            {
              break;
            }
            return;
          }
        }

        // Lines are also picked through 2D colliders along the canvas camera ray; only completed
        // lines count.
        RaycastHit2D hitPoint = Physics2D.GetRayIntersection(_canvasCamera.ScreenPointToRay(Input.mousePosition));
        if (hitPoint.collider != null)
        {
          Debug.Log(hitPoint.collider.gameObject.name);
          var line = hitPoint.collider.gameObject.GetComponentInParent<LineShape>();
          if (line != null && line.IsLineCompleted())
          {
            WaitFrameToSelectShape(line.shapeType, line, false);
            detectShapeUI = true;
          }
        }
        
        // If nothing was hit, the click on empty space clears the selection.
        if (!detectShapeUI)
        {
          UnSelectShapeUi();
        }
      }
    }

    // Releasing after an outside click ends adding; a click inside the rect never sets remove
    // mode.
    if (Input.GetMouseButtonUp(0))
    {
      if (_isInRemoveMode)
      {
        _isInRemoveMode = false;
        StopAddingMode();
      }
    }

    if (_isInAddMode)
    {
      // Moves the cursor icon to the mouse in its parent's local space at z -5 and swaps its
      // sprite to show whether a click would place the shape.
      RectTransformUtility.ScreenPointToLocalPointInRectangle(
          mouseIconImage.rectTransform.parent as RectTransform,
          Input.mousePosition, mode2DCamera, out var pos);

      mouseIconImage.rectTransform.localPosition = new Vector3(pos.x, pos.y, -5);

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

  /// <summary>
  /// Returns true only when neither mode is active and nothing is selected. Because the pool is
  /// selected at Start and by ClearDp2, this stays false until the selection is cleared.
  /// </summary>
  public bool IsObjectSelectionFree()
  {
    return !_isInAddMode && !_isInRemoveMode && _selectedShapeDp == null;
  }

  /// <summary>
  /// Returns the PNG bytes of the custom photo, or a one-element array when its texture is not a
  /// Texture2D.
  /// </summary>
  public byte[] GetCustomImageBytes()
  {
    if (customRawImage.texture is Texture2D texture2D)
    {
      return texture2D.EncodeToPNG();
    }
    else
    {
      return new byte[1];
    }
  }

  public bool GetCustomImageToggleValue()
  {
    return bgImageToggle.isOn;
  }

  /// <summary>
  /// The objects are also switched directly because a toggle that is already off raises no
  /// value-changed event, so its listener would not run.
  /// </summary>
  public void SetBgImageTexture(Texture2D texture)
  {
    bgImageToggle.isOn = false;
    customRawImage.gameObject.SetActive(true);
    mapRawImage.gameObject.SetActive(false);
    loadPhoto.ResizeImageWithMaxConstraints(customRawImage, texture, customRawImageRect.sizeDelta.x,
      customRawImageRect.sizeDelta.y);
  }

  /// <summary>
  /// The objects are set explicitly for the same reason: assigning an unchanged isOn does not fire
  /// the listener.
  /// </summary>
  public void SetBgImageToggleValue(bool value)
  {
    bgImageToggle.isOn = value;
    customRawImage.gameObject.SetActive(!value);
    mapRawImage.gameObject.SetActive(value);
  }
  
  /// <summary>
  /// Hides the cursor icon, leaves add mode and stops the flashing add button of the pending type's
  /// panel if that panel exists.
  /// </summary>
  private void StopAddingMode()
  {
    Debug.Log("Stop adding mode");
    mouseIconImage.gameObject.SetActive(false);
    _isInAddMode = false;
    SelectUiBase selectUiBase = Array.Find(shapeSelectUi, x => x.ShapeType == _shapeTypeToAdd);
    if (selectUiBase != null)
    {
      selectUiBase.StopFlashingAddButton();
    }
  }

  /// <summary>
  /// Passes a viewport point: on a 1920×1080 screen, a mouse at (960, 540) becomes (0.5, 0.5).
  /// Interactive placement passes true, while the saved-data spawns below pass false.
  /// </summary>
  private void AddShapeToPosition(Vector3 mousePosition)
  {
    pdfInnerRect.SpawnShape(_shapeTypeToAdd, _colorToAdd, mode2DCamera.ScreenToViewportPoint(mousePosition), true);
    mouseIconImage.gameObject.SetActive(false);
    _isInAddMode = false;
  }

  /// <summary>
  /// Hit-tests against the canvas camera, which Start caches from the parent Canvas.
  /// </summary>
  private bool IsPointInSideRect(RectTransform targetRect, Vector3 point)
  {
    return RectTransformUtility.RectangleContainsScreenPoint(targetRect, point, _canvasCamera);
  }

  /// <summary>
  /// Checks both the TextMeshPro and the legacy input field for focus; with nothing selected it
  /// returns false.
  /// </summary>
  private bool IsEditingInputField()
  {
    GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
    if (selected == null) return false;
    TMP_InputField tmpInput = selected.GetComponent<TMP_InputField>();
    if (tmpInput != null) return tmpInput.isFocused;
    InputField input = selected.GetComponent<InputField>();
    return input != null && input.isFocused;
  }

  /// <summary>
  /// Unselects first, then resets the shapes, texts, compass and pool transform to (2, 0, -2) with
  /// no rotation. It ends by reselecting the pool, because UnSelectShapeUi had cleared the
  /// selection.
  /// </summary>
  public void ClearDp2()
  {
    UnSelectShapeUi();
    pdfInnerRect.ClearShapesList();
    textInputHolder.SetInputFieldValue("");
    textInputHolder.SetBottomInputFieldValue("");
    compassSelectUI.ResetCompass();
    poolRenderedShape.transform.localPosition = new Vector3(2f, 0, -2f);
    poolRenderedShape.transform.rotation = Quaternion.Euler(0, 0, 0);
    Array.Find(shapeSelectUi, x => x.ShapeType == ShapeType.PointOfView)
      .GetComponent<PointOfViewSelectUI>().SetText("");
    Array.Find(shapeSelectUi, x => x.ShapeType == ShapeType.MeasureArrow)
      .GetComponent<MeasureArrowSelectUi>().SetText("");
    _selectedShapeDp = poolRenderedShape;
    poolRenderedShape.SetSelectedState(true);
  }

  public override ShapeDP GetSelectedShape()
  {
    return _selectedShapeDp;
  }

  /// <summary>
  /// Restores the pool from saved position and rotation, reads the current scale, and shows the
  /// pool, which also refreshes it.
  /// </summary>
  public void Set2DPool(Vector3 posContainer, Vector3 rotContainer, float poolSlider)
  {
    A4 = new Vector2(Screen.height * A4_ratio, Screen.height);
    AdjustPoolPosition();
    poolRenderedShape.transform.localPosition = posContainer;
    poolRenderedShape.transform.rotation = Quaternion.Euler(rotContainer);
    dropdownScale = geoLocationView.GetDp2ScaleValue();
    Show2DPool(true);
    RefreshPool();
  }

  /// <summary>
  /// Centers the pool over the clamp image's rect in world space and keeps the pool's own z.
  /// </summary>
  private void AdjustPoolPosition()
  {
    if (poolRenderedShape != null)
    {
      RectTransform imageTransform = clampImage.GetComponent<RectTransform>();

      Vector2 imageCenter = imageTransform.rect.center;

      Vector3 imageCenterWorldPosition = imageTransform.TransformPoint(imageCenter);

      poolRenderedShape.transform.position = new Vector3(imageCenterWorldPosition.x, imageCenterWorldPosition.y,
        poolRenderedShape.transform.position.z);
    }
  }

  public override void ChangeShapeColor(Color color)
  {
    if (_selectedShapeDp != null)
    {
      _selectedShapeDp.SetColor(color);
    }
  }

  public void ResetZoomMap()
  {
    mapController.ResetSize();
  }

  /// <summary>
  /// Asking again for the type already being added cancels adding. Any other request restarts add
  /// mode one frame later through the coroutine.
  /// </summary>
  public override void SpawnShape(ShapeType shapeType, Color shapeColor)
  {
    if (_isInAddMode)
    {
      if (_shapeTypeToAdd == shapeType)
      {
        StopAddingMode();
        return;
      }
    }
    StartCoroutine(WaitFrameToAddShape(shapeType, shapeColor));
  }

  /// <summary>
  /// Waiting one frame means add mode turns on only after the current frame's Update has run.
  /// </summary>
  private IEnumerator WaitFrameToAddShape(ShapeType shapeType, Color shapeColor)
  {
    yield return null;
    _shapeTypeToAdd = shapeType;
    _colorToAdd = shapeColor;
    mouseIconImage.gameObject.SetActive(true);
    _isInAddMode = true;
  }


   /// <summary>
   /// Clears the floating text input unless the shape being released is a text rect, then clears
   /// both references.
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
      if (_selectedShapeDp.GetComponent<ReSizableInputTextRect>() == null)
      {
        textInputHolder.ClearFloatingTextInput();
      }
    }

    _selectedShapeDp = null;
    _shapeSelectedUi = null;
  }

  /// <summary>
  /// Panel setup for a new shape runs at once, while the selection itself is deferred a frame. It
  /// is skipped while the object is inactive in the hierarchy, because coroutines cannot start
  /// there.
  /// </summary>
  public override void WaitFrameToSelectShape(ShapeType shapeType, ShapeDP shapeDP, bool addShapeProperties = false)
  {
    if (addShapeProperties)
    {
      SelectUiBase selectUiBase = Array.Find(shapeSelectUi, x => x.ShapeType == shapeType);
      selectUiBase.AddShapeProperties(shapeDP);
      selectUiBase.StopFlashingAddButton();
    }

    if (gameObject.activeInHierarchy)
    {
      StartCoroutine(WaitToSelectShapeRoutine(shapeType, shapeDP, addShapeProperties));
    }
  }

  /// <summary>
  /// The pool can't be deleted, only unselected. Nulling the reference before UnSelectShapeUi keeps
  /// that method from touching the destroyed shape.
  /// </summary>
  public override void DeleteSelectedShape()
  {
    if (_selectedShapeDp != null)
    {
      if (_selectedShapeDp.shapeType == ShapeType.Pool)
      {
        UnSelectShapeUi();
        return;
      }

      Destroy(_selectedShapeDp.gameObject);
      _selectedShapeDp = null;
      UnSelectShapeUi();
    }
  }

  private IEnumerator WaitToSelectShapeRoutine(ShapeType  shapeType, ShapeDP shapeDP, bool addShapeProperties = false)
  {
    yield return null;
    SelectShapeUi(shapeType, shapeDP, addShapeProperties);
  }

  /// <summary>
  /// Deselects the previous panel and shape, selects the new ones, and fills the panel from the
  /// shape's current values. If no panel matches the type, the old panel reference is kept even
  /// though it was deselected.
  /// </summary>
  public void SelectShapeUi(ShapeType shapeType, ShapeDP shapeDP, bool addShapeProperties = false)
  {
    SelectUiBase selectedUi = Array.Find(shapeSelectUi, x => x.ShapeType == shapeType);
    if (_shapeSelectedUi != null)
    {
      _shapeSelectedUi.DeSelect();
    }

    if (selectedUi != null)
    {
      selectedUi.Select();
      _shapeSelectedUi = selectedUi;
    }

    if (_selectedShapeDp != null)
    {
      _selectedShapeDp.SetSelectedState(false);
    }

    if (shapeDP.GetComponent<ReSizableInputTextRect>() == null)
    {
      textInputHolder.ClearFloatingTextInput();
    }

    _selectedShapeDp = shapeDP;

    _selectedShapeDp.SetSelectedState(true);

    switch (shapeType)
    {
      case ShapeType.Rectangle:
        RectangleShapeSelectUi rectangle = selectedUi.GetComponent<RectangleShapeSelectUi>();
        StandardShape standardShape = shapeDP.GetComponent<StandardShape>();
        rectangle.SetWidthLengthValue(standardShape.GetWidth(), standardShape.GetLength(),
          standardShape.IsTextEnabled());
        // A rectangle that was just added gets the panel's default color back.
        if (addShapeProperties) selectedUi.ResetDefaultColor();
        break;
      case ShapeType.Circle:
        selectedUi.GetComponent<CircleShapeSelectUi>().SetDiameterInputFieldValue(shapeDP.GetComponent<StandardShape>()
          .GetWidth());
        break;
      case ShapeType.Line:
        selectedUi.GetComponent<LineShapeSelectUi>().SetInputFieldValue(shapeDP.GetComponent<LineShape>()
          .GetLineThickness());
        break;
      case ShapeType.Text:
        selectedUi.GetComponent<DP2_TextInputHolder>().SetInputFieldValue(shapeDP.GetComponent<ReSizableInputTextRect>()
          .GetText());
        break;
      case ShapeType.FreeForm:
        break;
      case ShapeType.MeasureArrow:
        break;
      case ShapeType.PointOfView:
        break;
    }
  }

  /// <summary>
  /// Called from the shape side to keep the Rectangle panel in step with edits made on the shape;
  /// the Update*UiData methods below do the same for their types.
  /// </summary>
  public void UpdateRectangleUIData(float width, float length, bool isTextEnabled)
  {
    Array.Find(shapeSelectUi, x => x.ShapeType == ShapeType.Rectangle)
      .GetComponent<RectangleShapeSelectUi>().SetWidthLengthValue(width, length, isTextEnabled);
  }

  public void UpdateMeasureArrowUIData(string length)
  {
    Array.Find(shapeSelectUi, x => x.ShapeType == ShapeType.MeasureArrow)
      .GetComponent<MeasureArrowSelectUi>().SetText(length);
  }

  public void UpdateCircleUIData(float diameter)
  {
    Array.Find(shapeSelectUi, x => x.ShapeType == ShapeType.Circle)
      .GetComponent<CircleShapeSelectUi>().SetDiameterInputFieldValue(diameter);
  }

  public override void UpdatePointDeVueUiData(string text)
  {
    Array.Find(shapeSelectUi, x => x.ShapeType == ShapeType.PointOfView)
      .GetComponent<PointOfViewSelectUI>().SetText(text);
  }

  /// <summary>
  /// Static event that ReloadArrows raises to every subscriber.
  /// </summary>
  public static event Action OnReloadArrows;

  public void ReloadArrows()
  {
    OnReloadArrows?.Invoke();
  }

  /// <summary>
  /// Rebuilds the header with the current scale, copies the geo map image's size, position and
  /// scale when DP2 is the active type, then refreshes the pool.
  /// </summary>
  private void OnEnable()
  {
    headerText.text =
      $"<b>DP2\r\nPLAN DE MASSE</b>\r\n\r\n<size=8>Echelle: 1/{geoLocationView.GetCurrentDp2Scale()}</size>";

    if (geoLocationView.GetActiveDpType() == GeoLocationView.ActiveDpType.DP2)
    {
      RectTransform MapImageRect = geoMapUiController.GetImageRect();
      mapRawImage.rectTransform.sizeDelta = MapImageRect.sizeDelta;
      mapRawImage.rectTransform.anchoredPosition = MapImageRect.anchoredPosition;
      mapRawImage.rectTransform.localScale = MapImageRect.localScale;
    }

    dropdownScale = geoLocationView.GetDp2ScaleValue();
    RefreshPool();
  }

  float dropdownScale;

  /// <summary>
  /// Handler for the scale-change event; stores the value and rebuilds the pool.
  /// </summary>
  void ChangeDropdownScale(float scale)
  {
    dropdownScale = scale;
    RefreshPool();
  }


  public Transform Get2DPool()
  {
    return poolRenderedShape.transform;
  }

  /// <summary>
  /// Does nothing when the pool reference is missing; showing the pool also rebuilds it.
  /// </summary>
  public void Show2DPool(bool _show)
  {
    if (!poolRenderedShape)
      return;

    poolRenderedShape.gameObject.SetActive(_show);

    if (_show)
    {
      RefreshPool();
    }
  }

  public void SetupMovabilityForPool()
  {
  }

  public RawImage GetPdf()
  {
    return pdfImg;
  }

  Vector2 A4;
  private float A4_ratio = 0.7070707f;

  /// <summary>
  /// Rebuilds the pool's rendered shape.
  /// </summary>
  public void RefreshPool()
  {
    poolRenderedShape.MakePool();
  }

  Vector3 posContainer;
  Vector3 rotContainer;
  bool isToggleOn;

  /// <summary>
  /// Handler for the pool-loaded event; it applies the saved local position and Euler rotation
  /// directly to the pool.
  /// </summary>
  void LoadPoolPosAndRot(Vector3 _pos, Vector3 _rot, bool _isToggleOn)
  {
    posContainer = _pos;
    rotContainer = _rot;
    isToggleOn = _isToggleOn;
    Debug.Log($"Load pool pos : {_pos} , {_rot}");
    poolRenderedShape.transform.localPosition = posContainer;
    poolRenderedShape.transform.rotation = Quaternion.Euler(rotContainer);
  }

  MeshRenderer poolMR;

  /// <summary>
  /// Hides the pool and detaches the static handlers that Start attached.
  /// </summary>
  private void OnDestroy()
  {
    Show2DPool(false);
    GeoLocationView.OnChangedScaleDP2 -= ChangeDropdownScale;
    SaveLoadDP2.OnLoadedPoolDP2 -= LoadPoolPosAndRot;
    QuitButtonController.OnQuitMode2D -= TurnOffMode2D;
  }

  private void TurnOffMode2D()
  {
    ResetZoomMap();
  }

  /// <summary>
  /// Includes inactive children, so hidden text rects are returned as well; the three getters below
  /// do the same for their parents.
  /// </summary>
  public ReSizableInputTextRect[] GetFloatingTextTrans()
  {
    return pdfInnerRect.textSpawnParent.GetComponentsInChildren<ReSizableInputTextRect>(true);
  }

  public ShapeDP[] GetShapes()
  {
    return pdfInnerRect.shapesSpawnParent.GetComponentsInChildren<ShapeDP>(true);
  }
  
  public ShapeDP[] GetPointOfViewShapes()
  {
    return pdfInnerRect.pointOfViewSpawnParent.GetComponentsInChildren<ShapeDP>(true);
  }
  
  public ShapeDP[] GetMeasuringArrowShapes()
  {
    return pdfInnerRect.arrowsSpawnParent.GetComponentsInChildren<ShapeDP>(true);
  }
  
  /// <summary>
  /// Each entry is spawned in white at its saved position, converted from bytes, and then gets its
  /// saved data. Entries without the expected component are skipped, and the other Spawn* methods
  /// follow the same pattern.
  /// </summary>
  public void SpawnFloatingText(FloatingTextData[] floatingTextData)
  {
    for (int i = 0; i < floatingTextData.Length; i++)
    {
      ReSizableInputTextRect textRect = pdfInnerRect.SpawnShape(ShapeType.Text, Color.white, 
        DataContainer.FormatBytesToVector3Static(floatingTextData[i].transformData.position), false).GetComponent<ReSizableInputTextRect>();
      if (textRect != null)
      {
        textRect.SetTextFromSavedData(floatingTextData[i], true);
      }
    }
  }
  
  public void SpawnCircleShapes(StandardShapeData[] circles)
  {
    for (int i = 0; i < circles.Length; i++)
    {
      StandardShape shape = pdfInnerRect.SpawnShape(ShapeType.Circle, Color.white, 
        DataContainer.FormatBytesToVector3Static(circles[i].transformData.position), false).GetComponent<StandardShape>();
      if (shape != null)
      {
        shape.SetSavedData(circles[i]);
      }
    }
  }
  
  public void SpawnRectangleShapes(RectangleShapeData[] rectangles)
  {
    for (int i = 0; i < rectangles.Length; i++)
    {
      StandardShape shape = pdfInnerRect.SpawnShape(ShapeType.Rectangle, Color.white, 
        DataContainer.FormatBytesToVector3Static(rectangles[i].transformData.position), false).GetComponent<StandardShape>();
      if (shape != null)
      {
        shape.SetSavedData(rectangles[i]);
      }
    }
  }
  
  public void SpawnLineShapes(LineShapeData[] lineShapes)
  {
    for (int i = 0; i < lineShapes.Length; i++)
    {
      LineShape shape = pdfInnerRect.SpawnShape(ShapeType.Line, Color.white, 
        DataContainer.FormatBytesToVector3Static(lineShapes[i].transformData.position), false).GetComponent<LineShape>();
      if (shape != null)
      {
        shape.SetSavedData(lineShapes[i]);
      }
    }
  }
  
  public void SpawnFreeFormShapes(FreeFormShapeData[] freeFormShapes)
  {
    for (int i = 0; i < freeFormShapes.Length; i++)
    {
      FreeFormShape shape = pdfInnerRect.SpawnShape(ShapeType.FreeForm, Color.white, 
        DataContainer.FormatBytesToVector3Static(freeFormShapes[i].transformData.position), false).GetComponent<FreeFormShape>();
      if (shape != null)
      {
        shape.SetSavedData(freeFormShapes[i]);
      }
    }
  }
  
  public void SpawnPointOfViewShapes(PointOfViewData[] pointOfViewData)
  {
    for (int i = 0; i < pointOfViewData.Length; i++)
    {
      PointOfViewObject shape = pdfInnerRect.SpawnShape(ShapeType.PointOfView, Color.white, 
        DataContainer.FormatBytesToVector3Static(pointOfViewData[i].position), false).GetComponent<PointOfViewObject>();
      if (shape != null)
      {
        shape.SetSavedData(pointOfViewData[i]);
      }
    }
  }
  
  public void SpawnMeasuringArrowShapes(MeasuringArrowData[] measuringArrows)
  {
    for (int i = 0; i < measuringArrows.Length; i++)
    {
      MeasureArrowShape shape = pdfInnerRect.SpawnShape(ShapeType.MeasureArrow, Color.white, 
        DataContainer.FormatBytesToVector3Static(measuringArrows[i].position), false).GetComponent<MeasureArrowShape>();
      if (shape != null)
      {
        shape.SetSavedData(measuringArrows[i]);
      }
    }
  }

  /// <summary>
  /// Converts the saved byte position to a vector before passing it to the compass panel with its
  /// on state and slider value.
  /// </summary>
  public void SetCompassData(CompassDp2Data compassData)
  {
    compassSelectUI.SetCompassData(compassData.isOn, 
      compassData.sliderValue, DataContainer.FormatBytesToVector3Static(compassData.position));
  }

  /// <summary>
  /// Maps the panel's (isOn, slider, position) tuple into the save structure, storing the position
  /// as bytes.
  /// </summary>
  public CompassDp2Data GetCompassData()
  {
    CompassDp2Data compassData = new CompassDp2Data();
    var data = compassSelectUI.GetCompassData();
    compassData.isOn = data.Item1;
    compassData.sliderValue = data.Item2;
    compassData.position = DataContainer.FormatVector3ToBytesStatic(data.Item3);
    return compassData;
  }

  /// <summary>
  /// Reads and writes the bottom text through the text input holder.
  /// </summary>
  public string GetBottomText()
  {
    return textInputHolder.GetBottomText();
  }

  public void SetBottomText(string value)
  {
    textInputHolder.SetBottomInputFieldValue(value);
  }
}
