/*
 * Overlay of the photo eraser: shows the mask that GUISubTools paints (the parts of the photo put
 * back over the 3D objects).
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class EraserV2 : MonoBehaviour
{
    private RawImage Overlay => GetComponent<RawImage>();

    private void Awake()
    {
        GUISubTools.OnMaskChanged += ShowMask;
    }

    private void OnDestroy()
    {
        GUISubTools.OnMaskChanged -= ShowMask;
    }

    private void ShowMask(Texture2D mask)
    {
        Overlay.texture = mask;
    }

    public void SetVisible(bool visible)
    {
        Overlay.enabled = visible;
    }
}
