/*
 * Zooms the map image with the mouse wheel and pans it by left-drag while the cursor is over it,
 * keeping the zoomed image covering the area it occupied at start. Start records that area once as
 * four limits. Wheel input changes uvValue, ScalePDF turns it into a scale, and both ScalePDF and
 * DragPDF end with KeepPdfInLimits.
 */
using UnityEngine;
using UI = UnityEngine.UI;

using static Zalnorel.Global.PC;

public class MapZoom : MonoBehaviour
{
    private enum PdfLimits { left, right, top, bottom }
    [SerializeField] Tab_DP1 tabDP1;
	[SerializeField] Tab_DP2 tabDP2;

	UI.RawImage pdfImage;
    bool mousePressed;

    Vector3 startMousePosition;
    Vector3 startPdfPosition;

    float _pdfWidth;
    float _pdfHeight;

    float[] pdfLimits;
    (MapObjectsCarrier forSituation, MapObjectsCarrier forMasse) poolCarrier;
    float uvValue = 1f;
    // Start is called before the first frame update
    void Start()
    {
        pdfImage = GetComponent<UI.RawImage>();
        // The serialized tab references are replaced here by the ones held by objMode2d.
        tabDP1 = objMode2d.tabSituation;
		tabDP2 = objMode2d.tabMasse;
		poolCarrier.forMasse = tabDP2.Get2DPool().GetComponent<MapObjectsCarrier>();

		startPdfPosition = pdfImage.transform.localPosition;

        _pdfWidth = pdfImage.rectTransform.rect.width;
        _pdfHeight = pdfImage.rectTransform.rect.height;

        // Order is left, right, top, bottom, matching PdfLimits and the indices used in
        // KeepPdfInLimits.
        pdfLimits = new float[4]
        {startPdfPosition.x - _pdfWidth/2,
        startPdfPosition.x + _pdfWidth/2,
		startPdfPosition.y + _pdfHeight/2,
        startPdfPosition.y - _pdfHeight/2};
	}
    Vector3 GetMousePos()
    {
        return (Input.mousePosition + new Vector3(-(Screen.width / 2), -(Screen.height / 2))) - pdfImage.transform.localPosition;
    }

    void TrackTheMouseWheel()
    {
        
        float mouseScroll = Input.GetAxis("Mouse ScrollWheel");
        if(mouseScroll != 0)
        {
            // Each wheel step moves uvValue by 0.05 between about 0.1 and 1, so the scale 2 -
            // uvValue ranges from 1 to about 1.9.
            if(mouseScroll > 0 && uvValue > 0.1f)
            {
                uvValue -= .05f;
            }
            if(mouseScroll < 0 && uvValue < 1)
            {
                uvValue = Mathf.Min(uvValue + .05f, 1f);
            }
            ScalePDF();
        }
    }

	void ScalePDF()
    {
        // When the new scale is smaller than the current one, the image is moved back to its start
        // position before it shrinks.
        if(2 - uvValue < pdfImage.transform.localScale.x)
        {
            pdfImage.transform.localPosition = startPdfPosition;
        }
        pdfImage.transform.localScale = new Vector3(2 - uvValue, 2 - uvValue, 2 - uvValue);
        KeepPdfInLimits();
    }

    void KeepPdfInLimits()
    {
        Vector3 pos = pdfImage.transform.localPosition;
        float scale = pdfImage.transform.localScale.x;

        float pdfLeft = pos.x - (_pdfWidth * scale) / 2;
        float pdfRight = pos.x + (_pdfWidth * scale) / 2;

        float pdfTop = pos.y + (_pdfHeight * scale) / 2;
        float pdfBottom = pos.y - (_pdfHeight * scale) / 2;

        // Each branch moves one edge 1 unit past its limit and recurses until no edge lies inside
        // the limits; e.g. width 800, scale 1.5, start x 0: at x 250 the left edge is 250 - 600 =
        // -350 > -400, so x becomes -400 + 600 - 1 = 199.
        if (pdfLeft > pdfLimits[0])
        {
            pdfImage.transform.localPosition = new Vector3(pdfLimits[0] + (_pdfWidth * scale) / 2 - 1, pos.y);
            KeepPdfInLimits();
        }
        else if (pdfRight < pdfLimits[1])
        {
            pdfImage.transform.localPosition = new Vector3(pdfLimits[1] - (_pdfWidth * scale) / 2 + 1, pos.y);
            KeepPdfInLimits();
        }
        else if (pdfTop < pdfLimits[2])
        {
            pdfImage.transform.localPosition = new Vector3(pos.x, pdfLimits[2] - (_pdfHeight * scale) / 2 + 1);
            KeepPdfInLimits();
        }
        else if (pdfBottom > pdfLimits[3])
        {
            pdfImage.transform.localPosition = new Vector3(pos.x, pdfLimits[3] + (_pdfHeight * scale) / 2 - 1);
            KeepPdfInLimits();
        }
    }

    void DragPDF()
    {
        // Panning is allowed only while zoomed in beyond scale 1.
        if (pdfImage.transform.localScale.x <= 1) return;
        pdfImage.transform.localPosition += GetMousePos() - startMousePosition;
        KeepPdfInLimits();
    }

    bool CursorIsOverThePDF()
	{
        Vector2 mousePos = GetMousePos();
		// Tests against the unscaled rect centred on the image's position.
		if (mousePos.x > -pdfImage.rectTransform.rect.width / 2 && mousePos.x < pdfImage.rectTransform.rect.width / 2 &&
			mousePos.y > -pdfImage.rectTransform.rect.height / 2 && mousePos.y < pdfImage.rectTransform.rect.height / 2)
			return true;
		return false;

	}

    // Update is called once per frame
    void Update()
    {
        // A release outside the image also ends the drag.
        if (Input.GetMouseButtonUp(0))
        {
            mousePressed = false;
        }
        if (CursorIsOverThePDF())
        {
            TrackTheMouseWheel();
            if (Input.GetMouseButtonDown(0))
            {
                startMousePosition = GetMousePos();
                mousePressed = true;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                mousePressed = false;
            }
            if (mousePressed)
            {
                DragPDF();
            }
        }
    }
}
