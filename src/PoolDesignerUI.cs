/*
 * The free-form pool designer of the montage, the FunctionUI_OS3D of Function_PoolDesigner: its
 * DoAction opens the designer on the pool, shown in CanvasMontage's PoolResizeUIPanel (the pool's
 * name; the left and right sliders give the outline's length and width, in metres; the first action
 * button saves it as a custom pool through the explorer; back, or DoValidate, closes it). Open/Close
 * raise OnPoolDesign (CanvasMontage hides its buttons while a pool is designed). StartSavingCustomPool saves the selected pool's
 * outline as a custom pool, StaticStrings.customPoolSaveFilePath (<persistentDataPath>/CustomPools/)<name>.bin, that the library lists
 * and places again (ObjectsMenuMontage, CustomPoolObjectHolder): the saved-file header (version,
 * kind), the context block with its thumbnail (ContextDataModel), then the outline points.
 */
using System;
using System.Collections;
using System.IO;
using RentaRa.Managers;
using RentaRa.UI;
using RentaRa.UI.Montage;
using UnityEngine;
using Zalnorel.Global;

public class PoolDesignerUI : MonoBehaviour, FunctionUI_OS3D
{
    /// <summary>True when the designer opens, false when it closes.</summary>
    public static event Action<bool> OnPoolDesign;

    public const string CustomPoolFolder = "CustomPools";
    public const string CustomPoolExtension = ".bin";
    /// <summary>Version written in the header; Utils.PreloadContextData accepts 2.2 .. 2.9.5.</summary>
    public const string FileVersion = "2.9.5";
    public const int ThumbnailWidth = 256, ThumbnailHeight = 144;

    /// <summary>Range of the length and width sliders, in metres.</summary>
    public static readonly Vector2 SizeRange = new Vector2(1f, 20f);

    public bool IsDesigning { get; private set; }

    private Function_PoolDesigner _pool;

    private static PoolResizeUIPanel Panel => MontageManager.Instance.CanvasMontage.PoolResizeUIPanel;

    public bool DoActionUI(GameObject go, GUIItemV2 item)
    {
        Open(go);
        return true;
    }

    public bool DoValidateUI()
    {
        Close();
        return true;
    }

    public void Open(GameObject pool)
    {
        _pool = pool.GetComponent<Function_PoolDesigner>();
        Vector2 size = _pool.GetSizeInMeter();
        Panel.nameText.text = pool.GetComponent<ObjData>().ObjectModel.GetText(PlayerPrefs.GetString("language"));
        Panel.sliderControllerLeft.UpdateSliderRange(SizeRange);
        Panel.sliderControllerLeft.SetSliderFromRange(size.x);
        Panel.sliderControllerRight.UpdateSliderRange(SizeRange);
        Panel.sliderControllerRight.SetSliderFromRange(size.y);
        Panel.sliderControllerLeft.OnValueChanged = length => Resize(new Vector2(length / _pool.GetSizeInMeter().x, 1f));
        Panel.sliderControllerRight.OnValueChanged = width => Resize(new Vector2(1f, width / _pool.GetSizeInMeter().y));
        Panel.backButton.onClick.AddListener(Close);
        Panel.actionButtons[0].onClick.AddListener(AskCustomPoolName);
        Panel.SetVisibility(true, pool);

        IsDesigning = true;
        PC.DesigningPool = true;
        OnPoolDesign?.Invoke(true);
    }

    public void Close()
    {
        Panel.backButton.onClick.RemoveListener(Close);
        Panel.actionButtons[0].onClick.RemoveListener(AskCustomPoolName);
        Panel.sliderControllerLeft.OnValueChanged = null;
        Panel.sliderControllerRight.OnValueChanged = null;
        Panel.SetVisibility(false);

        IsDesigning = false;
        PC.DesigningPool = false;
        OnPoolDesign?.Invoke(false);
    }

    /// <summary>Scales the outline's points (x by factor.x, y by factor.y) and rebuilds the pool from them.</summary>
    private void Resize(Vector2 factor)
    {
        Point2Data[] points = _pool.Points;
        var resized = new Point2Data[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            resized[i] = new Point2Data { position = new Vector2(points[i].position.x * factor.x, points[i].position.y * factor.y), junctionType = points[i].junctionType, radius = points[i].radius };
        }
        _pool.RegenerateFromPoints(resized);
    }

    /// <summary>The save action: marked, the explorer asks the custom pool's name (then StartSavingCustomPool).</summary>
    private void AskCustomPoolName()
    {
        Panel.MarkSelected(0);
        ModalsManager.Instance.ShowExplorerModal(ExplorerSaveItemType.CustomPoolSave);
    }

    public static string GetCustomPoolPath(string name)
    {
        return Path.Combine(RentaRa.StaticStrings.customPoolSaveFilePath, name + CustomPoolExtension);
    }

    /// <summary>Saves the selected pool's outline under name (at the end of the frame, after the UI is drawn).</summary>
    public void StartSavingCustomPool(string name)
    {
        StartCoroutine(SaveCustomPool(name));
    }

    private IEnumerator SaveCustomPool(string name)
    {
        yield return new WaitForEndOfFrame();
        GameObject selected = PC.objObjInteraction != null ? PC.objObjInteraction.SelectedObject : null;
        Function_PoolDesigner pool = selected != null ? selected.GetComponent<Function_PoolDesigner>() : null;
        if (pool == null || string.IsNullOrEmpty(name))
        {
            Debug.LogError("PoolDesignerUI: no designed pool selected, nothing saved");
            yield break;
        }

        string path = GetCustomPoolPath(name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));

        var cdm = new ContextDataModel();
        cdm.m_thumbnail = CaptureThumbnail();

        using (var bw = new BinaryWriter(File.Create(path)))
        {
            bw.Write(FileVersion);
            bw.Write(CustomPoolFolder);
            cdm.SaveContextDataModel(bw);
            Point2Data[] points = pool.Points;
            bw.Write(points.Length);
            foreach (Point2Data p in points)
            {
                bw.Write((double)p.position.x);
                bw.Write((double)p.position.y);
                bw.Write((int)p.junctionType);
                bw.Write((double)p.radius);
            }
        }
        Debug.Log("Custom pool saved: " + path);
    }

    private static Texture2D CaptureThumbnail()
    {
        Camera cam = Camera.main;
        var tex = new Texture2D(ThumbnailWidth, ThumbnailHeight, TextureFormat.RGBA32, false);
        if (cam == null) return tex;
        var rt = new RenderTexture(ThumbnailWidth, ThumbnailHeight, 24);
        RenderTexture previousTarget = cam.targetTexture;
        RenderTexture previousActive = RenderTexture.active;
        cam.targetTexture = rt;
        cam.Render();
        RenderTexture.active = rt;
        tex.ReadPixels(new Rect(0, 0, ThumbnailWidth, ThumbnailHeight), 0, 0);
        tex.Apply();
        RenderTexture.active = previousActive;
        cam.targetTexture = previousTarget;
        return tex;
    }
}
