/*
 * The free-form pool designer panel of the montage. Open/Close raise OnPoolDesign (CanvasMontage
 * hides its buttons while a pool is designed). StartSavingCustomPool saves the selected pool's
 * outline as a custom pool, StaticStrings.customPoolSaveFilePath (<persistentDataPath>/CustomPools/)<name>.bin, that the library lists
 * and places again (ObjectsMenuMontage, CustomPoolObjectHolder): the saved-file header (version,
 * kind), the context block with its thumbnail (ContextDataModel), then the outline points.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Zalnorel.Global;

public class PoolDesignerUI : MonoBehaviour
{
    /// <summary>True when the designer opens, false when it closes.</summary>
    public static event Action<bool> OnPoolDesign;

    public const string CustomPoolFolder = "CustomPools";
    public const string CustomPoolExtension = ".bin";
    /// <summary>Version written in the header; Utils.PreloadContextData accepts 2.2 .. 2.9.5.</summary>
    public const string FileVersion = "2.9.5";
    public const int ThumbnailWidth = 256, ThumbnailHeight = 144;

    public bool IsDesigning { get; private set; }

    public void Open()
    {
        IsDesigning = true;
        PC.DesigningPool = true;
        OnPoolDesign?.Invoke(true);
    }

    public void Close()
    {
        IsDesigning = false;
        PC.DesigningPool = false;
        OnPoolDesign?.Invoke(false);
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
