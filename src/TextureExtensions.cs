/*
 * Texture helpers. DeCompress gives a readable, uncompressed RGBA32 copy of a texture, which
 * EncodeToPNG and pixel reads need (a texture loaded compressed or not readable cannot).
 */
using UnityEngine;

public static class TextureExtensions
{
    public static Texture2D DeCompress(this Texture2D source)
    {
        if (source == null) return null;
        var copy = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
        copy.SetPixels32(source.GetPixels32());
        copy.Apply();
        copy.name = source.name;
        return copy;
    }
}
