/*
 * The context block of a saved file (.cub montage, CustomPools/*.bin pool): who the project is
 * for, its name, when it was saved, and its thumbnail. In the file it follows the version header
 * (see RentaRa.Utilities.Utils.PreloadContextData):
 *   int    context format (ContextFormat)
 *   string client
 *   string project
 *   long   date saved (DateTime.ToBinary)
 *   int    thumbnail length, then the thumbnail image (JPG or PNG bytes; 0 = none)
 * LoadContextDataModelWithoutThumb only reads bytes, so it may run on a worker thread (the project
 * browser lists the files with Task.Run); LoadThumbNailFromData then builds the texture on the
 * main thread.
 */
using System;
using System.IO;
using RentaRa.Utilities;
using UnityEngine;

public class ContextDataModel
{
    /// <summary>Format of the context block written by SaveContextDataModel.</summary>
    public const int ContextFormat = 1;

    /// <summary>Size the thumbnails are kept at (LoadThumbFromDataAndRescaleIt).</summary>
    public const int ThumbnailWidth = 320, ThumbnailHeight = 180;

    public Texture2D m_thumbnail;
    public string m_client = "";
    public string m_project = "";
    public DateTime m_date = DateTime.MinValue;

    private byte[] _thumbnailData;
    private bool _hasVersion;

    public ContextDataModel()
    {
    }

    /// <summary>
    /// True when the reader handed to LoadContextDataModelWithoutThumb already stands after the
    /// file's version header (Utils.PreloadContextData). Otherwise a reader at the start of the
    /// stream has the header skipped first.
    /// </summary>
    public void SetHasVersion(bool hasVersion)
    {
        _hasVersion = hasVersion;
    }

    /// <summary>The thumbnail image bytes as read (or as they will be written).</summary>
    public byte[] ThumbnailData => _thumbnailData;

    /// <summary>
    /// Reads the context block, keeping the thumbnail as bytes. Touches no engine object, so it is
    /// safe on a worker thread. A block that cannot be read leaves an empty context (no thumbnail)
    /// and the reader where the reading stopped.
    /// </summary>
    public void LoadContextDataModelWithoutThumb(BinaryReader buf)
    {
        if (!ReadContext(buf, out string error))
        {
            m_client = "";
            m_project = "";
            m_date = DateTime.MinValue;
            _thumbnailData = null;
            Debug.LogWarning("ContextDataModel: unreadable context block (" + error + ")");
        }
    }

    private bool ReadContext(BinaryReader buf, out string error)
    {
        error = null;
        try
        {
            if (!_hasVersion && buf.BaseStream.CanSeek && buf.BaseStream.Position == 0)
            {
                SkipVersionHeader(buf);
            }

            int format = buf.ReadInt32();
            if (format < 1 || format > ContextFormat)
            {
                error = "unknown context format " + format;
                return false;
            }
            m_client = buf.ReadString();
            m_project = buf.ReadString();
            m_date = DateTime.FromBinary(buf.ReadInt64());
            int length = buf.ReadInt32();
            if (length < 0)
            {
                error = "negative thumbnail length";
                return false;
            }
            _thumbnailData = length > 0 ? buf.ReadBytes(length) : null;
            if (_thumbnailData != null && _thumbnailData.Length != length)
            {
                error = "thumbnail truncated";
                return false;
            }
            return true;
        }
        catch (Exception e)
        {
            error = e.Message;
            return false;
        }
    }

    /// <summary>Builds m_thumbnail from the bytes read (main thread). No bytes: m_thumbnail stays null.</summary>
    public void LoadThumbNailFromData()
    {
        if (_thumbnailData == null || _thumbnailData.Length == 0)
        {
            return;
        }
        if (m_thumbnail != null)
        {
            UnityEngine.Object.Destroy(m_thumbnail);
        }
        var tex = new Texture2D(2, 2);
        if (tex.LoadImage(_thumbnailData))
        {
            m_thumbnail = tex;
        }
        else
        {
            UnityEngine.Object.Destroy(tex);
            m_thumbnail = null;
        }
    }

    /// <summary>Writes the context block; the thumbnail is m_thumbnail encoded as JPG (or the bytes read).</summary>
    public void SaveContextDataModel(BinaryWriter buf)
    {
        if (m_thumbnail != null)
        {
            _thumbnailData = m_thumbnail.EncodeToJPG(85);
        }
        buf.Write(ContextFormat);
        buf.Write(m_client ?? "");
        buf.Write(m_project ?? "");
        buf.Write((m_date == DateTime.MinValue ? DateTime.Now : m_date).ToBinary());
        if (_thumbnailData != null && _thumbnailData.Length > 0)
        {
            buf.Write(_thumbnailData.Length);
            buf.Write(_thumbnailData);
        }
        else
        {
            buf.Write(0);
        }
    }

