/*
 * Instantiates shapes, view markers, measuring arrows and text boxes under a separate parent for
 * each kind, and keeps their GameObjects in a list for bulk clearing. SpawnShape places most kinds
 * at the cursor in their parent's local space. Free-form and line shapes instead get their first
 * point at the mouse. Colour, with alpha forced to 0.7, is applied to the kinds that take one, and
 * selection can be requested for the next frame. Destroyed shapes leave null entries until
 * RefreshShapesList drops them.
 */
using System.Collections.Generic;
using Dreamteck.Splines;
using UnityEngine;

namespace RentaRa.Mode2d
{
public class PdfInnerRect : MonoBehaviour
{
    [SerializeField]
    public RectTransform rectTransform;
    [SerializeField]
    public Transform shapesSpawnParent; 
    [SerializeField]
    public Transform arrowsSpawnParent; 
    [SerializeField]
    public Transform pointOfViewSpawnParent; 
    [SerializeField]
    public Transform textSpawnParent;

    [Space]
    [SerializeField]
    private RectTransform mapHolder;
    
    [Header("Shapes prefabs")]
    [SerializeField]
    private FreeFormShape freeFormShapePrefab;
    [SerializeField]
    private StandardShape rectangleShape;
    [SerializeField]
    private StandardShape circleShape;
    [SerializeField]
    private LineShape lineShape;

    [Space]
    [SerializeField]
    private PointOfViewObject pointOfViewPrefab;
    [SerializeField]
    private MeasureArrowShape measureArrowShapePrefab;
    [SerializeField]
    private ReSizableInputTextRect reSizableInputTextRectPrefab;
    
    /// <summary>
    /// Set in Start from the parent Canvas and used to convert the mouse position into each
    /// parent's local space.
    /// </summary>
    private Camera mode2DCamera;
    
    /// <summary>
    /// Every GameObject created by SpawnShape, including ones since destroyed elsewhere.
    /// </summary>
    private List<GameObject> _spawnedShapes = new List<GameObject>();
    public RectTransform RectTransform => rectTransform;

    private void Start()
    {
        mode2DCamera = GetComponentInParent<Canvas>().worldCamera;
    }

    #region Shape Functions

