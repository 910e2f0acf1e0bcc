// Stand-in for NativeGallery (NativeGallery, NativeGalleryNamespace): only the members the project calls.
using System.IO;
using UnityEngine;

namespace NativeGalleryNamespace
{
    public delegate void MediaPickCallback(string path);
}

// The device's gallery picker is plain: with no user to grant access, permission is denied and
// nothing is picked. Loading an image from a path is real.
public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    public static bool IsMediaPickerBusy() => false;

    public static Permission GetImageFromGallery(NativeGalleryNamespace.MediaPickCallback callback, string title = "", string mime = "image/*")
    {
        return Permission.Denied;
    }

    // Reads the file into a new texture; null when the file is missing or is not an image.
    // The callers ask for no size limit (maxSize -1): the image keeps its size.
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true,
        bool generateMipmaps = true, bool linearColorSpace = false)
    {
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
        {
            Debug.LogError("File not found at path: " + imagePath);
            return null;
        }
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, generateMipmaps, linearColorSpace);
        if (!texture.LoadImage(File.ReadAllBytes(imagePath), markTextureNonReadable))
        {
            Debug.LogError("Couldn't load texture from path: " + imagePath);
            return null;
        }
        return texture;
    }
}
