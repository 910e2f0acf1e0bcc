/*
 * Drives one two-ended measuring arrow on a 2D plan. Drag events that carry this instance's
 * mesureNumber move an end to the mouse. ResetBody then stretches and rotates the body between the
 * ends, and UpdateText turns their distance into metres using the current DP2 scale. Static events
 * subscribed in Awake either rescale the arrow or hide it and clear its toggle. ActivateArrow
 * switches the sprites and the button colour, and sets whether the length can be typed.
 */
using RentaRa.Mode2d.GeoLocation;
using UnityEngine;
using UnityEngine.UI;

public class DP2Mesure : MonoBehaviour
{
    [SerializeField] private int mesureNumber;
    [SerializeField] private GameObject clampImage;
    [SerializeField] private Text arrowText;
    [SerializeField] private InputField arrowInput;
    [SerializeField] private Image leftArrow;
    [SerializeField] private Image rightArrow;
    [SerializeField] private Image arrowBody;
    [SerializeField] private GameObject arrowButton;
    [SerializeField] private Toggle mesureToggle;

    private BoxCollider2D leftArrowCollider;
    private BoxCollider2D rightArrowCollider;
    
    /// <summary>
    /// Item1 colours the arrow button while the arrow is active, and Item2 while it is inactive.
    /// </summary>
    private (Color, Color) buttonColor = (Color.green, new Color(0.38f, 0.38f, 0.48f));

    [SerializeField] private Camera mode2DCamera;

    private bool isActive;
    private float arrowSizeInMeters = 6f;
    /// <summary>
    /// This is the DP2 scale the length is measured against. UpdateText divides by it, and
    /// SwitchArrowStatusByToggle compares it with the current scale to decide whether to rescale.
    /// </summary>
    private float lastScale = 1f;
    /// <summary>
    /// This is one end image's width. It is added to the centre-to-centre distance, so the length
    /// also covers the half of each end that lies beyond its centre.
    /// </summary>
    private float arrowPartsSize;
    /// <summary>
    /// Dragged ends are placed at world z = -22.
    /// </summary>
    private const float arrowOffset = 22f;
    private Vector3 deltaResolution;
    public bool IsActive { get => isActive; set => isActive = value; }

    private Rect clampImageRect;

    private float minX;
    private float maxX;
    private float minY;
    private float maxY;

    private SwitchButtonTextColor textColorController;

    private void Awake() 
    {
        GeoLocationView.OnChangedScaleDP2 += ScaleMesure;
        GeoLocationView.OnUserChangedScaleDP2 += DisableMesureIfScaleChanged;
        LaodPhoto.OnChangePDFImage += DisableMesureIfScaleChanged;
        DragDetectionScript.OnDraggedArrow += ArrowDragged;
        // GeoLocationView.Instance must already exist when this Awake runs.
        lastScale = GeoLocationView.Instance.GetDp2ScaleValue();
        InstatiateArrow();
        CalculateArrowSize();
    }

    private void Start() 
    {
        // A measure that is already toggled on at start redraws its body from the stored end
        // positions and copies the typed length into the label.
        if (mesureToggle != null && mesureToggle.isOn)
        {
            InstatiateArrow();
            ResetBody();
            arrowText.text = arrowInput.text;
        }

        minX = clampImageRect.xMin / 1.5f + clampImage.transform.position.x;
        maxX = clampImageRect.xMax / 1.5f + clampImage.transform.position.x;

        minY = clampImageRect.yMin / 1.5f + clampImage.transform.position.y;
        maxY = clampImageRect.yMax / 2.35f + clampImage.transform.position.y;

        leftArrowCollider = leftArrow.GetComponent<BoxCollider2D>();
        rightArrowCollider = rightArrow.GetComponent<BoxCollider2D>();

        if (arrowButton != null)
        {
            textColorController = arrowButton.GetComponent<SwitchButtonTextColor>();
        }
    }

    public void DisableMesureButton()
    {
        if (arrowButton != null)
        {
            ActivateButton();
        }
    }

