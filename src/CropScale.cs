/*
 * Builds a new RGBA32 texture without mipmaps by mapping each target pixel's centre back into a
 * centred crop window of the source and blending the four nearest source pixels. Sample does the
 * bilinear blend, and Lerp does the per-channel rounding.
 */
using UnityEngine;

/// <summary>
/// Scales a texture to fill a target size: the source is scaled until it covers the target,
/// zoomed in further by the zoom factor, and the overflow is cropped evenly on both sides.
/// Pixels are sampled bilinearly; the source is left unchanged.
/// </summary>
public static class CropScale
{
    public static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight, float zoom = 1f)
    {
        int sourceWidth = source.width;
        int sourceHeight = source.height;
        Color32[] sourcePixels = source.GetPixels32();

        // Taking the larger ratio makes the crop cover the target. For example, a 200x100 source
        // scaled to 100x100 at zoom 1 gives scale 1, a 100x100 crop and left 50; zoom 2 gives a
        // 50x50 crop at left 75, bottom 25.
        float scale = Mathf.Max((float)targetWidth / sourceWidth, (float)targetHeight / sourceHeight) * zoom;
        float cropWidth = targetWidth / scale;
        float cropHeight = targetHeight / scale;
        float left = (sourceWidth - cropWidth) / 2f;
        float bottom = (sourceHeight - cropHeight) / 2f;

        Color32[] pixels = new Color32[targetWidth * targetHeight];
        for (int y = 0; y < targetHeight; y++)
        {
            // Adding 0.5 and then subtracting 0.5 lines up target and source pixel centres, so the
            // crop window is sampled evenly.
            float sourceY = bottom + (y + 0.5f) * cropHeight / targetHeight - 0.5f;
            for (int x = 0; x < targetWidth; x++)
            {
                float sourceX = left + (x + 0.5f) * cropWidth / targetWidth - 0.5f;
                pixels[y * targetWidth + x] = Sample(sourcePixels, sourceWidth, sourceHeight, sourceX, sourceY);
            }
        }

        Texture2D result = new Texture2D(targetWidth, targetHeight, TextureFormat.RGBA32, false);
        result.SetPixels32(pixels);
        result.Apply();
        return result;
    }

    private static Color32 Sample(Color32[] pixels, int width, int height, float x, float y)
    {
        // Clamping repeats the edge pixels, which also covers a zoom below 1 whose crop is larger
        // than the source.
        x = Mathf.Clamp(x, 0f, width - 1);
        y = Mathf.Clamp(y, 0f, height - 1);
        int x0 = (int)x;
        int y0 = (int)y;
        int x1 = Mathf.Min(x0 + 1, width - 1);
        int y1 = Mathf.Min(y0 + 1, height - 1);
        float tx = x - x0;
        float ty = y - y0;

        Color32 bottom = Lerp(pixels[y0 * width + x0], pixels[y0 * width + x1], tx);
        Color32 top = Lerp(pixels[y1 * width + x0], pixels[y1 * width + x1], tx);
        return Lerp(bottom, top, ty);
    }

    private static Color32 Lerp(Color32 a, Color32 b, float t)
    {
        // Adding 0.5 before the byte cast rounds each channel to the nearest value.
        return new Color32(
            (byte)(a.r + (b.r - a.r) * t + 0.5f),
            (byte)(a.g + (b.g - a.g) * t + 0.5f),
            (byte)(a.b + (b.b - a.b) * t + 0.5f),
            (byte)(a.a + (b.a - a.a) * t + 0.5f));
    }
}
