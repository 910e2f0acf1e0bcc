/*
 * Moves a map object by dragging its circle handle, clamped to limits derived from a clamp image,
 * and drives its slider with the mouse wheel. A left press is tested at the end of the frame
 * against circleImage. On a hit, the pointer-to-object offset is stored and mouseDown arms
 * dragging until the button is released. SetCanMove cuts input off at once but restores it only
 * one frame later. Enable and DisableObjectMovement recolour the button and raise OnBlinkCircle
 * for listeners.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MovableObjectScript : MonoBehaviour
{
    [SerializeField] private GameObject clampImage = null;
    [SerializeField] private Slider slider = null;
    [SerializeField] private Button button = null;

    [Space]
    [SerializeField] private Camera mode2DCamera = null;
    [SerializeField] private Image circleImage = null;

    [Space]
    [SerializeField] private RectTransform movePointRect = null;

    private Vector3 deltaResolution;
    private Rect clampImageRect;
    private float minX, maxX, minY, maxY;


    private bool isActive = false;
    private bool isMoving = true;
    private Vector3 _offset = Vector3.zero;
    private bool mouseDown;
    private readonly float mouseWheelSpeed = 150f;

    private (Color, Color) buttonColor = (Color.green, new Color(81f / 255f, 87f / 255f, 103f / 255f));

    private float objectWidth;
    private float objectHeight;

    private SwitchButtonTextColor textColorController;

    public static event Action<bool> OnBlinkCircle;
    public static event Action OnChangeVueTextPosition;
    public static event Action<int, bool> OnBlinkVue;

    // Start is called before the first frame update
    private void Start()
    {
        SetupBorders();
        SetupEvents();
        if (button != null)
            textColorController = button.gameObject.GetComponent<SwitchButtonTextColor>();
    }

    // Update is called once per frame
    private void Update()
    {
        // While a slider is assigned, input is ignored as long as movement is off.
        if (!isMoving && slider != null)
            return;

        // Scaled by frame time, so one scrolled frame at 60 fps moves the slider by about 150 ×
        // 0.0167 = 2.5.
        if (Input.mouseScrollDelta.y > 0)
            slider.value += mouseWheelSpeed * Time.deltaTime;
        if (Input.mouseScrollDelta.y < 0)
            slider.value -= mouseWheelSpeed * Time.deltaTime;

        if (Input.GetMouseButtonDown(0))
        {
            // The hit test runs at the end of the frame, so mouseDown can become true only from
            // the next Update on.
            StartCoroutine(WaitEndFrameToDetectMouseDown());
        }

        // Dragging also requires the pointer to stay inside movePointRect.
        if (Input.GetMouseButton(0) && mouseDown && isMoving && UnityEngine.RectTransformUtility.RectangleContainsScreenPoint(movePointRect, Input.mousePosition, mode2DCamera))
        {
            Vector3 worldPosition = mode2DCamera.ScreenToWorldPoint(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
            // The pointer is clamped before the offset is subtracted. A pointer at x 12 with maxX
            // 10 and an offset of 1 puts the object at x 9. Depth is fixed at -21.
            transform.position = new Vector3(Mathf.Clamp(worldPosition.x, minX, maxX), Mathf.Clamp(worldPosition.y, minY, maxY), -21) - _offset;
        }

        if (Input.GetMouseButtonUp(0))
        {
            mouseDown = false;
        }
    }

    IEnumerator WaitEndFrameToDetectMouseDown()
    {
        yield return new WaitForEndOfFrame();
        if (isMoving && UnityEngine.RectTransformUtility.RectangleContainsScreenPoint(circleImage.rectTransform, Input.mousePosition, mode2DCamera))
        {
            _offset = mode2DCamera.ScreenToWorldPoint(new Vector2(Input.mousePosition.x, Input.mousePosition.y)) - transform.position;
            // The offset is kept planar so that it cannot shift the fixed depth.
            _offset.z = 0;
            mouseDown = true;
        }
    }

    /// <summary>
    /// When SetupMovingCircle panel is opened, we need this so the player won't interact with the map
    /// </summary>
    public void SetCanMove(bool canMove)
    {
        if (!canMove)
        {
            isMoving = false;
            // Clears mouseDown too, so a drag in progress stops at once.
            mouseDown = false;
        }
        else
        {
            StartCoroutine(WaitFrameToEnableMovement());
        }
    }

    IEnumerator WaitFrameToEnableMovement()
    {
        // Movement resumes one frame after the call rather than immediately.
        yield return null;
        isMoving = true;
    }

    private void SetupBorders()
    {
        if (clampImage != null)
        {
            clampImageRect = clampImage.GetComponent<RectTransform>().rect;
            deltaResolution = Zalnorel.Global.PC.objMode2d.referenceResolution / new Vector2(mode2DCamera.pixelWidth, mode2DCamera.pixelHeight);

            // The rect edges are divided by 1.5, or by 2.9 for the top, and offset by the clamp
            // image's world position. A rect spanning -300 to 300 at x 0 gives x limits of -200 to
            // 200, less half the object width.
            minX = (clampImageRect.xMin / 1.5f) + clampImage.transform.position.x + objectWidth / 2;
            maxX = (clampImageRect.xMax / 1.5f) + clampImage.transform.position.x - objectWidth / 2;
            minY = (clampImageRect.yMin / 1.5f) + clampImage.transform.position.y + objectHeight / 2;
            maxY = (clampImageRect.yMax / 2.9f) + clampImage.transform.position.y - objectHeight / 2;
        }
    }

    private void SetupEvents()
    {
    }


    /// <summary>
    /// Removes every listener from the button and the slider, including ones added elsewhere.
    /// </summary>
    private void RemoveEvents()
    {
        if (button != null)
        {
            button.onClick.RemoveAllListeners();
        }

        if (slider != null)
        {
            slider.onValueChanged.RemoveAllListeners();
        }
    }

    public void AllowSizeAndPosition()
    {
        button.interactable = true;
        slider.interactable = true;
        EnableObjectMovement();
    }

    public void AllowMovement()
    {
        // Flips the flag, then brings the visuals in line with it.
        isMoving = !isMoving;
        if (isMoving) EnableObjectMovement();
        else DisableObjectMovement();
    }

    /// <summary>
    /// Changes only the visuals and the slider's interactivity. isMoving is set by AllowMovement or
    /// SetCanMove.
    /// </summary>
    public void EnableObjectMovement()
    {
        if (textColorController != null) textColorController.ChangeButtonStatus(true);
        button.image.color = buttonColor.Item1;
        if (circleImage != null)
        {
            OnBlinkCircle?.Invoke(true);
        }
        slider.interactable = true;
    }

    public void DisableObjectMovement()
    {
        if (textColorController != null) textColorController.ChangeButtonStatus(false);
        button.image.color = buttonColor.Item2;
        if (circleImage != null)
        {
            OnBlinkCircle?.Invoke(false);
        }
    }
}