    /// <summary>
    /// Any user change of scale hides this measure and turns its toggle off. The scale argument is
    /// ignored.
    /// </summary>
    private void DisableMesureIfScaleChanged(float scale)
    {
        gameObject.SetActive(false);
        if (mesureToggle != null)
        {
            mesureToggle.isOn = false;
        }
    }

    /// <summary>
    /// Only a switch to PDF image 2 hides the measure. Any other number leaves it visible.
    /// </summary>
    private void DisableMesureIfScaleChanged(int pdf)
    {
        if (pdf == 2)
        {
            gameObject.SetActive(false);
            if (mesureToggle != null)
            {
                mesureToggle.isOn = false;
            }
        }
    }

    /// <summary>
    /// The label is copied into the input before redrawing, and UpdateText is not called, so the
    /// shown length is kept rather than recomputed for the new scale.
    /// </summary>
    private void ScaleMesure(float scale)
    {
        lastScale = scale;
        arrowInput.text = arrowText.text;
        InstatiateArrow();
        CalculateArrowSize();
        ResetBody();
    }

    public void SwitchArrowStatusByToggle() 
    {
        if (mesureToggle.isOn) 
        {
            // The arrow is rescaled only if the DP2 scale changed since the last measurement. With
            // an unchanged value it goes straight to activation.
            if (GeoLocationView.Instance.GetDp2ScaleValue() != lastScale)
            {
                ScaleMesure(GeoLocationView.Instance.GetDp2ScaleValue());
            }
            ActivateArrow(true);
        }
        else 
        {
            ActivateArrow(false);
        }
    }

    private void CalculateArrowSize() 
    {
        RectTransform arrowRectTransform = leftArrow.GetComponent<RectTransform>();
        // The left end's width stands in for both ends.
        arrowPartsSize = arrowRectTransform.rect.width;
    }

    private void InstatiateArrow() 
    {
        // Sets only the body width, to the local distance between the ends, and keeps its height.
        // Position and rotation are left to ResetBody.
        arrowBody.rectTransform.sizeDelta = 
            new Vector2(Vector2.Distance(leftArrow.transform.localPosition, 
            rightArrow.transform.localPosition), arrowBody.rectTransform.sizeDelta.y);
    }

    public void SwitchActiveStatus() 
    {
        ActivateArrow(!isActive);
    }

    public void DisableArrowMovement()
    {
        ActivateArrow(false);
    }

    private void ActivateButton() 
    {
        if (arrowButton != null)
        {
            arrowButton.GetComponent<Image>().color = isActive ? buttonColor.Item1 : buttonColor.Item2;
        }
    }

    /// <summary>
    /// Sprites are loaded from Resources on every call. While active, the length field is locked.
    /// After deactivation it unlocks only if the toggle exists and is on.
    /// </summary>
    public void ActivateArrow(bool _isActive) 
    {
        isActive = _isActive;
        ActivateButton();
        if (isActive)
        {
            leftArrow.sprite = Resources.Load<Sprite>("Mode2D/LEFT_arrowImg_ON");
            rightArrow.sprite = Resources.Load<Sprite>("Mode2D/RIGHT_arrowImg_ON");
            arrowBody.sprite = Resources.Load<Sprite>("Mode2D/MeasureBody_Active");
            arrowInput.interactable = false;

            if (textColorController != null)
            {
                textColorController.ChangeButtonStatus(true);
            }
        }
        else 
        {
            leftArrow.sprite = Resources.Load<Sprite>("Mode2D/LEFT_arrowImg_OFF");
            rightArrow.sprite = Resources.Load<Sprite>("Mode2D/RIGHT_arrowImg_OFF");
            arrowBody.sprite = Resources.Load<Sprite>("Mode2D/MeasureBody_OFF");

            if (mesureToggle != null && mesureToggle.isOn)
            {
                arrowInput.interactable = true;
            }

            if (textColorController != null)
            {
                textColorController.ChangeButtonStatus(false);
            }
        }
    }

