/*
 * Draws a two-headed measuring arrow over the map image whose heads can be dragged while it is
 * activated, showing its length followed by " m" in a label and an input field. Sizes derive from
 * the screen height. The length is stored twice: bodyLengthFixed unscaled, and bodyLength
 * multiplied by the dropdown scale. UploadhArrow rebuilds the arrow at Start and on
 * Tab_DP2.OnReloadArrows. The SetCursorOver methods pick the head to drag, and Update then runs
 * MoveArrow until release.
 */
using UnityEngine;
using UnityEngine.UI;
using static RentaRa.Mode2d.GeoLocation.GeoLocationView;

public class Mesure : MonoBehaviour
{
	[SerializeField] Text arrowText;
	[SerializeField] InputField textField;
	[SerializeField] Image leftArrow;
	[SerializeField] Image rightArrow;
	[SerializeField] Image arrowBody;
	[SerializeField] GameObject button;
	(bool left, bool right) arrowPushed = (false, false);
	(Color activated, Color unactivated) buttonColor = (Color.green, new Color(0.38f, 0.38f, 0.48f));
	Vector2 pdfSize;
	float arrowSide = 4f;
	float dropdownScale;
    Tab_DP2 tabMasse;
    public bool activated;
    Vector3 rightArrowPos = Vector3.zero;
    Vector3 leftArrowPos = Vector3.zero;

	[HideInInspector] public float bodyLengthFixed;
	[HideInInspector] public float bodyLength;

	private void Awake()
	{
        // Subscriptions are made in Awake and removed in OnDestroy, so scale events can arrive
        // before Start has run UploadhArrow.
        OnChangedScaleDP2 += ChangeDropdownScale;
        Tab_DP2.OnReloadArrows += UploadhArrow;
    }

    void UploadhArrow()
    {
        dropdownScale = Instance.GetDp2ScaleValue();

        // Defaults fill only lengths that are still zero: 4% of the screen height, e.g. 43.2 for a
        // height of 1080, with bodyLength also multiplied by the scale.
        if (Mathf.Approximately(0f, bodyLengthFixed))
            bodyLengthFixed = Screen.currentResolution.height / 100f * 4f;
        if (Mathf.Approximately(0f, bodyLength))
            bodyLength = Screen.currentResolution.height / 100f * 4f * dropdownScale;

		tabMasse = Zalnorel.Global.PC.objMode2d.tabMasse;

		// Arrow heads are square, with a side of 1% of the screen height, which also sets the font
		// size and the body's thickness.
		arrowSide = Screen.currentResolution.height / 100f;
        Debug.Log(bodyLengthFixed);
        leftArrow.rectTransform.sizeDelta = new Vector2(arrowSide, arrowSide);
        rightArrow.rectTransform.sizeDelta = leftArrow.rectTransform.rect.size;
        arrowBody.rectTransform.sizeDelta = new Vector2(bodyLength, arrowSide);

        arrowText.fontSize = (int)arrowSide;
        RefreshArrowText();

        pdfSize = tabMasse.GetPdf().rectTransform.rect.size;
		Debug.Log("Upload");
	}

    // Start is called before the first frame update
    void Start()
    {
        UploadhArrow();
    }

	void DisableArrow()
	{
		gameObject.SetActive(false);
	}

	public bool CheckStatus()
	{
		return activated;
	}
    public void Activate(bool _activate)
    {
        activated = _activate;
        button.GetComponent<Image>().color = (_activate) ? buttonColor.activated : buttonColor.unactivated;
        button.GetComponentInChildren<Text>().color = (_activate) ? Color.black : Color.white;
        if (activated)
        {
            leftArrow.sprite = Resources.Load<Sprite>("Mode2D/LEFT_arrowImg_ON");
            rightArrow.sprite = Resources.Load<Sprite>("Mode2D/RIGHT_arrowImg_ON");
            arrowBody.sprite = Resources.Load<Sprite>("Mode2D/MeasureBody_Active");
        }
        else
        {
            leftArrow.sprite = Resources.Load<Sprite>("Mode2D/LEFT_arrowImg_OFF");
            rightArrow.sprite = Resources.Load<Sprite>("Mode2D/RIGHT_arrowImg_OFF");
            arrowBody.sprite = Resources.Load<Sprite>("Mode2D/MeasureBody_OFF");
        }
    }