    /// <summary>
    /// Shrinks the thumbnail stored in a saved file to ThumbnailWidth x ThumbnailHeight at most
    /// (ratio kept) and rewrites the file with it; everything else in the file is kept byte for
    /// byte. A file whose version is refused, or whose thumbnail is already small, is not touched.
    /// m_thumbnail holds the thumbnail afterwards.
    /// </summary>
    public void LoadThumbFromDataAndRescaleIt(string filePath)
    {
        byte[] header;
        byte[] rest;
        try
        {
            byte[] all = File.ReadAllBytes(filePath);
            BinaryReader br = Utils.PreloadContextData(filePath);
            if (br == null)
            {
                return;
            }
            using (br)
            {
                long headerEnd = br.BaseStream.Position;
                _hasVersion = true;
                if (!ReadContext(br, out string error))
                {
                    Debug.LogError("ContextDataModel: " + filePath + " not rewritten (" + error + ")");
                    return;
                }
                long contextEnd = br.BaseStream.Position;
                header = new byte[headerEnd];
                Array.Copy(all, header, headerEnd);
                rest = new byte[all.Length - contextEnd];
                Array.Copy(all, contextEnd, rest, 0, rest.Length);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("ContextDataModel: cannot read " + filePath + ": " + e.Message);
            return;
        }

        LoadThumbNailFromData();
        if (m_thumbnail == null || (m_thumbnail.width <= ThumbnailWidth && m_thumbnail.height <= ThumbnailHeight))
        {
            return;
        }

        Texture2D small = Rescale(m_thumbnail, ThumbnailWidth, ThumbnailHeight);
        UnityEngine.Object.Destroy(m_thumbnail);
        m_thumbnail = small;

        using (var ms = new MemoryStream())
        {
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write(header);
                SaveContextDataModel(bw);
                bw.Write(rest);
                bw.Flush();
                File.WriteAllBytes(filePath, ms.ToArray());
            }
        }
    }

    /// <summary>Forgets the context and frees the thumbnail texture.</summary>
    public void reset()
    {
        if (m_thumbnail != null)
        {
            UnityEngine.Object.Destroy(m_thumbnail);
        }
        m_thumbnail = null;
        _thumbnailData = null;
        m_client = "";
        m_project = "";
        m_date = DateTime.MinValue;
    }

    /// <summary>A copy of source fitted into maxWidth x maxHeight (ratio kept), bilinear sampled.</summary>
    public static Texture2D Rescale(Texture2D source, int maxWidth, int maxHeight)
    {
        float ratio = Mathf.Min((float)maxWidth / source.width, (float)maxHeight / source.height);
        int w = Mathf.Max(1, Mathf.RoundToInt(source.width * ratio));
        int h = Mathf.Max(1, Mathf.RoundToInt(source.height * ratio));
        Color32[] src = source.GetPixels32();
        int sw = source.width, sh = source.height;
        var dst = new Color32[w * h];
        for (int y = 0; y < h; y++)
        {
            float fy = Mathf.Clamp((y + 0.5f) * sh / h - 0.5f, 0f, sh - 1);
            int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, sh - 1);
            float ty = fy - y0;
            for (int x = 0; x < w; x++)
            {
                float fx = Mathf.Clamp((x + 0.5f) * sw / w - 0.5f, 0f, sw - 1);
                int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, sw - 1);
                float tx = fx - x0;
                Color32 a = Mix(src[y0 * sw + x0], src[y0 * sw + x1], tx);
                Color32 b = Mix(src[y1 * sw + x0], src[y1 * sw + x1], tx);
                dst[y * w + x] = Mix(a, b, ty);
            }
        }
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.SetPixels32(dst);
        tex.Apply();
        return tex;
    }

    private static Color32 Mix(Color32 a, Color32 b, float t)
    {
        return new Color32(
            (byte)(a.r + (b.r - a.r) * t + 0.5f),
            (byte)(a.g + (b.g - a.g) * t + 0.5f),
            (byte)(a.b + (b.b - a.b) * t + 0.5f),
            (byte)(a.a + (b.a - a.a) * t + 0.5f));
    }

    private static void SkipVersionHeader(BinaryReader buf)
    {
        string version = buf.ReadString();
        if (!Utils.CompareNumsVersions(version, "2.2.0.000"))
        {
            buf.ReadString();
        }
    }
}
