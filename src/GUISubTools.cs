/*
 * Retouching tools of the montage photo: the eraser ("gomme"). While active, dragging with the
 * left button paints a mask under the cursor: in hide mode the painted parts of the photo are
 * put back over the 3D objects (they are hidden there), in unhide mode the mask is wiped so the
 * objects show again. The mask (MaskTexture, alpha 1 = photo on top) is what the eraser overlay
 * (EraserV2) shows; resetEraserV2 clears it. A right click ends the tool and gives the montage buttons back.
 */
using System;
using UnityEngine;
using Zalnorel.Global;

public class GUISubTools : MonoBehaviour
{
    /// <summary>Mask resolution divisor against the screen.</summary>
    [SerializeField] private int maskDownscale = 4;
    /// <summary>Brush radius in screen pixels.</summary>
    public float brushRadius = 24f;

    public static event Action<Texture2D> OnMaskChanged;

    public Texture2D MaskTexture { get; private set; }
    public bool IsErasing { get; private set; }
    /// <summary>True: painting hides the objects; false: painting shows them again.</summary>
    public bool HideMode { get; private set; } = true;

    private void Awake()
    {
        PC.objGUISubTools = this;
        enabled = false;
    }

    /// <summary>Turns the tools on; the objects stop reacting to the pointer while they are.</summary>
    public void Activate()
    {
        enabled = true;
        EnsureMask();
        if (PC.objObjInteraction != null) PC.objObjInteraction.Active = false;
    }

    public void Deactivate()
    {
        IsErasing = false;
        enabled = false;
        if (PC.objObjInteraction != null) PC.objObjInteraction.Active = true;
        // The retouching menu closed the right menu and hid the montage buttons when the tool started.
        if (RentaRa.Managers.MontageManager.Instance != null && RentaRa.Managers.MontageManager.Instance.CanvasMontage != null)
        {
            RentaRa.Managers.MontageManager.Instance.CanvasMontage.EnableRightMenuButton();
            RentaRa.Managers.MontageManager.Instance.CanvasMontage.ShowButtonsHolder();
        }
    }

    /// <summary>Starts the eraser: hide = paint the photo over the objects, else wipe it away.</summary>
    public void StartGomme(bool hide)
    {
        EnsureMask();
        HideMode = hide;
        IsErasing = true;
    }

    /// <summary>Clears the mask: the objects show everywhere again.</summary>
    public void resetEraserV2()
    {
        if (MaskTexture == null) return;
        var clear = new Color32[MaskTexture.width * MaskTexture.height];
        MaskTexture.SetPixels32(clear);
        MaskTexture.Apply();
        OnMaskChanged?.Invoke(MaskTexture);
    }

    private void EnsureMask()
    {
        int w = Mathf.Max(1, Screen.width / Mathf.Max(1, maskDownscale));
        int h = Mathf.Max(1, Screen.height / Mathf.Max(1, maskDownscale));
        if (MaskTexture != null && MaskTexture.width == w && MaskTexture.height == h) return;
        MaskTexture = new Texture2D(w, h, TextureFormat.RGBA32, false);
        MaskTexture.SetPixels32(new Color32[w * h]);
        MaskTexture.Apply();
    }

    private void Update()
    {
        if (!IsErasing) return;
        if (PC.In.Click2Down())
        {
            Deactivate();
            return;
        }
        if (PC.In.Click1Down() || PC.In.Click1Hold())
        {
            if (!PC.In.CursorOnUIObject()) Paint(PC.In.GetCursorPos());
        }
    }

    /// <summary>Paints (or wipes) a disc of brushRadius screen pixels at a screen position.</summary>
    public void Paint(Vector2 screenPos)
    {
        EnsureMask();
        float scale = Mathf.Max(1, maskDownscale);
        int cx = Mathf.RoundToInt(screenPos.x / scale);
        int cy = Mathf.RoundToInt(screenPos.y / scale);
        int r = Mathf.Max(1, Mathf.RoundToInt(brushRadius / scale));
        int w = MaskTexture.width, h = MaskTexture.height;
        Color32[] pixels = MaskTexture.GetPixels32();
        byte value = HideMode ? (byte)255 : (byte)0;
        for (int y = Mathf.Max(0, cy - r); y <= Mathf.Min(h - 1, cy + r); y++)
        {
            for (int x = Mathf.Max(0, cx - r); x <= Mathf.Min(w - 1, cx + r); x++)
            {
                int dx = x - cx, dy = y - cy;
                if (dx * dx + dy * dy > r * r) continue;
                pixels[y * w + x] = new Color32(value, value, value, value);
            }
        }
        MaskTexture.SetPixels32(pixels);
        MaskTexture.Apply();
        OnMaskChanged?.Invoke(MaskTexture);
    }
}