    void ChangeDropdownScale(float scale)
    {
        dropdownScale = scale;
        RefreshArrow();
		Debug.Log("Changed scale 1");
    }

    void RefreshArrow()
    {
        // Only the stored length changes; the body's size is applied the next time UploadhArrow or
        // MoveArrow runs.
        bodyLength = bodyLengthFixed * dropdownScale;
    }

    bool MouseOnPDF()
    {
        return MousePos().x > -pdfSize.x / 2 &&
                MousePos().x < pdfSize.x / 2 &&
                MousePos().y > -pdfSize.y / 2 &&
                MousePos().y < pdfSize.y / 2;
    }

    Vector3 MousePos()
    {
        return (Input.mousePosition + new Vector3(-(Screen.width / 2), -(Screen.height / 2))) - tabMasse.GetPdf().transform.localPosition;
    }

    void RefreshArrowText()
    {
		// The shown value adds one head's side to the unscaled length; e.g. 43.2 + 10.8 = 54,
		// shown as "54 m".
		float arrowTextValue = (float)System.Math.Round(bodyLengthFixed + arrowSide, 1);
		arrowText.text = arrowTextValue.ToString();
        if (!arrowText.text.Contains(" m"))
		{
			arrowText.text += " m";
			textField.text = arrowText.text;
        }
        else
        {
            textField.text = arrowText.text;
        }
        Debug.Log("Refresh");
    }

    void MoveArrow()
    {
        if (!MouseOnPDF())
            return;

        Vector3 movPos = MousePos();
        Vector3 vect = Vector3.one;
        float angle = 0f;

        // Dragging one head keeps the other fixed: the body is centred between them and stretched
        // to their distance. The left head points the other way, hence the -180; e.g. with the
        // right head at (0, 0) and the cursor at (-100, 0), the angle is 180 - 180 = 0 and the
        // length is 100.
        if (arrowPushed.left)
        {
            vect = movPos - rightArrowPos;
            vect.Normalize();
            arrowBody.transform.localPosition = (movPos + rightArrowPos) / 2;
            bodyLength = Vector2.Distance(movPos, rightArrowPos);
            angle = Mathf.Atan2(vect.y, vect.x) * Mathf.Rad2Deg - 180;
        }
        else if (arrowPushed.right)
        {
            vect = movPos - leftArrowPos;
            vect.Normalize();
            arrowBody.transform.localPosition = (movPos + leftArrowPos) / 2;
            bodyLength = Vector2.Distance(movPos, leftArrowPos);
            angle = Mathf.Atan2(vect.y, vect.x) * Mathf.Rad2Deg;
        }
        arrowBody.transform.rotation = Quaternion.Euler(0, 0, angle);
        arrowBody.rectTransform.sizeDelta = new Vector2(bodyLength, arrowSide);
        // Converts back to the unscaled length, so the shown text does not depend on the scale.
        bodyLengthFixed = bodyLength / dropdownScale;
        RefreshArrowText();

    }

    public void SetCursorOverLeftArrow()
    {
        leftArrowPos = MousePos();
        // The fixed head is placed bodyLength away from the cursor, along the line through the
        // body's centre.
        rightArrowPos = leftArrowPos + (arrowBody.transform.localPosition - leftArrowPos).normalized * bodyLength;
        arrowPushed.right = false;
        arrowPushed.left = true;
    }

    public void SetCursorOverRightArrow()
    {
        rightArrowPos = MousePos();
        leftArrowPos = rightArrowPos + (arrowBody.transform.localPosition - rightArrowPos).normalized * bodyLength;
        arrowPushed.right = true;
        arrowPushed.left = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (activated)
            if (Input.GetMouseButtonUp(0))
            {
                arrowPushed.left = arrowPushed.right = false;
            }
            else if (arrowPushed.left || arrowPushed.right)
            {
                MoveArrow();
            }
    }

    private void OnDestroy()
    {
        OnChangedScaleDP2 -= ChangeDropdownScale;
        Tab_DP2.OnReloadArrows -= UploadhArrow;
    }
}
