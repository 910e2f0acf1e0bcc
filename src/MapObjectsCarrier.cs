/*
 * Lets an object placed on the map image be rotated with a 2D slider and dragged by the mouse
 * while it is marked relocatable, then clamps it back inside the map's rectangle. MousePos maps
 * the screen cursor into the parent image's local space. A drag is measured from the object and
 * cursor positions captured on each left mouse press.
 */
using UnityEngine;
using UI = UnityEngine.UI;
using static Zalnorel.Global.PC;

public class MapObjectsCarrier : MonoBehaviour
{
	[SerializeField] Slider_2D slider;
	[SerializeField] bool itIsPool;

	UI.RawImage pdfImage;
	Vector3 deltaResolution;

	Vector3 pdfPos;
	Rect pdfRect;

	Vector3 startObjectPoint;
	Vector3 startCursorPoint;
	bool relocatable;
	[HideInInspector] public bool startMoving;

	// Start is called before the first frame update
	void Start()
	{
		deltaResolution = objMode2d.referenceResolution / new Vector2(Screen.width, Screen.height);
		pdfImage = transform.parent.GetComponent<UI.RawImage>();
		pdfRect = pdfImage.rectTransform.rect;
		pdfPos = transform.parent.localPosition;
		// Names starting with "bool" are also treated as pools, which changes the rotation axes in
		// SetRotation.
		itIsPool |= name.StartsWith("bool");
	}

	public void SetSlider(Slider_2D _slider)
	{
		slider = _slider;
	}

	public void RefreshDraggingData()
	{
		startObjectPoint = transform.localPosition;
		startCursorPoint = MousePos();
	}

	void ReturnPoolToTheMapIfItIsOutOfMap()
	{
		float pdfH = pdfRect.height / 2;
		float pdfW = pdfRect.width / 2;

		float pdfHm = -pdfRect.height / 2;
		float pdfWm = -pdfRect.width / 2;

		// Only one edge is corrected per call, moving the object 1 unit inside it; e.g. with a
		// rect width of 800, x = 410 becomes 399. The new vectors have z = 0.
		if (transform.localPosition.x <= pdfWm)
		{
			transform.localPosition = new Vector3(pdfWm + 1, transform.localPosition.y);
		}
		else if (transform.localPosition.x >= pdfW)
		{
			transform.localPosition = new Vector3(pdfW - 1, transform.localPosition.y);
		}
		else if (transform.localPosition.y <= pdfHm)
		{
			transform.localPosition = new Vector3(transform.localPosition.x, pdfHm + 1);
		}
		else if (transform.localPosition.y >= pdfH)
		{
			transform.localPosition = new Vector3(transform.localPosition.x, pdfH - 1);

		}
	}

	bool MouseOnTheMap()
	{
		Vector2 mp = MousePos();
		return (mp.x > -pdfRect.width / 2 &&
				mp.x < pdfRect.width / 2 &&
				mp.y > -pdfRect.height / 2 &&
				mp.y < pdfRect.height / 2);
	}

	Vector3 MousePos()
	{
		// Example: on a 1920x1080 screen with the parent at the origin and scale 2, a cursor at
		// (1160, 540) maps to (200, 0) / 2 = (100, 0).
		return (Input.mousePosition + new Vector3(-(Screen.width / 2), -(Screen.height / 2)) - transform.parent.localPosition) / pdfImage.transform.localScale.x;
	}

	void DragObject()
	{
		if (MouseOnTheMap())
			transform.localPosition = startObjectPoint + (MousePos() - startCursorPoint);
		ReturnPoolToTheMapIfItIsOutOfMap();
	}

	public void MakeRelocatable(bool _doIt)
	{
		relocatable = _doIt;
	}

	public bool ChectRalocatibility()
	{
		return relocatable;
	}

	void SetRotation(float _value)
	{
		transform.rotation = (itIsPool)
			? Quaternion.Euler(90 - _value, -90, -90)
			: Quaternion.Euler(0, 0, -_value);
	}
	// Update is called once per frame
	void Update()
	{
		// The anchor is refreshed on every press, before startMoving is set below, so a drag
		// starts from the press point.
		if (Input.GetMouseButtonDown(0))
			RefreshDraggingData();
		if (slider)
			if (PC.In.Click1Hold())
			{
				slider.MarkObjectAsActivated(relocatable);
				SetRotation(slider.Value);
			}
		if (relocatable)
			if (PC.In.Click1Down())
				if (MouseOnTheMap())
					startMoving = true;

		if (PC.In.Click1Up())
			startMoving = false;

		if (startMoving)
			DragObject();
	}
}
