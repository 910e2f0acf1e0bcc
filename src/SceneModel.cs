/*
 * The montage document's scene state: the background photo (where it came from, and whether it is
 * a photo of the library with its calibration) and the day / models-night / night mode. The
 * photo is shown through BgImgManager and announced by OnLoadedTexture. NightMode is true whenever
 * the objects' lights are on (models-night or night).
 * In the .cub file (Write/Read), after the context block:
 *   bool   has background
 *     bool   library photo
 *     string name (library photo) or path (user's picture), "" when none
 *     int    image length, then the photo as JPG
 *   int    DayNightModeEnum
 */
using System;
using System.IO;
using UnityEngine;

public class SceneModel
{
    /// <summary>Raised with the new photo each time the background changes.</summary>
    public static event Action<Texture2D> OnLoadedTexture;

    public const int BackgroundJpgQuality = 92;

    private DayNightModeEnum _dayNightMode = DayNightModeEnum.Day;

    public Texture2D Background { get; private set; }
    /// <summary>True when the background is a photo of the library (phototheque).</summary>
    public bool IsPresetPhoto { get; private set; }
    /// <summary>Library photo name, or the path of the user's picture (null when unknown).</summary>
    public string BackgroundPath { get; private set; }

    public bool HasBackground => Background != null;

    /// <summary>Day, ModelsNightOnly or Night; ForceDay / ForceNight are kept as Day / Night.</summary>
    public DayNightModeEnum DayNightMode
    {
        get => _dayNightMode;
        set
        {
            switch (value)
            {
                case DayNightModeEnum.ForceDay:
                    _dayNightMode = DayNightModeEnum.Day;
                    break;
                case DayNightModeEnum.ForceNight:
                    _dayNightMode = DayNightModeEnum.Night;
                    break;
                default:
                    _dayNightMode = value;
                    break;
            }
        }
    }

    /// <summary>True when the objects' lights are on; setting it goes to Night or Day.</summary>
    public bool NightMode
    {
        get => _dayNightMode != DayNightModeEnum.Day;
        set => DayNightMode = value ? DayNightModeEnum.Night : DayNightModeEnum.Day;
    }

    /// <summary>Makes tex the background photo and shows it.</summary>
    public void SetBackground(Texture2D tex, bool isPreset, string nameOrPath)
    {
        Background = tex;
        IsPresetPhoto = isPreset && tex != null;
        BackgroundPath = nameOrPath;

        BgImgManager bg = FindBgImgManager();
        if (bg != null)
        {
            bg.SetBackGroundTexture(tex);
        }
        else
        {
            Debug.LogError("SceneModel.SetBackground: no BgImgManager in the scene");
        }

        if (tex != null)
        {
            OnLoadedTexture?.Invoke(tex);
        }
    }

    /// <summary>Turns the photo a quarter turn clockwise (it is then the user's own picture).</summary>
    public void RotateBackground()
    {
        Texture2D src = Background;
        if (src == null)
        {
            return;
        }
        int w = src.width, h = src.height;
        Color32[] pixels = src.GetPixels32();
        var rotated = new Color32[w * h];
        // Rows are bottom-up: the pixel (x, y) goes to (y, w - 1 - x) in the h x w picture.
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                rotated[(w - 1 - x) * h + y] = pixels[y * w + x];
            }
        }
        var tex = new Texture2D(h, w, TextureFormat.RGBA32, false);
        tex.name = src.name;
        tex.SetPixels32(rotated);
        tex.Apply();

        bool wasPreset = IsPresetPhoto;
        SetBackground(tex, false, BackgroundPath);
        if (!wasPreset)
        {
            UnityEngine.Object.Destroy(src);
        }
    }

    /// <summary>A copy of the photo fitted into maxWidth x maxHeight, or null without a photo.</summary>
    public Texture2D CreateThumbnail(int maxWidth, int maxHeight)
    {
        return Background != null ? ContextDataModel.Rescale(Background, maxWidth, maxHeight) : null;
    }

    public void Write(BinaryWriter buf)
    {
        byte[] image = null;
        if (Background != null)
        {
            image = Background.EncodeToJPG(BackgroundJpgQuality);
        }
        buf.Write(image != null);
        if (image != null)
        {
            buf.Write(IsPresetPhoto);
            buf.Write(BackgroundPath ?? "");
            buf.Write(image.Length);
            buf.Write(image);
        }
        buf.Write((int)DayNightMode);
    }

    /// <summary>
    /// Reads what Write wrote and shows the photo (a library photo is taken from the library when
    /// still there, else from the stored image). Returns false when the stored image cannot be read.
    /// </summary>
    public bool Read(BinaryReader buf)
    {
        bool ok = true;
        if (buf.ReadBoolean())
        {
            bool isPreset = buf.ReadBoolean();
            string nameOrPath = buf.ReadString();
            int length = buf.ReadInt32();
            byte[] image = buf.ReadBytes(length);

            Texture2D tex = null;
            if (isPreset && !string.IsNullOrEmpty(nameOrPath))
            {
                tex = Resources.Load<Texture2D>("phototheque/" + nameOrPath);
            }
            if (tex == null)
            {
                tex = new Texture2D(2, 2);
                if (!tex.LoadImage(image))
                {
                    UnityEngine.Object.Destroy(tex);
                    tex = null;
                    ok = false;
                }
                else
                {
                    tex.name = string.IsNullOrEmpty(nameOrPath) ? "background" : Path.GetFileNameWithoutExtension(nameOrPath);
                }
            }
            if (tex != null)
            {
                SetBackground(tex, isPreset, nameOrPath);
            }
        }
        DayNightMode = (DayNightModeEnum)buf.ReadInt32();
        return ok;
    }

    private static BgImgManager FindBgImgManager()
    {
        GameObject go = GameObject.Find("backgroundImage");
        BgImgManager bg = go != null ? go.GetComponent<BgImgManager>() : null;
        return bg != null ? bg : UnityEngine.Object.FindObjectOfType<BgImgManager>();
    }
}
