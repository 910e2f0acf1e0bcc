/*
 * Holds the menu colour presets and the assets derived from them for the IMGUI code. Start runs
 * InitPresets, which fills one preset with a colour set per Levels entry and makes it active.
 * Changing the active preset clears the shared cache of one-pixel background textures that
 * GetBackground builds on demand. Awake stores the instance in PC.objGUIMenu before any Start
 * runs, but preset lookups only work after Start. Pictograms load from Resources on first request
 * and are found by name, with a fallback texture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Zalnorel.Global;

public class GUIMenu : MonoBehaviour
{
    /// <summary>
    /// Level1 to Validation double as indices into each preset array, so their order must match the
    /// slots filled in InitPresets; LevelsSize is the slot count (9) and None (-1) is no valid
    /// index.
    /// </summary>
    public enum Levels
    {
        None = -1, Level1 = 0, Level2, Level3, Warning, LicenceWarning1, LicenceWarning2, LicenceWarning3, Alert, Validation,
        LevelsSize
    };

    public struct MenuColors
    {
        public Color Normal, TextNormal;
        public Color Hover, TextHover;
        public Color Active, TextActive;
    }

    public enum MenuColorsPresetEnum { Active = -1, Blue = 0 };

    /// <summary>
    /// The outer index is a MenuColorsPresetEnum value; only Blue exists, so the length is 1.
    /// </summary>
    private MenuColors[][] _presets;
    /// <summary>
    /// Refers to the same array as the active entry of _presets rather than a copy, so edits made
    /// through GetPreset() change the stored preset.
    /// </summary>
    private MenuColors[] _activePreset;
    private int _idxActivePreset;

    public static Color cBlack = new Color(0.19607843f, 0.19607843f, 0.19607843f, 1.0f);
    public static Color cWhite = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    public static Color cOrange = new Color(1.0f, 0.5568628f, 0.16862746f, 1.0f);

    void Awake()
    {
        PC.objGUIMenu = this;
    }

    void Start()
    {
        InitPresets();
    }

    /// <summary>
    /// Fills every slot by Levels index, stores the set as Blue and selects it, which also clears
    /// the background cache. Slots 4 to 6 use one colour for Normal, Hover and Active, so those
    /// rows show no hover change; slot 3 borrows slot 2's hover colour.
    /// </summary>
    public void InitPresets()
    {
        _presets = new MenuColors[1][];
        MenuColors[] tmpPreset = new MenuColors[(int)Levels.LevelsSize];
        // Level 1: dark blue
        tmpPreset[0].Normal = new Color(24f / 255f, 51f / 255f, 76f / 255f, 0.75f);
        tmpPreset[0].Hover = new Color(45f / 255f, 94f / 255f, 140f / 255f, 0.85f);
        tmpPreset[0].Active = tmpPreset[0].Hover;
        tmpPreset[0].TextNormal = cWhite;
        tmpPreset[0].TextHover = cWhite;
        tmpPreset[0].TextActive = cWhite;
        // Level 2: light blue
        tmpPreset[1].Normal = new Color(108f / 255f, 142f / 255f, 174f / 255f, 0.85f);
        tmpPreset[1].Hover = new Color(162f / 255f, 184f / 255f, 204f / 255f, 0.85f);
        tmpPreset[1].Active = tmpPreset[1].Hover;
        tmpPreset[1].TextNormal = cBlack;
        tmpPreset[1].TextHover = cBlack;
        tmpPreset[1].TextActive = cBlack;
        // Level 3: white
        tmpPreset[2].Normal = new Color(207f / 255f, 219f / 255f, 229f / 255f, 0.85f);
        tmpPreset[2].Hover = new Color(1f, 1f, 1f, 0.95f);
        tmpPreset[2].Active = tmpPreset[2].Hover;
        tmpPreset[2].TextNormal = cBlack;
        tmpPreset[2].TextHover = cBlack;
        tmpPreset[2].TextActive = cBlack;
        // Warning: orange
        tmpPreset[3].Normal = new Color(1f, 208f / 255f, 129f / 255f, 0.85f);
        tmpPreset[3].Hover = tmpPreset[2].Hover;
        tmpPreset[3].Active = tmpPreset[3].Hover;
        tmpPreset[3].TextNormal = cBlack;
        tmpPreset[3].TextHover = cBlack;
        tmpPreset[3].TextActive = cBlack;
        // Licence Warning 1: light orange
        tmpPreset[4].Normal = new Color(1f, 221f / 255f, 164f / 255f, 0.85f);
        tmpPreset[4].Hover = tmpPreset[4].Normal;
        tmpPreset[4].Active = tmpPreset[4].Normal;
        tmpPreset[4].TextNormal = cBlack;
        tmpPreset[4].TextHover = cBlack;
        tmpPreset[4].TextActive = cBlack;
        // Licence Warning 2: light red
        tmpPreset[5].Normal = new Color(1f, 171f / 255f, 164f / 255f, 0.85f);
        tmpPreset[5].Hover = tmpPreset[5].Normal;
        tmpPreset[5].Active = tmpPreset[5].Normal;
        tmpPreset[5].TextNormal = cBlack;
        tmpPreset[5].TextHover = cBlack;
        tmpPreset[5].TextActive = cBlack;
        // Licence Warning 3: red
        tmpPreset[6].Normal = new Color(222f / 255f, 80f / 255f, 80f / 255f, 0.85f);
        tmpPreset[6].Hover = tmpPreset[6].Normal;
        tmpPreset[6].Active = tmpPreset[6].Normal;
        tmpPreset[6].TextNormal = cWhite;
        tmpPreset[6].TextHover = cWhite;
        tmpPreset[6].TextActive = cWhite;
        // Alert: red
        tmpPreset[7].Normal = new Color(1f, 100f / 255f, 100f / 255f, 0.85f);
        tmpPreset[7].Hover = new Color(1f, 245f / 255f, 245f / 255f, 0.95f);
        tmpPreset[7].Active = tmpPreset[7].Hover;
        tmpPreset[7].TextNormal = cBlack;
        tmpPreset[7].TextHover = cBlack;
        tmpPreset[7].TextActive = cBlack;
        // Validation: green
        tmpPreset[8].Normal = new Color(100f / 255f, 1f, 100f / 255f, 0.85f);
        tmpPreset[8].Hover = new Color(245f / 255f, 1f, 245f / 255f, 0.95f);
        tmpPreset[8].Active = tmpPreset[8].Hover;
        tmpPreset[8].TextNormal = cBlack;
        tmpPreset[8].TextHover = cBlack;
        tmpPreset[8].TextActive = cBlack;

        SetPreset(MenuColorsPresetEnum.Blue, tmpPreset);

        ActivePreset = (int)MenuColorsPresetEnum.Blue;
    }

    /// <summary>
    /// Active returns the current array; any other value is clamped into range, so with a single
    /// preset every non-negative value yields Blue. Before InitPresets, Active yields null and
    /// other values throw, because _presets is still null.
    /// </summary>
    public MenuColors[] GetPreset(MenuColorsPresetEnum index = MenuColorsPresetEnum.Active)
    {

        if (index == MenuColorsPresetEnum.Active)
        {
            return _activePreset;
        }
        else
        {
            return _presets[Mathf.Clamp((int)index, 0, _presets.Length - 1)];
        }
    }

    /// <summary>
    /// Out-of-range indices, including Active (-1), return false instead of being clamped. The
    /// caller's array is stored as it is, not copied.
    /// </summary>
    public bool SetPreset(MenuColorsPresetEnum index, MenuColors[] preset)
    {
        if ((int)index < 0 || (int)index >= _presets.Length)
        {
            return false;
        }

        if (_presets[(int)index] == null)
        {
            _presets[(int)index] = new MenuColors[(int)Levels.LevelsSize];
        }

        _presets[(int)index] = preset;

        return true;
    }

    public int ActivePreset
    {
        get
        {
            return _idxActivePreset;
        }
        set
        {
            // Clamped like GetPreset, so setting 5 selects preset 0.
            _idxActivePreset = Mathf.Clamp(value, 0, _presets.Length - 1);
            if (_activePreset == null)
            {
                _activePreset = new MenuColors[(int)Levels.LevelsSize];
            }
            _activePreset = _presets[_idxActivePreset];

            // Reinit the texture for the backgrounds
            InitBackgrounds();
        }
    }

    private static IDictionary<int, Texture2D> _dictionaryTextures = new Dictionary<int, Texture2D>();

    public static void InitBackgrounds()
    {
        _dictionaryTextures.Clear();
    }

    public static Texture2D GetBackground(Color color)
    {
        Color32 c = color;
        // Packs the RGBA bytes into one int. Opaque red (255,0,0,255) gives 0xFF0000FF, which is
        // negative as an int but still distinct. Colours that round to the same bytes share one
        // texture.
        int key = (c.r << 24) | (c.g << 16) | (c.b << 8) | c.a;
        if (_dictionaryTextures.ContainsKey(key))
        {
            return _dictionaryTextures[key];
        }
        else
        {
            // A 1x1 texture without mipmaps; Apply uploads the pixel so it can be stretched as a
            // flat background.
            Texture2D tRet = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            tRet.SetPixel(0, 0, color);
            tRet.Apply();
            _dictionaryTextures[key] = tRet;
            return tRet;
        }
    }

    private Texture2D[] _pictograms;
    [HideInInspector]
    public Texture2D UnknownPicto;

    /// <summary>
    /// Loads every Texture2D under Resources/gui/pictograms and keeps the one named Unknown as the
    /// fallback. If several match, the last one wins; if none matches, UnknownPicto keeps its
    /// earlier value. Returns false when nothing loads.
    /// </summary>
    public bool InitPictograms()
    {
        _pictograms = Resources.LoadAll<Texture2D>("gui/pictograms");
        foreach (Texture2D pic in _pictograms)
        {
            if (pic.name.Equals("Unknown"))
            {
                UnknownPicto = pic;
            }
        }
        return _pictograms.Length > 0;
    }

    /// <summary>
    /// The search is linear and case-sensitive. A null or unmatched name falls through to
    /// UnknownPicto, which may itself be null.
    /// </summary>
    public Texture2D GetPictogram(string name)
    {
        if (_pictograms == null)
        {
            InitPictograms();
        }

        foreach (Texture2D pic in _pictograms)
        {
            if (pic.name.Equals(name))
            {
                return pic;
            }
        }
        return UnknownPicto;
    }
}
