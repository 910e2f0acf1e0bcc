/*
 * Writes a drawing page's pool placement, floating texts, circles, rectangles, lines, free forms,
 * compass, point-of-view markers, measuring arrows, bottom text and custom background image into
 * DataContainer, and reads them back. Save splits the tab's shapes by shapeType and turns each
 * vector into a 12-byte array. Load restores the pool and background image in the same frame and
 * spawns texts and shapes one frame later through WaitFrameToLoad. The last pool position,
 * rotation and toggle are cached for GetPoolObjDP2, and Clear resets them.
 */
using RentaRa.Mode2d;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SaveLoadDP2 : MonoBehaviour, ISaveLoadInterface
{
    [SerializeField]
    private Tab_DP2 tabDP2;
    [SerializeField]
    private Slider poolSlider;

    [SerializeField]
    private Transform poolTransform;

    /// <summary>
    /// Cached pool values: Awake sets (0, 0, -2), (90, -90, 90) and false; Load replaces them with
    /// saved values; Clear sets (0, 0, -2), a zero rotation and false.
    /// </summary>
    private Vector3 posContainer;
    private Vector3 rotContainer;
    private bool isToggleOn = false;

    public static event Action<Vector3, Vector3, bool> OnLoadedPoolDP2;
    public static event Action OnLoadMesures;

    /// <summary>
    /// Returns the cached values, not the live transform, so it reflects the last Awake, Load or
    /// Clear rather than later moves.
    /// </summary>
    public (Vector3, Vector3, bool) GetPoolObjDP2() => (posContainer, rotContainer, isToggleOn);

    private void Awake()
    {
        posContainer = new Vector3(0, 0, -2);
        rotContainer = new Vector3(90, -90, 90);
        isToggleOn = false;
    }



    public void Save()
    {
        // Both arrays stay all zero when the tab returns no pool, so a zero position and rotation
        // are saved.
        byte[] posBytes = new byte[12];
        byte[] rotBytes = new byte[12];


        // The serialized reference is replaced by the tab's current pool on every Save.
        poolTransform = tabDP2.Get2DPool();



        if (poolTransform != null)
        {
            posBytes = FormatVector3ToBytes(poolTransform.localPosition);

            // Position is local, but rotation is taken from the world rotation's Euler angles, in
            // degrees from 0 to 360.
            var rot = poolTransform.rotation;

            rotBytes = FormatVector3ToBytes(rot.eulerAngles);
        }
        DataContainer.SetPoolObjDP2(posBytes, rotBytes);

        DataContainer.FloatingTextData[] floatingTextDatas;
        ReSizableInputTextRect[] reSizableInputTextRects = tabDP2.GetFloatingTextTrans();
        floatingTextDatas = new DataContainer.FloatingTextData[reSizableInputTextRects.Length];
        for (int i = 0; i < reSizableInputTextRects.Length; i++)
        {
            floatingTextDatas[i] = new DataContainer.FloatingTextData();
            floatingTextDatas[i].text = reSizableInputTextRects[i].GetText();
            // Colour is reduced to an index: 1 when black is selected, otherwise 0.
            floatingTextDatas[i].colorIndex = reSizableInputTextRects[i].SelectedColorBlack ? 1 : 0;

            floatingTextDatas[i].transformData = new DataContainer.UiShapeTransform
            {
                position = DataContainer.FormatVector3ToBytesStatic(reSizableInputTextRects[i].transform.localPosition),
                rotation = DataContainer.FormatVector3ToBytesStatic(reSizableInputTextRects[i].transform.eulerAngles),
                sizeDelta = DataContainer.FormatVector3ToBytesStatic(reSizableInputTextRects[i].GetSizeDelta())
            };
        }

        DataContainer.SetFloatingTextsDP2(floatingTextDatas);

        ShapeDP[] totalShape = tabDP2.GetShapes();
        // GetShapes is split by shapeType into four arrays, so a shape of any other type is not
        // saved from this list; markers and arrows come from their own getters.
        ShapeDP[] circleShape = totalShape.Where(x => x.shapeType == ShapeType.Circle).ToArray();
        ShapeDP[] rectangleShape = totalShape.Where(x => x.shapeType == ShapeType.Rectangle).ToArray();
        ShapeDP[] lineShape = totalShape.Where(x => x.shapeType == ShapeType.Line).ToArray();
        ShapeDP[] freeFormShape = totalShape.Where(x => x.shapeType == ShapeType.FreeForm).ToArray();
        ShapeDP[] pointOfViewShape = tabDP2.GetPointOfViewShapes();
        ShapeDP[] measuringArrowShape = tabDP2.GetMeasuringArrowShapes();

        DataContainer.StandardShapeData[] circleShapeBytes = new DataContainer.StandardShapeData[circleShape.Length];
        for (int i = 0; i < circleShape.Length; i++)
        {
            circleShapeBytes[i] = new DataContainer.StandardShapeData();
            Color pos = circleShape[i].GetColor();
            // Only red, green and blue are stored and alpha is dropped, the same for every shape
            // kind below.
            circleShapeBytes[i].color = DataContainer.FormatVector3ToBytesStatic(new Vector3(pos.r, pos.g, pos.b));
            circleShapeBytes[i].transformData = new DataContainer.UiShapeTransform

            {
                position = DataContainer.FormatVector3ToBytesStatic(circleShape[i].transform.position),
                rotation = DataContainer.FormatVector3ToBytesStatic(circleShape[i].transform.eulerAngles),
                sizeDelta = DataContainer.FormatVector3ToBytesStatic(circleShape[i].GetSizeDelta())
            };
        }

        DataContainer.RectangleShapeData[] rectShapeBytes = new DataContainer.RectangleShapeData[rectangleShape.Length];
        for (int i = 0; i < rectangleShape.Length; i++)
        {
            rectShapeBytes[i] = new DataContainer.RectangleShapeData();
            Color pos = rectangleShape[i].GetColor();
            rectShapeBytes[i].color = DataContainer.FormatVector3ToBytesStatic(new Vector3(pos.r, pos.g, pos.b));
            rectShapeBytes[i].transformData = new DataContainer.UiShapeTransform
            {
                position = DataContainer.FormatVector3ToBytesStatic(rectangleShape[i].transform.position),
                rotation = DataContainer.FormatVector3ToBytesStatic(rectangleShape[i].transform.eulerAngles),
                sizeDelta = DataContainer.FormatVector3ToBytesStatic(rectangleShape[i].GetSizeDelta())
            };
            // Rectangles also record whether their measurement text is shown.
            rectShapeBytes[i].showMeasurement = rectangleShape[i].GetComponent<StandardShape>().IsTextEnabled();
        }

        DataContainer.LineShapeData[] lineShapeBytes = new DataContainer.LineShapeData[lineShape.Length];
        for (int i = 0; i < lineShape.Length; i++)
        {
            LineShape line = lineShape[i].GetComponent<LineShape>();
            lineShapeBytes[i] = new DataContainer.LineShapeData();
            Color pos = lineShape[i].GetColor();
            lineShapeBytes[i].color = DataContainer.FormatVector3ToBytesStatic(new Vector3(pos.r, pos.g, pos.b));
            lineShapeBytes[i].thickness = line.GetLineThickness();
            // Lines take position from LineShape.GetLocalPosition, while circles, rectangles and
            // free forms use the transform's world position.
            lineShapeBytes[i].transformData = new DataContainer.UiShapeTransform
            {
                position = DataContainer.FormatVector3ToBytesStatic(line.GetLocalPosition()),
                rotation = DataContainer.FormatVector3ToBytesStatic(lineShape[i].transform.eulerAngles),
                sizeDelta = DataContainer.FormatVector3ToBytesStatic(lineShape[i].GetSizeDelta())
            };
            var linePoints = line.GetLinePoints();
            // Each point becomes its own 12-byte array, so a line with three points yields three
            // arrays of 12 bytes.
            lineShapeBytes[i].points = new byte[linePoints.Count][];

            for (int j = 0; j < lineShapeBytes[i].points.Length; j++)
            {
                lineShapeBytes[i].points[j] = DataContainer.FormatVector3ToBytesStatic(linePoints[j]);
            }
        }



        DataContainer.FreeFormShapeData[] freeFormShapeBytes = new DataContainer.FreeFormShapeData[freeFormShape.Length];
        for (int i = 0; i < freeFormShape.Length; i++)
        {
            FreeFormShape freeFromShape = freeFormShape[i].GetComponent<FreeFormShape>();
            freeFormShapeBytes[i] = new DataContainer.FreeFormShapeData();
            Color pos = freeFormShape[i].GetColor();
            freeFormShapeBytes[i].color = DataContainer.FormatVector3ToBytesStatic(new Vector3(pos.r, pos.g, pos.b));
            freeFormShapeBytes[i].transformData = new DataContainer.UiShapeTransform
            {
                position = DataContainer.FormatVector3ToBytesStatic(freeFormShape[i].transform.position),
                rotation = DataContainer.FormatVector3ToBytesStatic(freeFormShape[i].transform.eulerAngles),
                sizeDelta = DataContainer.FormatVector3ToBytesStatic(freeFormShape[i].GetSizeDelta())
            };
            var linePoints = freeFromShape.GetShapePoints();
            // Free-form outline points are stored the same way as line points.
            freeFormShapeBytes[i].points = new byte[linePoints.Count][];

            for (int j = 0; j < freeFormShapeBytes[i].points.Length; j++)
            {
                freeFormShapeBytes[i].points[j] = DataContainer.FormatVector3ToBytesStatic(linePoints[j]);
            }
        }

        DataContainer.PointOfViewData[] pointOfViewDataBytes = new DataContainer.PointOfViewData[pointOfViewShape.Length];
        for (int i = 0; i < pointOfViewShape.Length; i++)
        {
            pointOfViewDataBytes[i] = new DataContainer.PointOfViewData();
            (Vector3, string) data = pointOfViewShape[i].GetComponent<PointOfViewObject>().GetSaveData();
            pointOfViewDataBytes[i].position = DataContainer.FormatVector3ToBytesStatic(pointOfViewShape[i].transform.position);
            // Rotation comes from GetSaveData rather than from the transform's angles, and the
            // text comes from the same call.
            pointOfViewDataBytes[i].rotation = DataContainer.FormatVector3ToBytesStatic(data.Item1);
            pointOfViewDataBytes[i].text = data.Item2;

            Color pos = pointOfViewShape[i].GetColor();
            Debug.Log($"Point of view shape color: {pos}");
            pointOfViewDataBytes[i].color = DataContainer.FormatVector3ToBytesStatic(new Vector3(pos.r, pos.g, pos.b));
        }

        DataContainer.MeasuringArrowData[] measuringArrowDataBytes = new DataContainer.MeasuringArrowData[measuringArrowShape.Length];
        for (int i = 0; i < measuringArrowShape.Length; i++)
        {
            // Each measuring arrow builds its whole record through MeasureArrowShape.GetSaveData.
            measuringArrowDataBytes[i] = measuringArrowShape[i]
                .GetComponent<MeasureArrowShape>()
                .GetSaveData();
        }


        DataContainer.SetStandardShapesDP2(circleShapeBytes, rectShapeBytes);
        DataContainer.SetLineShapeDP2(lineShapeBytes);
        DataContainer.SetFreeFormShapesDP2(freeFormShapeBytes);

        DataContainer.SetCompassDp2(tabDP2.GetCompassData());
        DataContainer.SetPointOfViewDP2(pointOfViewDataBytes);
        DataContainer.SetMeasuringArrowDP2(measuringArrowDataBytes);
        DataContainer.SetBottomTextDP2(tabDP2.GetBottomText());

        byte[] imageBytes = tabDP2.GetCustomImageBytes();
        // The length is stored beside the bytes and the toggle; Load treats a length of 1 or less
        // as no image.
        DataContainer.SetCustomImageDp2(imageBytes.Length, imageBytes, tabDP2.GetCustomImageToggleValue());
        
    }



    public void Load()
    {
        (byte[] posBytes, byte[] rotBytes) = DataContainer.GetPoolObjDP2();
        (bool isToggleOn, float poolValue) = DataContainer.GetPoolInfoDP2();
        // Toggle and slider value come from a separate record than position and rotation; the
        // local isToggleOn hides the field, so the field is written through this.
        poolSlider.value = poolValue;
        // Each array must hold at least 12 bytes, or BitConverter.ToSingle throws.
        posContainer = FormatBytesToVector3(posBytes);
        rotContainer = FormatBytesToVector3(rotBytes);
        this.isToggleOn = isToggleOn;

        // Passes the slider value just restored, so the pool is placed with its saved value.
        tabDP2.Set2DPool(posContainer, rotContainer, poolSlider.value);

        // StartCoroutine runs WaitFrameToLoad up to its first yield and returns, so the image
        // below is applied in this frame and the shapes in the next.
        StartCoroutine(WaitFrameToLoad());

        (bool isImageToggleOn, byte[] imageBytes) = DataContainer.GetCustomImageDp2();

        // A length of 0 or 1 means no saved image, and the current background texture stays.
        if (imageBytes.Length > 1)
        {
            // The 1x1 size is only a starting point; LoadImage resizes the texture to the decoded
            // image.
            var tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
            tex.LoadImage(imageBytes);
            tex.Apply();
            tabDP2.SetBgImageTexture(tex);
        }
        // The toggle is restored even when no image was loaded.
        tabDP2.SetBgImageToggleValue(isImageToggleOn);

    }

    private IEnumerator WaitFrameToLoad()
    {
        // The one-frame wait puts spawning after the pool has been placed and Load has returned.
        yield return null;
        tabDP2.SpawnFloatingText(DataContainer.GetFloatingTextsDP2());

        (DataContainer.StandardShapeData[] circleData, DataContainer.RectangleShapeData[] rectangleData) = DataContainer.GetStandardShapesDP2();

        tabDP2.SpawnCircleShapes(circleData);
        tabDP2.SpawnRectangleShapes(rectangleData);

        tabDP2.SpawnLineShapes(DataContainer.GetLineShapeDP2());
        tabDP2.SpawnFreeFormShapes(DataContainer.GetFreeFormShapesDP2());

        tabDP2.SetCompassData(DataContainer.GetCompassDp2());
        tabDP2.SpawnPointOfViewShapes(DataContainer.GetPointOfViewDP2());
        tabDP2.SpawnMeasuringArrowShapes(DataContainer.GetMeasuringArrowDP2());
        tabDP2.SetBottomText(DataContainer.GetBottomTextDP2());
    }

    public void Clear()
    {
        tabDP2.ClearDp2();
        // Resets the slider to 90 and the cached values GetPoolObjDP2 returns; rotation becomes
        // zero here, not the (90, -90, 90) set in Awake.
        poolSlider.value = 90;
        posContainer = new Vector3(0, 0, -2);
        rotContainer = new Vector3(0, 0, 0);
        isToggleOn = false;
    }

    /// <summary>
    /// Packs x, y and z as four-byte floats at offsets 0, 4 and 8 in BitConverter's platform byte
    /// order; (1, 2, 3) gives the bytes of 1f, then 2f, then 3f.
    /// </summary>
    private byte[] FormatVector3ToBytes(Vector3 vector3)
    {
        byte[] pos = new byte[12];

        byte[] x = BitConverter.GetBytes(vector3.x);
        byte[] y = BitConverter.GetBytes(vector3.y);
        byte[] z = BitConverter.GetBytes(vector3.z);

        Buffer.BlockCopy(x, 0, pos, 0, 4);
        Buffer.BlockCopy(y, 0, pos, 4, 4);
        Buffer.BlockCopy(z, 0, pos, 8, 4);

        return pos;

    }

    /// <summary>
    /// Reverses FormatVector3ToBytes by reading floats at offsets 0, 4 and 8; bytes past index 11
    /// are ignored.
    /// </summary>
    private Vector3 FormatBytesToVector3(byte[] bytes)
    {
        return new Vector3(
            BitConverter.ToSingle(bytes, 0),
            BitConverter.ToSingle(bytes, 4),
            BitConverter.ToSingle(bytes, 8)
        );
    }




}
