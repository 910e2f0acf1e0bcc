// Stand-in for the Unity engine (textures): only the types and members the project calls.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    /// <summary>An image kept in memory as 8-bit RGBA pixels, row 0 at the bottom as in Unity.</summary>
    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        int w, h;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        public override int width { get => w; set { } }
        public override int height { get => h; set { } }
        public TextureFormat format { get; private set; }

        void Allocate(int width, int height)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
            pixels = new Color32[w * h];
            if (!HasAlpha) Fill(new Color32(0, 0, 0, 255));
        }

        /// <summary>Resizes the texture in place; its pixels are cleared.</summary>
        public bool Reinitialize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        bool HasAlpha => format != TextureFormat.RGB24 && format != TextureFormat.RGB565;

        internal void Fill(Color32 c) { for (int i = 0; i < pixels.Length; i++) pixels[i] = c; }

        internal static Color32 To32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        internal static Color ToColor(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        static byte ToByte(float v) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);

        Color32 Store(Color32 c) { if (!HasAlpha) c.a = 255; return c; }

        int Index(int x, int y)
        {
            // Unity's default wrap mode repeats; clamp keeps the edge pixel.
            if (wrapMode == TextureWrapMode.Clamp) { x = Math.Max(0, Math.Min(w - 1, x)); y = Math.Max(0, Math.Min(h - 1, y)); }
            else { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
            return y * w + x;
        }

        public Color GetPixel(int x, int y) => ToColor(pixels[Index(x, y)]);
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = Store(To32(color));
        }

        public Color[] GetPixels()
        {
            var r = new Color[pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = ToColor(pixels[i]);
            return r;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("SetPixels: array size does not match the texture size");
            for (int i = 0; i < colors.Length; i++) pixels[i] = Store(To32(colors[i]));
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("SetPixels32: array size does not match the texture size");
            for (int i = 0; i < colors.Length; i++) pixels[i] = Store(colors[i]);
        }

        /// <summary>
        /// Empty here, so nothing is uploaded. In Unity, Apply sends the changed pixels to the GPU.
        /// This stub reads and writes only the pixels array.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        /// <summary>
        /// Empty here: the pixels and format stay as they were. Unity's Compress converts the
        /// texture to a compressed format.
        /// </summary>
        public void Compress(bool highQuality) { }

        /// <summary>Reads the pixels of RenderTexture.active (or a blank screen when none is set) into this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            Color32[] src = rt != null ? rt.pixels : null;
            int sw = rt != null ? rt.width : 0, sh = rt != null ? rt.height : 0;
            int x0 = (int)source.x, y0 = (int)source.y, rw = (int)source.width, rh = (int)source.height;
            for (int y = 0; y < rh; y++)
                for (int x = 0; x < rw; x++)
                {
                    int sx = x0 + x, sy = y0 + y, dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    var c = src != null && sx >= 0 && sy >= 0 && sx < sw && sy < sh ? src[sy * sw + sx] : new Color32(0, 0, 0, 255);
                    pixels[dy * w + dx] = Store(c);
                }
        }

        /// <summary>Raw RGBA32/ARGB32/RGB24 bytes, rows bottom-up as Unity lays them out.</summary>
        public void LoadRawTextureData(Unity.Collections.NativeArray<byte> data)
        {
            byte[] b = data.ToArray();
            int n = format == TextureFormat.RGB24 ? 3 : 4;
            if (b.Length < pixels.Length * n) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < pixels.Length; i++)
            {
                int o = i * n;
                // A BGRA32 texture takes the next four bytes as R, G, B, A here. Unity's BGRA32
                // data stores blue first.
                pixels[i] = format == TextureFormat.ARGB32 ? new Color32(b[o + 1], b[o + 2], b[o + 3], b[o])
                          : n == 3 ? new Color32(b[o], b[o + 1], b[o + 2], 255)
                          : new Color32(b[o], b[o + 1], b[o + 2], b[o + 3]);
            }
        }

        /// <summary>Decodes a PNG or JPEG; the texture takes the image's size (RGBA32 for PNG, RGB24 for JPEG).</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        /// <summary>
        /// markNonReadable is ignored here, so the pixels stay readable. In Unity, true releases
        /// the CPU copy after upload.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null) return false;
            bool isJpeg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            format = isJpeg ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            w = img.Width; h = img.Height;
            pixels = new Color32[w * h];
            var d = img.Data;
            for (int y = 0; y < h; y++)
            {
                int srcRow = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    int o = srcRow + x * 4;
                    pixels[y * w + x] = new Color32(d[o], d[o + 1], d[o + 2], d[o + 3]);
                }
            }
            return true;
        }

        byte[] TopDownBytes(int n)
        {
            var b = new byte[w * h * n];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = pixels[y * w + x];
                    int o = ((h - 1 - y) * w + x) * n;
                    b[o] = c.r; b[o + 1] = c.g; b[o + 2] = c.b;
                    if (n == 4) b[o + 3] = c.a;
                }
            return b;
        }

        public byte[] EncodeToPNG()
        {
            int n = HasAlpha ? 4 : 3;
            using (var ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(TopDownBytes(n), w, h,
                    n == 4 ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, ms);
                return ms.ToArray();
            }
        }

        public byte[] EncodeToJPG() => EncodeToJPG(75);

        public byte[] EncodeToJPG(int quality)
        {
            using (var ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownBytes(3), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms,
                    Math.Max(1, Math.Min(100, quality)));
                return ms.ToArray();
            }
        }

        /// <summary>Bilinear sample at normalized coordinates (0..1, v up), used when one texture is drawn into another.</summary>
        internal static Color32 Sample(Color32[] src, int sw, int sh, float u, float v)
        {
            float fx = u * sw - 0.5f, fy = v * sh - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color32 P(int x, int y) => src[Math.Max(0, Math.Min(sh - 1, y)) * sw + Math.Max(0, Math.Min(sw - 1, x))];
            Color32 a = P(x0, y0), b = P(x0 + 1, y0), c = P(x0, y0 + 1), d = P(x0 + 1, y0 + 1);
            byte L(byte p, byte q, byte r, byte s) =>
                (byte)Math.Round((p * (1 - tx) + q * tx) * (1 - ty) + (r * (1 - tx) + s * tx) * ty);
            return new Color32(L(a.r, b.r, c.r, d.r), L(a.g, b.g, c.g, d.g), L(a.b, b.b, c.b, d.b), L(a.a, b.a, c.a, d.a));
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
    }

    /// <summary>An off-screen target: it keeps pixels that Graphics.Blit and Camera.Render write and ReadPixels reads.</summary>
    public class RenderTexture : Texture
    {
        internal Color32[] pixels;
        int w, h;

        public RenderTexture(int width, int height, int depth)
        {
            w = Math.Max(1, width); h = Math.Max(1, height);
            this.depth = depth;
            pixels = new Color32[w * h];
        }

        public override int width { get => w; set { w = Math.Max(1, value); pixels = new Color32[w * h]; } }
        public override int height { get => h; set { h = Math.Max(1, value); pixels = new Color32[w * h]; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; } = RenderTextureFormat.ARGB32;

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call builds a new render texture and ignores any pool. In Unity, GetTemporary can
        /// return a released texture of matching size.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static void ReleaseTemporary(RenderTexture temp) { if (active == temp) active = null; }

        /// <summary>
        /// Empty here: the pixels array is kept. Unity's Release frees the texture's GPU memory.
        /// </summary>
        public void Release() { }

        internal void Fill(Color32 c) { for (int i = 0; i < pixels.Length; i++) pixels[i] = c; }
    }

    public class WebCamTexture : Texture
    {
        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS)
        {
            width = requestedWidth; height = requestedHeight;
        }

        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        /// <summary>No camera is attached: the frame is blank.</summary>
        public Color[] GetPixels()
        {
            var r = new Color[Math.Max(0, width * height)];
            for (int i = 0; i < r.Length; i++) r[i] = new Color(0, 0, 0, 1);
            return r;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite
            {
                texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                name = texture.name
            };
        }
    }

    public static class Graphics
    {
        /// <summary>Copies a texture into a render texture, scaled to its size.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null dest does nothing here, whereas Unity's Blit then draws to the screen. A
            // source that is neither a Texture2D nor a RenderTexture is also skipped.
            if (dest == null || source == null) return;
            Color32[] src; int sw, sh;
            if (source is Texture2D t) { src = t.pixels; sw = t.width; sh = t.height; }
            else if (source is RenderTexture r) { src = r.pixels; sw = r.width; sh = r.height; }
            else return;
            int dw = dest.width, dh = dest.height;
            for (int y = 0; y < dh; y++)
                for (int x = 0; x < dw; x++)
                    dest.pixels[y * dw + x] = Texture2D.Sample(src, sw, sh, (x + 0.5f) / dw, (y + 0.5f) / dh);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    /// <summary>Reads a render texture's pixels at once (RGBA32 bytes, rows bottom-up).</summary>
    public struct AsyncGPUReadbackRequest
    {
        byte[] data;
        internal AsyncGPUReadbackRequest(byte[] data) { this.data = data; }
        /// <summary>
        /// The readback is finished as soon as it is requested here. In Unity, done only turns true
        /// some frames later unless WaitForCompletion is called.
        /// </summary>
        public bool done => true;
        public bool hasError => data == null;
        public void WaitForCompletion() { }
        public Unity.Collections.NativeArray<T> GetData<T>() where T : struct
        {
            // Only byte data is given here. Unity's GetData reinterprets the readback as any
            // struct type.
            if (typeof(T) != typeof(byte)) throw new NotSupportedException("GetData: only bytes are read");
            return new Unity.Collections.NativeArray<T>((T[])(object)data);
        }
    }

    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src)
        {
            // Any source other than a RenderTexture ends with hasError here. Unity can also read
            // back a Texture2D.
            if (!(src is RenderTexture rt)) return new AsyncGPUReadbackRequest(null);
            var b = new byte[rt.pixels.Length * 4];
            for (int i = 0; i < rt.pixels.Length; i++)
            {
                var c = rt.pixels[i];
                b[i * 4] = c.r; b[i * 4 + 1] = c.g; b[i * 4 + 2] = c.b; b[i * 4 + 3] = c.a;
            }
            return new AsyncGPUReadbackRequest(b);
        }
    }
}

namespace Unity.Collections
{
    /// <summary>A managed array seen through Unity's NativeArray surface.</summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        readonly T[] items;
        public NativeArray(T[] array) { items = array; }
        public int Length => items?.Length ?? 0;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public T[] ToArray() => (T[])items.Clone();
        /// <summary>
        /// Empty here: the managed array is left to the garbage collector. Unity's Dispose frees
        /// native memory.
        /// </summary>
        public void Dispose() { }
    }
}
