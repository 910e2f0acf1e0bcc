/*
 * Snapshots one page's circle position, circle slider, bottom text, two toggles, custom background
 * image and point-of-view markers into DataContainer on Save, and restores them on Load. Load
 * applies the settings and the circle position at once, then spawns the markers one frame later
 * through a coroutine. Clear returns the slider and cached position to defaults and announces them
 * through OnLoadedCircle.
 */
using RentaRa.Mode2d;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SaveLoadDP1 : MonoBehaviour, ISaveLoadInterface
{
    [SerializeField]
    private Tab_DP1 tabDP1;
    [SerializeField]
    private Slider circleSlider;

    [SerializeField]
    private Transform circleTransform;
    [SerializeField]
    private MovableObjectScript circleMoveScripts;
    /// <summary>
    /// Cached circle local position: (0, -70, 0) after Awake or Clear, and the decoded saved
    /// position after Load.
    /// </summary>
    private Vector3 posContainer;

    public static event Action<Vector3, float> OnLoadedCircle;

    private void Awake()
    {
        posContainer = new Vector3(0, -70, 0);
    }



    public void Save()
    {
        ShapeDP[] circleShapes;

        // Twelve bytes hold x, y and z as four-byte floats at offsets 0, 4 and 8; if
        // circleTransform is unassigned they stay zero, so a zero position is saved.
        byte[] bytes = new byte[12];

        if (circleTransform != null)
        {
            byte[] x = BitConverter.GetBytes(circleTransform.localPosition.x);
            byte[] y = BitConverter.GetBytes(circleTransform.localPosition.y);
            byte[] z = BitConverter.GetBytes(circleTransform.localPosition.z);

            Buffer.BlockCopy(x, 0, bytes, 0, 4);
            Buffer.BlockCopy(y, 0, bytes, 4, 4);
            Buffer.BlockCopy(z, 0, bytes, 8, 4);
        }

        circleShapes = tabDP1.GetPointOfViewShapes();

        DataContainer.PointOfViewData[] pointOfViewDataBytes = new DataContainer.PointOfViewData[circleShapes.Length];
        for (int i = 0; i < circleShapes.Length; i++)
        {
            pointOfViewDataBytes[i] = new DataContainer.PointOfViewData();
            (Vector3, string) data = circleShapes[i].GetComponent<PointOfViewObject>().GetSaveData();
            // Markers store their world position, while the circle itself is stored by its local
            // position.
            pointOfViewDataBytes[i].position = DataContainer.FormatVector3ToBytesStatic(circleShapes[i].transform.position);
            pointOfViewDataBytes[i].rotation = DataContainer.FormatVector3ToBytesStatic(data.Item1);
            pointOfViewDataBytes[i].text = data.Item2;

            Color pos = circleShapes[i].GetColor();
            // Only red, green and blue are kept; alpha is dropped.
            pointOfViewDataBytes[i].color = DataContainer.FormatVector3ToBytesStatic(new Vector3(pos.r, pos.g, pos.b));
        }



        DataContainer.SetDP1(bytes, circleSlider.value, tabDP1.GetBottomText(), tabDP1.GetCircleToggleValue(), tabDP1.GetBgImageToggleValue());

        byte[] imageBytes = tabDP1.GetCustomImageBytes();
        // The length is stored beside the bytes; Load treats a length of 1 or less as no image.
        DataContainer.SetCustomImageDp1(imageBytes.Length, imageBytes);

        DataContainer.SetPointOfViewDP1(pointOfViewDataBytes);
    }

    public void Load()
    {
        (byte[] positionBytes, float circleValue, string bottomText, bool circleToggle, bool imageToggle) = DataContainer.GetDP1();
        // Reads the layout written by Save, so the saved array must hold at least 12 bytes.
        posContainer = new Vector3(
            BitConverter.ToSingle(positionBytes, 0),
            BitConverter.ToSingle(positionBytes, 4),
            BitConverter.ToSingle(positionBytes, 8)
        );
        circleSlider.value = circleValue;
        tabDP1.SetBottomText(bottomText);

        tabDP1.SetCircleToggleValue(circleToggle);

        byte[] imageBytes = DataContainer.GetCustomImageDp1();

        if(imageBytes.Length > 1)
        {
            // The 1x1 size is only a starting point; LoadImage resizes the texture to the decoded
            // image.
            var tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
            tex.LoadImage(imageBytes);
            tex.Apply();
            tabDP1.SetBgImageTexture(tex);
        }
        tabDP1.SetBgImageToggleValue(imageToggle);


        circleTransform.localPosition = posContainer;


        circleMoveScripts.DisableObjectMovement();

        StartCoroutine(WaitFrameToLoad());


    }

    IEnumerator WaitFrameToLoad()
    {
        // Waiting one frame lets the rest of Load finish before the point-of-view markers are
        // spawned.
        yield return null;
        tabDP1.SpawnPointOfViewShapes(DataContainer.GetPointOfViewDP1());
    }

    public void Clear()
    {
        circleSlider.value = 40;
        posContainer = new Vector3(0, -70, 0);

        tabDP1.Clear();

        OnLoadedCircle?.Invoke(posContainer, circleSlider.value);

    }



}
