/*
 * Lets this object be dragged with the mouse within the bounds of a clamp image and rotated with a
 * slider, but only while movement mode is on. Start computes world-space clamp bounds once, then
 * wires the button to flip movement mode and the slider to set the Z rotation. The isMoving flag
 * is shared state: EnableObjectMovement and DisableObjectMovement set it and recolor the button
 * and background, and OnMouseDrag and SetSliderValue do nothing while it is false.
 * AllowSizeAndPosition follows the toggle and also sets whether the button and slider can be used.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewTerasseScript : MonoBehaviour
{
    [SerializeField] private GameObject clampImage;
    [SerializeField] private Slider slider;
    [SerializeField] private Button button;
    [SerializeField] private Toggle toggle;

    [SerializeField] private Camera mode2DCamera;

    private Vector3 deltaResolution;
    private Rect clampImageRect;
    private float minX, maxX, minY, maxY;

    private bool isMoving = false;

    /// <summary>
    /// The first item is the background color while moving and the second is the color while idle;
    /// SetColor only ever replaces the second.
    /// </summary>
    private (Color, Color) terasseCurrentColor = (Color.green, Color.gray);
    private (Color, Color) buttonColor = (Color.green, new Color(0.31764705777168273f, 0.34117648005485535f, 0.40392157435417175f));
    private Color[] terasseAllColors = new Color[]
    {
        new Color(0.99f,0.99f,0.99f,1),
        new Color(0.97f,0.9f,0.45f,1),
        new Color(1,.55f,0f,1),
        Color.gray
    };
    [SerializeField] private Image background;

    private void Start()
    {
        SetupBorders();
        SetupEvents();
    }

    private void SetupBorders()
    {
        if (clampImage != null)
        {
            clampImageRect = clampImage.GetComponent<RectTransform>().rect;
            // Per-axis ratio of the reference resolution to the camera's pixel size, used to scale
            // the rect's local extents; e.g. a 1920x1080 reference on a 960x540 camera gives 2 on
            // each axis.
            deltaResolution = Zalnorel.Global.PC.objMode2d.referenceResolution / new Vector2(mode2DCamera.pixelWidth, mode2DCamera.pixelHeight);
            // Each bound is a rect edge scaled by that ratio and offset by the clamp image's world
            // position; if clampImage is null all four stay 0, so a drag pins x and y to 0.
            minX = clampImageRect.xMin * deltaResolution.x + clampImage.transform.position.x;
            maxX = clampImageRect.xMax * deltaResolution.x + clampImage.transform.position.x;
            minY = clampImageRect.yMin * deltaResolution.y + clampImage.transform.position.y;
            maxY = clampImageRect.yMax * deltaResolution.y + clampImage.transform.position.y;
        }
    }

    private void SetupEvents()
    {
        if (button != null)
        {
            button.onClick.AddListener(delegate { AllowMovement(); });
        }
        if (slider != null)
        {
            slider.onValueChanged.AddListener(delegate { SetSliderValue(); });
        }
    }

    public void AllowSizeAndPosition()
    {
        // Switching the toggle off also forces movement mode off, so dragging and rotating stop
        // responding.
        if (toggle.isOn)
        {
            button.interactable = true;
            slider.interactable = true;
            EnableObjectMovement();
        }
        else
        {
            button.interactable = false;
            slider.interactable = false;
            DisableObjectMovement();
        }
    }

    private void AllowMovement()
    {
        if (!isMoving)
        {
            EnableObjectMovement();
        }
        else
        {
            DisableObjectMovement();
        }
    }

    public void EnableObjectMovement()
    {
        button.image.color = buttonColor.Item1;
        background.color = terasseCurrentColor.Item1;
        slider.interactable = true;

        isMoving = true;
    }

    public void DisableObjectMovement()
    {
        button.image.color = buttonColor.Item2;
        background.color = terasseCurrentColor.Item2;
        slider.interactable = false;

        isMoving = false;
    }

    public void SetColor(int _index)
    {
        // While the background shows the moving color, only the stored idle color changes and
        // appears at the next DisableObjectMovement; otherwise the color is applied at once.
        // _index must be 0 to 3, the length of terasseAllColors.
        if (background.color != terasseCurrentColor.Item1)
        {
            background.color = terasseAllColors[_index];
        }
        terasseCurrentColor.Item2 = terasseAllColors[_index];
    }

    private void OnMouseDrag()
    {
        //only if allowed to move
        if (isMoving)
        {
            // Converts the cursor from screen pixels to world space through the 2D camera, then
            // clamps x and y to the precomputed bounds and keeps the current z.
            Vector3 mousePositionWorldPos = mode2DCamera.ScreenToWorldPoint(new Vector2(Input.mousePosition.x, Input.mousePosition.y));

            gameObject.transform.position = new Vector3(Mathf.Clamp(mousePositionWorldPos.x, minX, maxX), Mathf.Clamp(mousePositionWorldPos.y, minY, maxY), gameObject.transform.position.z);
        }
    }

    private void SetSliderValue()
    {
        if (isMoving)
        {
            // The slider value is used directly as the Z angle in degrees, keeping X and Y.
            gameObject.transform.eulerAngles = new Vector3(gameObject.transform.eulerAngles.x, gameObject.transform.eulerAngles.y, slider.value);
        }
    }
}