    //Spawn Shapes
    public ShapeDP SpawnShape(ShapeType shapeType, Color shapeColor, Vector3 objectPos, bool selectObject = true)
    {
        // Any alpha the caller passes is replaced; Color is a struct, so the caller's value is
        // unchanged.
        shapeColor.a = 0.7f;
        switch (shapeType)
        {
            case ShapeType.FreeForm:
                var freeFormObject = Instantiate(freeFormShapePrefab, shapesSpawnParent);
                freeFormObject.SetColor(shapeColor);
                _spawnedShapes.Add(freeFormObject.gameObject);
                var freeFormCsObject = freeFormObject.GetComponent<FreeFormShape>();
                // Free-form shapes start from a first point at the mouse, and their lines are
                // clipped to mapHolder.
                freeFormCsObject.AddPointToMousePos(Input.mousePosition);
                freeFormCsObject.lineRendererUIMaskClipper.uiMaskRectTransform = mapHolder;
                // Selection is handed to Tab_DP2 to run a frame later. It is skipped when
                // selectObject is false or no instance exists.
                if (Tab_DP2.Instance && selectObject)
                {
                    Tab_DP2.Instance.WaitFrameToSelectShape(shapeType, freeFormObject, false);
                }
                return freeFormObject;
            case ShapeType.Rectangle:
                var rectangleObject = Instantiate(rectangleShape, shapesSpawnParent);
                var rectangleRect = rectangleObject.GetComponent<RectTransform>();
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectangleRect.parent as RectTransform, Input.mousePosition, mode2DCamera, out Vector2 localPointRect);
                rectangleRect.localPosition = (Vector3)localPointRect;
                rectangleObject.SetColor(shapeColor);
                _spawnedShapes.Add(rectangleObject.gameObject);
                if (Tab_DP2.Instance && selectObject)
                {
                    Tab_DP2.Instance.WaitFrameToSelectShape(shapeType, rectangleObject,true);
                }

                return rectangleObject;
            case ShapeType.Circle:
                var circleObject = Instantiate(circleShape, shapesSpawnParent);
                var circleRect = circleObject.GetComponent<RectTransform>();
                RectTransformUtility.ScreenPointToLocalPointInRectangle(circleRect.parent as RectTransform, Input.mousePosition, mode2DCamera, out Vector2 localPointCircle);
                circleRect.localPosition = (Vector3)localPointCircle;
                circleObject.SetColor(shapeColor);
                _spawnedShapes.Add(circleObject.gameObject);
                if (Tab_DP2.Instance && selectObject)
                {
                    Tab_DP2.Instance.WaitFrameToSelectShape(shapeType, circleObject,true);
                }

                return circleObject;
            // A line gets a first point and a clip rect like a free-form shape, but it is never
            // handed on for selection, whatever selectObject says.
            case ShapeType.Line:
                var lineObject = Instantiate(lineShape, shapesSpawnParent);
                lineObject.SetColor(shapeColor);
                var lineCsObject = lineObject.GetComponent<LineShape>();
                lineCsObject.AddPointToMousePos(Input.mousePosition);
                lineCsObject.lineRendererUIMaskClipper.uiMaskRectTransform = mapHolder;
                _spawnedShapes.Add(lineObject.gameObject);
                return lineObject;
            case ShapeType.PointOfView:
                var povObject = Instantiate(pointOfViewPrefab, pointOfViewSpawnParent);
                var povRect = povObject.GetComponent<RectTransform>();
                RectTransformUtility.ScreenPointToLocalPointInRectangle(povRect.parent as RectTransform, Input.mousePosition, mode2DCamera, out Vector2 localPointPov);
                povObject.SetColor(shapeColor);
                povRect.localPosition = (Vector3)localPointPov;
                _spawnedShapes.Add(povObject.gameObject);
                // Point-of-view markers are selected through the DpShapeSpawner found in the
                // parents, not through Tab_DP2.
                if (selectObject)
                {
                    GetComponentInParent<DpShapeSpawner>().WaitFrameToSelectShape(ShapeType.PointOfView, povObject, true);
                }
                return povObject;
            case ShapeType.MeasureArrow:
                var arrowObject = Instantiate(measureArrowShapePrefab, arrowsSpawnParent);
                var arrowRect = arrowObject.GetComponent<RectTransform>();
                RectTransformUtility.ScreenPointToLocalPointInRectangle(arrowRect.parent as RectTransform, Input.mousePosition, mode2DCamera, out Vector2 localPointArrow);
                arrowRect.localPosition = (Vector3)localPointArrow;
                // The arrow starts in add mode, so its right head follows the cursor until the
                // next click inside its parent.
                arrowObject.EnableAddMode();
                _spawnedShapes.Add(arrowObject.gameObject);
                if (Tab_DP2.Instance && selectObject)
                {
                    Tab_DP2.Instance.WaitFrameToSelectShape(ShapeType.MeasureArrow, arrowObject, false);
                }
                return arrowObject;
            case ShapeType.Text:
                var textSelObject = Instantiate(reSizableInputTextRectPrefab, textSpawnParent);
                var textSelRect = textSelObject.GetComponent<RectTransform>();
                RectTransformUtility.ScreenPointToLocalPointInRectangle(textSelRect.parent as RectTransform, Input.mousePosition, mode2DCamera, out Vector2 localPointtextSel);
                textSelRect.localPosition = (Vector3)localPointtextSel;
                _spawnedShapes.Add(textSelObject.gameObject);
                if (Tab_DP2.Instance && selectObject)
                {
                    Tab_DP2.Instance.WaitFrameToSelectShape(ShapeType.Text, textSelObject,true);
                }
                return textSelObject;
            // Unhandled kinds create nothing and add nothing to the list.
            default:
                return null;
        }
    }

    public void RefreshShapesList()
    {
        // Destroyed Unity objects compare equal to null, so this removes shapes that were deleted
        // elsewhere.
        _spawnedShapes.RemoveAll(item => item == null);
    }

    public void ClearShapesList()
    {
        // Already-destroyed entries are skipped before the list is emptied.
        foreach (var go in _spawnedShapes)
        {
            if (go != null)
            {
                Destroy(go);
            }
        }
        _spawnedShapes.Clear();
    }
    #endregion
}
}
