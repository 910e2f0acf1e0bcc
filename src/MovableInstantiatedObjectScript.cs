/*
 * Makes a pool shape on the 2D map draggable with the left button and rotatable about its x axis,
 * either by a right-button drag or by a slider. The pool blinks green while it is selected, or
 * while it is newly movable and has not yet been dragged. References arrive through serialized
 * fields or through InstantiatePoolObjectProperties. Start then computes the borders, enables
 * movement and fixes the default orientation. Update acts only while both isMoving and _isSelected
 * are true. Every rotation keeps y at -90 and z at 90, so _rotationValue alone carries the angle
 * shared by the mouse path and the slider path.
 */
using RentaRa.Mode2d;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MovableInstantiatedObjectScript : ShapeDP
{
    [SerializeField] private GameObject clampImage = null;
    [SerializeField] private Slider slider = null;

    [Space]
    [SerializeField] private Camera mode2DCamera = null;
    [SerializeField] private GameObject dp = null;

    [Space]
    [SerializeField] private float rotationSpeed = -15f;
    [SerializeField] private float dragThreshold = 5f;

    private Vector3 deltaResolution;
    private Rect clampImageRect;
    private float minX, maxX, minY, maxY;

    /// <summary>
    /// Set by the first drag past the threshold. After that, EnableObjectMovement stops starting
    /// the blink.
    /// </summary>
    private bool _movedByMouse = false;

    private Coroutine _blinkPoolRoutine;

    private (Color, Color) buttonColor = (Color.green, new Color(81f / 255f, 87f / 255f, 103f / 255f));

    private bool isActive = false;
    private bool isMoving = false;
    private readonly float mouseWheelSpeed = 150f;

    private Color defaultPoolColor = new Color(0.6f, 0.76f, 0.85f, 1f);

    private bool _isRightClicked = false;
    private Vector3 _mouseLastPos;
    /// <summary>
    /// The x Euler angle in degrees. It is written by both the right-drag rotation and the slider.
    /// </summary>
    private float _rotationValue = 90f;

    private MeshRenderer poolMeshRenderer = null;
    private float objectWidth;
    private float objectHeight;

    private SwitchButtonTextColor textColorController;

    private Camera _canvasCamera;
    /// <summary>
    /// The screen position at press time, used to measure the drag threshold.
    /// </summary>
    private Vector3 _originalMouseDragPosition;
    private bool _canDrag;
    private RectTransform _parentRect;
    /// <summary>
    /// The pointer's offset from the pivot in parent-local space, captured at press time so that
    /// dragging does not snap the pivot onto the cursor.
    /// </summary>
    private Vector2 _originalOffset;

    private void Start()
    {
        // EnableObjectMovement dereferences dp and slider, so both must be assigned before Start
        // runs.
        SetupBorders();
        EnableObjectMovement();

        shapeType = ShapeType.Pool;
        _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
        // GetComponentInParent searches this object first, so this is the nearest RectTransform on
        // this object or above it.
        _parentRect = GetComponentInParent<RectTransform>();

        // Only a pool whose rotation is exactly zero gets the default orientation. A pool that
        // already carries a rotation keeps it.
        if (transform.rotation.eulerAngles == Vector3.zero)
        {
            // Default rotation of the pool
            transform.rotation = Quaternion.Euler(90, -90, 90);
        }
        // Seeds the angle from the current x rotation, so the next mouse or slider change
        // continues from it.
        _rotationValue = transform.rotation.eulerAngles.x;

    }

    private void Update()
    {
        if (!isMoving || !_isSelected) return;

        #region Moving the pool itself

        if (Input.GetMouseButtonDown(0))
        {
            // Le rectangle d'origine est valide, pas besoin de détecter quelle partie est sélectionnée.
            // On enregistre la posisition de la souris au moment du clic.

            bool mouseOnChild = IsMouseOverChild();
            // Drag arms only when the press lands on a collider whose object carries this
            // component type.
            _canDrag = (_isSelected && mouseOnChild);

            _originalMouseDragPosition = Input.mousePosition;

            UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, Input.mousePosition, _canvasCamera, out var relativePointerPos);
            Vector3 newTransformPos = new Vector3(relativePointerPos.x, relativePointerPos.y, transform.localPosition.z);
            // Example: a pointer at (120,40) and a pool at (100,30) give an offset of (20,10). A
            // later pointer at (150,70) then places the pool at (130,60). Assigning to the Vector2
            // field drops z.
            _originalOffset = newTransformPos - transform.localPosition;
        }

        if (Input.GetMouseButton(0))
        {
            // Moves happen only while the pointer stays inside _parentRect.
            if (_canDrag && RectTransformUtility.RectangleContainsScreenPoint(_parentRect, Input.mousePosition, _canvasCamera))
            {
                Vector2 mouseDragDelta = Input.mousePosition - _originalMouseDragPosition;
                // The distance is measured from the press point, not from the last frame. With the
                // default of 5, a 3-pixel jitter leaves the pool in place, and once the cursor
                // leaves that radius every frame moves it.
                if (mouseDragDelta.magnitude > dragThreshold)
                {
                    // UnityEngine.RectTransformUtility.ScreenPointToWorldPointInRectangle donnerait la position 3d par rapport au point d'origine
                    UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, Input.mousePosition, _canvasCamera, out var relativePointerPos);
                    // The Vector2 result converts with z set to 0, so dragging puts the pool at
                    // local depth 0.
                    transform.localPosition = relativePointerPos - _originalOffset;
                    if (!_movedByMouse) _movedByMouse = true;
                }
            }
            else
            {
                // Re-arms mid-press when the held pointer is over a pool, resetting the origin and
                // offset so that the pool does not jump.
                if (_isSelected && IsMouseOverChild())
                {
                    _canDrag = true;
                    _originalMouseDragPosition = Input.mousePosition;
                    UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, Input.mousePosition, _canvasCamera, out var relativePointerPos);
                    Vector3 newTransformPos = new Vector3(relativePointerPos.x, relativePointerPos.y, transform.localPosition.z);
                    _originalOffset = newTransformPos - transform.localPosition;
                }
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            _canDrag = false;
        }

        #endregion

        #region Rotating the pool

        // This is awful but the OnMouseOver method never seems to do anything
        RaycastHit hit;
        // The right-button ray goes from mode2DCamera up to 1000 units, and rotation starts only
        // if it hits this object's own collider.
        if (Input.GetMouseButtonDown(1) && Physics.Raycast(mode2DCamera.ScreenPointToRay(Input.mousePosition), out hit, 1000) && hit.collider.gameObject == gameObject)
        {
            _isRightClicked = true;
            _mouseLastPos = Input.mousePosition;
        }

        if (Input.GetMouseButtonUp(1))
        {
            _isRightClicked = false;
        }

        if (_isRightClicked && _mouseLastPos != Input.mousePosition)
        {
            float delta = Vector3.Distance(Input.mousePosition, _mouseLastPos);
            int side = Input.mousePosition.x > _mouseLastPos.x ? 1 : -1;

            // The horizontal direction picks the sign, and the full distance gives the size.
            // Moving (+6,+8) with rotationSpeed -15 and a target of 60 fps adds 10 × 1 × -15 / 60
            // = -2.5 degrees.
            _rotationValue += delta * side * rotationSpeed / Application.targetFrameRate;

            transform.rotation = Quaternion.Euler(_rotationValue, -90, 90);
            _mouseLastPos = Input.mousePosition;
        }

        #endregion
    }

    private bool IsMouseOverChild()
    {
        RaycastHit hit;
        // The ray from the canvas camera has no length limit. Any collider whose object carries
        // this component counts.
        if (Physics.Raycast(_canvasCamera.ScreenPointToRay(Input.mousePosition), out hit) && hit.collider.gameObject.GetComponent<MovableInstantiatedObjectScript>() != null)
            return true;

        return false;
    }

    public override void SetSelectedState(bool isSelected)
    {
        _isSelected = isSelected;

        // Every place that starts the blink stops the previous routine first, so only one tracked
        // routine runs.
        if (_blinkPoolRoutine != null) StopCoroutine(_blinkPoolRoutine);

        if (isSelected)
        {
            _blinkPoolRoutine = StartCoroutine(BlinkPool());
        }
        else
        {
            // Restores the base colour, because the stopped blink may have left the pool green.
            poolMeshRenderer.material.color = defaultPoolColor;
        }
    }

    public override void OnDeleteButtonPressed()
    {
        // (a priori) never used Needed because necessary for generic deletion
    }

    private void SetupBorders()
    {
        if (clampImage != null)
        {
            // GetWorldCorners returns bottom-left at index 0 and top-right at index 2. The limits
            // are inset by half the object's size, so corners at x -10 and 10 with a width of 4
            // give x limits of -8 and 8.
            clampImageRect = clampImage.GetComponent<RectTransform>().rect;
            deltaResolution = Zalnorel.Global.PC.objMode2d.referenceResolution / new Vector2(mode2DCamera.pixelWidth, mode2DCamera.pixelHeight);
            GetMovableObjectSize();

            Vector3[] v = new Vector3[4];
            clampImage.GetComponent<RectTransform>().GetWorldCorners(v);

            minX = v[0].x + objectWidth / 2;
            maxX = v[2].x - objectWidth / 2;
            minY = v[0].y + objectHeight / 2;
            maxY = v[2].y - objectHeight / 2;
        }
    }

    private void GetMovableObjectSize()
    {
        if (poolMeshRenderer != null)
        {
            // The renderer bounds are enlarged by 1.5, so a 2-unit-wide mesh counts as 3. Without
            // a renderer the size stays 0 and the limits equal the corners.
            objectWidth = poolMeshRenderer.bounds.size.x * 1.5f;
            objectHeight = poolMeshRenderer.bounds.size.y * 1.5f;
        }
    }

    private void SetupEventsForPool()
    {
        if (slider != null)
        {
            // Each call adds another listener. Two calls apply the same rotation twice per change,
            // with the same result.
            slider.onValueChanged.AddListener(delegate { SetSliderValueForPool(); });
        }
    }

    public void InstantiatePoolObjectProperties(GameObject clampImage, Slider slider, Camera mode2DCamera, MeshRenderer poolMeshRenderer)
    {
        this.clampImage = clampImage;
        this.slider = slider;
        this.mode2DCamera = mode2DCamera;
        this.poolMeshRenderer = poolMeshRenderer;
        // This overload finds the DP panel as the nearest Tab_DP2 above the pool. The next
        // overload takes it directly.
        dp = this.GetComponentInParent<Tab_DP2>().gameObject;

        SetupBorders();
        SetupEventsForPool();
    }

    public void InstantiatePoolObjectProperties(GameObject clampImage, Slider slider, Camera mode2DCamera, MeshRenderer poolMeshRenderer, GameObject dp)
    {
        this.clampImage = clampImage;
        this.slider = slider;
        this.mode2DCamera = mode2DCamera;
        this.poolMeshRenderer = poolMeshRenderer;
        this.dp = dp;

        SetupBorders();
        SetupEventsForPool();
    }

    public void AllowSizeAndPosition()
    {
        slider.interactable = true;
        EnableObjectMovement();
    }

    private void AllowMovement()
    {
        // Toggles between the two states according to isMoving.
        if (!isMoving) EnableObjectMovement();
        else DisableObjectMovement();
    }

    public void EnableObjectMovement()
    {
        if (textColorController != null) textColorController.ChangeButtonStatus(true);
        // Blinking starts only while the DP panel is active and the pool has never been dragged.
        if (dp.activeSelf && !_movedByMouse)
        {
            if (_blinkPoolRoutine != null) StopCoroutine(_blinkPoolRoutine);
            _blinkPoolRoutine = StartCoroutine(BlinkPool());
        }

        slider.interactable = true;
        isMoving = true;
    }

    public void DisableObjectMovement()
    {
        if (textColorController != null) textColorController.ChangeButtonStatus(false);

        if (_blinkPoolRoutine != null) StopCoroutine(_blinkPoolRoutine);
        poolMeshRenderer.material.color = defaultPoolColor;

        slider.interactable = false;
        isMoving = false;
    }

    IEnumerator BlinkPool()
    {
        while (true)
        {
            // Alternates by exact colour comparison, so any colour other than the default switches
            // to the default first. Each phase lasts 0.75 s, making a full cycle 1.5 s.
            poolMeshRenderer.material.color = poolMeshRenderer.material.color == defaultPoolColor ? Color.green : defaultPoolColor;
            yield return new WaitForSeconds(0.75f);
        }
    }

    /// <summary>
    /// The assignment expression stores the slider value in _rotationValue as well, so a later
    /// right-drag continues from the slider's angle.
    /// </summary>
    private void SetSliderValueForPool() => gameObject.transform.eulerAngles = new Vector3(_rotationValue = slider.value, -90, 90);
}