    public void ArrowDragged(bool isLeft, int mesureNumber)
    {
        // Every drag event reaches all measures, and only the one whose number matches moves an
        // end.
        if (mesureNumber == this.mesureNumber)
        {
            if (isLeft)
            {
                MoveLeftArrow();
            }
            else
            {
                MoveRightArrow();
            }
        }
    }

    public void MoveLeftArrow() 
    {
        if (isActive) 
        {
            // The mouse is converted to world space through the 2D camera, then its z is replaced
            // so the end sits at -arrowOffset.
            Vector3 newPosition = mode2DCamera.ScreenToWorldPoint(new Vector2(Input.mousePosition.x, Input.mousePosition.y));

            leftArrow.transform.position = new Vector3(newPosition.x, newPosition.y, -arrowOffset);

            ResetBody();
            UpdateText();
        }


    }

    public void MoveRightArrow() 
    {
        if (isActive) 
        {
            Vector3 newPosition = mode2DCamera.ScreenToWorldPoint(new Vector2(Input.mousePosition.x, Input.mousePosition.y));

            rightArrow.transform.position = new Vector3(newPosition.x, newPosition.y, -arrowOffset);

            ResetBody();
            UpdateText();
        }
    }

    private void ResetBody() 
    {
        // The angle comes from the end-to-end direction. Ends at (0,0) and (1,1) give 45 degrees,
        // and ends that coincide give 0. The body then sits at the midpoint.
        Vector3 dir = rightArrow.transform.position - leftArrow.transform.position;
        dir.Normalize();

        arrowBody.transform.rotation = Quaternion.Euler(0.0f, 0.0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
        arrowBody.transform.position = (leftArrow.transform.position + rightArrow.transform.position) / 2;
        arrowBody.rectTransform.sizeDelta =
            new Vector2(Vector2.Distance(leftArrow.transform.localPosition,
            rightArrow.transform.localPosition), arrowBody.rectTransform.sizeDelta.y);

        // Both ends take the body's rotation so they stay aligned with the line.
        rightArrow.transform.rotation = arrowBody.transform.rotation;
        leftArrow.transform.rotation = arrowBody.transform.rotation;
    }

    public void ResetLoadedArrow() 
    {
        InstatiateArrow();
        ResetBody();
        arrowText.text = arrowInput.text;
    }

    private void UpdateText() 
    {
        // The length is (local distance + end width) × 0.99 / lastScale, rounded to one decimal.
        // For example, a distance of 100, a width of 20 and a scale of 35 give 118.8 / 35 ≈ 3.39,
        // shown as "3.4 m".
        arrowSizeInMeters = (float)System.Math.Round((Vector2.Distance(leftArrow.transform.localPosition, rightArrow.transform.localPosition) + arrowPartsSize) * .99 / lastScale, 1);
        arrowText.text = arrowSizeInMeters.ToString() + " m";
        arrowInput.text = arrowText.text;
    }

    public void ChangeTextFromInput() 
    {
        // " m" is appended unless an "m" appears anywhere in the text. So "5" becomes "5 m", while
        // "5m" stays as typed.
        if (!arrowInput.text.Contains("m")) 
        {
            arrowInput.text += " m";
        }
        arrowText.text = arrowInput.text;
    }

    private void OnDisable()
    {
        // Deactivating here means the arrow is inactive whenever it is enabled again.
        DisableArrowMovement();
    }

    private void OnDestroy() 
    {
        // Unsubscribes from the same four static events as Awake, so none of them calls into a
        // destroyed measure.
        GeoLocationView.OnChangedScaleDP2 -= ScaleMesure;
        GeoLocationView.OnUserChangedScaleDP2 -= DisableMesureIfScaleChanged;
        LaodPhoto.OnChangePDFImage -= DisableMesureIfScaleChanged;
        DragDetectionScript.OnDraggedArrow -= ArrowDragged;
    }
}
