/*
 * A measurement arrow: two arrow heads dragged by MoveArrow within limits computed in Start, an
 * arrow body whose offsets follow the heads, and a text showing the length in metres. The limits
 * are the clamp image's rect, scaled by the reference resolution over the camera's pixel size and
 * shifted by the image's world position.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewMesureScript : MonoBehaviour
{
    [SerializeField] private Text mesureText = null;
    [SerializeField] private InputField inputText = null;
    [SerializeField] private Image leftArrow = null;
    [SerializeField] private Image rightArrow = null;
    [SerializeField] private GameObject arrowBody = null;
    [SerializeField] private GameObject clampImage = null;

    private Rect clampImageRect;
    private Vector2 deltaResolution;

    [SerializeField] private Camera mode2DCamera = null;

    private float minX, maxX, minY, maxY;

    // Start is called before the first frame update
    private void Start()
    {
        if (clampImage != null)
        {
            clampImageRect = clampImage.GetComponent<RectTransform>().rect;
            deltaResolution = Zalnorel.Global.PC.objMode2d.referenceResolution / new Vector2(mode2DCamera.pixelWidth, mode2DCamera.pixelHeight);
            // With a reference width of 1920 and a camera 960 px wide, the scale is 2, so a rect
            // xMin of -100 gives a limit of -200 plus the image's x.
            minX = clampImageRect.xMin * deltaResolution.x + clampImage.transform.position.x;
            maxX = clampImageRect.xMax * deltaResolution.x + clampImage.transform.position.x;
            minY = clampImageRect.yMin * deltaResolution.y + clampImage.transform.position.y;
            maxY = clampImageRect.yMax * deltaResolution.y + clampImage.transform.position.y;
        }
    }

    public void SetTextValue(float _value)
    {
        // For example, 3 is shown as "3 m".
        mesureText.text = _value.ToString() + " m";
    }

    public void UpdateMesureText()
    {
        // Any "m" anywhere counts as a unit. "12" becomes "12 m" in both fields, and "12 m" is
        // copied unchanged.
        if (!inputText.text.Contains("m"))
        {
            mesureText.text = inputText.text + " m";
            inputText.text = mesureText.text;
        }
        else
        {
            mesureText.text = inputText.text;
        }
    }

    public void MoveArrow(string pushedArrow)
    {
        Vector3 worldPosition = mode2DCamera.ScreenToWorldPoint(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
        RectTransform arrowBodyRect = arrowBody.GetComponent<RectTransform>();
        // LEFT and RIGHT move a head horizontally, while DOWN and UP move the left and right heads
        // vertically. Any other string does nothing. The body edge sits 10 units in from the moved
        // head's offset.
        if (pushedArrow == "LEFT")
        {
            leftArrow.transform.position = new Vector3(Mathf.Clamp(worldPosition.x, minX, maxX), leftArrow.transform.position.y, -3);
            arrowBodyRect.offsetMin = new Vector2(leftArrow.transform.GetComponent<RectTransform>().offsetMin.x + 10, arrowBodyRect.offsetMin.y);
        }
        else if (pushedArrow == "RIGHT")
        {
            rightArrow.transform.position = new Vector3(Mathf.Clamp(worldPosition.x, minX, maxX), rightArrow.transform.position.y, -3);
            arrowBodyRect.offsetMax = new Vector2(rightArrow.transform.GetComponent<RectTransform>().offsetMax.x - 10, arrowBodyRect.offsetMax.y);
        }
        else if (pushedArrow == "DOWN")
        {
            leftArrow.transform.position = new Vector3(leftArrow.transform.position.x, Mathf.Clamp(worldPosition.y, minY, maxY), -3);
            arrowBodyRect.offsetMin = new Vector2(leftArrow.transform.GetComponent<RectTransform>().offsetMin.x + 10, arrowBodyRect.offsetMin.y);
        }
        else if (pushedArrow == "UP")
        {
            rightArrow.transform.position = new Vector3(rightArrow.transform.position.x, Mathf.Clamp(worldPosition.y, minY, maxY), -3);
            arrowBodyRect.offsetMax = new Vector2(rightArrow.transform.GetComponent<RectTransform>().offsetMax.x - 10, arrowBodyRect.offsetMax.y);
        }
    }

    public void SetMesureLength(float _length)
    {
        RectTransform rect = GetComponent<RectTransform>();
        // The width is the length minus half the height, with the height unchanged. A length of
        // 200 and a height of 40 give a width of 180.
        rect.sizeDelta = new Vector2((_length - (rect.rect.height / 2)), rect.rect.height);
    }
}
