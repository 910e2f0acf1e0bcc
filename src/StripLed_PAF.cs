/*
 * Builds and maintains one LED strip per pergola bay under a shared "stripled" pivot, and colours
 * it from a hue chart texture. Init must run first: it stores the parent configurator and its hue
 * chart, which RootStripLed, Build and UpdateColors all read. Build places and scales the strip
 * for a bay, then reapplies colour, renderer state and the parent's light range and day/night
 * lights. HasStripLed and StripLedHueIndex are the persisted state: LoadOption/SaveOption write
 * both, while GetConfig/SetConfig carry only the hue index.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zalnorel.Global;

// ReSharper disable once CheckNamespace

public class StripLed_PAF : MonoBehaviour, IPergolaAutoFeet
{
    public GameObject meshRef;
    public GameObject fakeLightRef;
    public Material fakeLightMat;
    public Color[] neonColors;

    /// <summary>
    /// Lazily resolves the "stripled" child of the parent's RootPivot, creating it with an identity
    /// local transform if absent, and caches it; reading it before Init dereferences an unset _paf.
    /// </summary>
    public Transform RootStripLed
    {
        get
        {
            if (_rootStripLed != null) return _rootStripLed;

            _rootStripLed = _paf.RootPivot.Find("stripled");
            if (_rootStripLed == null)
            {
                _rootStripLed = new GameObject("stripled").transform;
                _rootStripLed.parent = _paf.RootPivot;
                _rootStripLed.localPosition = Vector3.zero;
                _rootStripLed.localRotation = Quaternion.identity;
                _rootStripLed.localScale = Vector3.one;
            }

            return _rootStripLed;
        }
        set => _rootStripLed = value;
    }

    public bool HasStripLed { get; set; }

    public float StripLedHueIndex { get; set; }

    public float bladeSizeLimit;

    private FunctionConf_PergolaAutoFeet _paf;

    private Texture2D _texBackground;
    private Transform _rootStripLed;

    /// <summary>
    /// Sets every strip object's active state directly to the night flag, so strips show only at
    /// night.
    /// </summary>
    public void CheckLights(bool _night)
    {
        foreach (Transform s in RootStripLed)
        {
            var active = _night;
            s.gameObject.SetActive(active);
        }
        
    }  

    /// <summary>
    /// Children are copied to a list first so that destroying them does not alter the transform's
    /// child list while it is being enumerated.
    /// </summary>
    public void Clear()
    {
        var lst = new List<GameObject>();
        foreach (Transform child in RootStripLed)
            lst.Add(child.gameObject);

        foreach (var r in lst)
            DestroyImmediate(r);
    }

    /// <summary>
    /// The initial colour samples row 1 of the hue chart at hue × width, clamped to [1, width];
    /// e.g. hue 0.5 on a 256-wide chart reads x = 128. Without a chart the material colour is left
    /// unchanged.
    /// </summary>
    public void Init(Transform parent, FunctionConf_PergolaAutoFeet origin)
    {
        _paf = origin;
        _texBackground = _paf.TexHueChart;
        if (_texBackground != null)
        {
            fakeLightMat.color = _texBackground.GetPixel((int)Mathf.Clamp(StripLedHueIndex * _texBackground.width, 1, _texBackground.width), 1);
        }
    }

    /// <summary>
    /// An iterator: nothing runs until the caller enumerates it, and it yields no frames, finishing
    /// in one step or stopping at once when the option is off.
    /// </summary>
    public IEnumerator Build(FunctionConf_PergolaAutoFeet.Bay bay, Vector4 nsew)
    {
        if (!HasStripLed) yield break;

         // The bay name keys the strip, so a rebuild reuses the existing object rather than adding
         // another.
         var stripName = bay.Name + "_stripled";
        var strip = RootStripLed.Find(stripName);

        if (strip == null)
        {
            strip = Instantiate(fakeLightRef).transform;
            strip.name = stripName;
            strip.parent = RootStripLed;
            ObjData.FixShaders(strip.gameObject);
        }

        // Centred on the bay footprint and raised a quarter of the beam height above the pergola
        // height.
        strip.localPosition = bay.Pos3D + new Vector3(bay.Width / 2, _paf.Height + (_paf.beamSizeH / 4), bay.Depth / 2);
        strip.localRotation = Quaternion.identity;
        // Shrunk by one foot size in width and depth so the strip sits inside the feet.
        strip.localScale = new Vector3(bay.Width - _paf.feetSize, 1, bay.Depth - _paf.feetSize);

        var blade = _paf.GetOptionByType(typeof(Blade_PAF)) as Blade_PAF;
        if (blade != null)
        {
            // The alpha texture tiles twice along the axis chosen by the blade orientation when
            // the bay has a beam, e.g. (2, 1) when BladesOrientation is true; otherwise it is
            // reset to (1, 1).
            if (_paf.HasBeam(bay, blade.BladesOrientation))
            {
                fakeLightMat.SetTextureScale("_AlphaTex", new Vector2(blade.BladesOrientation ? 2 : 1, blade.BladesOrientation ? 1 : 2));
            }
            else
            {
                fakeLightMat.SetTextureScale("_AlphaTex", new Vector2(1f, 1f));
            }

            // The prefab may carry its renderer on the root or on its first child; both branches
            // handle that shape.
            if (strip.GetComponent<Renderer>())
            {
                strip.GetComponent<Renderer>().material = fakeLightMat;
            }
            else
            {
                strip.GetChild(0).GetComponent<Renderer>().material = fakeLightMat;
            }

            if (strip.GetComponent<Renderer>())
            {
                strip.gameObject.AddComponent<ApplyShader>();
            }
            else
            {
                strip.GetChild(0).gameObject.AddComponent<ApplyShader>();
            }
        }


        GetComponent<FunctionConf_PergolaAutoFeet>()
            .UpdateLightRange();
        // Colour and visibility are reapplied after placement so a newly created strip matches the
        // current hue.
        UpdateColors();
        UpdateState();

        GetComponent<FunctionConf_PergolaAutoFeet>()
            .UpdateLights(Zalnorel.Global.PC.objMontage.GetSM().NightMode ? DayNightModeEnum.Night : DayNightModeEnum.Day);

    }

    public void LoadOption(BinaryReader buf)
    {
        HasStripLed = buf.ReadBoolean();
        StripLedHueIndex = buf.ReadSingle();
    }

    public void SaveOption(BinaryWriter buf)
    {
        buf.Write(HasStripLed);
        buf.Write(StripLedHueIndex);
    }

    public ArrayList GetConfig()
    {
        ArrayList al = new();
        al.Add(StripLedHueIndex);
        return al;
    }

    public void SetConfig(ArrayList al)
    {
        var ale = 0;
        StripLedHueIndex = (float)al[ale++];
    }

    /// <summary>
    /// Samples row 1 of the hue chart at ceil(width × hue), e.g. 256 × 0.25 = 64. The opaque sample
    /// is written to the parent's TexHue before its alpha drops to 0.75 for the strip renderers;
    /// lights get the separate copy cl, which keeps the sampled alpha.
    /// </summary>
    public void UpdateColors()
    {
        if (_texBackground != null)
        {
            var bg = Mathf.CeilToInt(_texBackground.width * StripLedHueIndex);
            var c = _texBackground.GetPixel(bg, 1);
            var cl = _texBackground.GetPixel(bg, 1);

            _paf.TexHue.SetPixel(1, 1, c);
            _paf.TexHue.Apply(true);
            c.a = 0.75f;

            foreach (Transform child in RootStripLed)
            {
                var rndr = child.GetComponentsInChildren<Renderer>();
                foreach (var r in rndr)
                {
                    r.material.color = c;
                }
                var lights = child.GetComponentsInChildren<Light>();
                foreach (var l in lights)
                {
                    l.color = cl;
                }
            }
        }
    }

    /// <summary>
    /// Forces the renderer visible on each strip, on the root or on its first child.
    /// </summary>
    public void UpdateState()
    {
        foreach (Transform child in RootStripLed)
        {
            if (child.GetComponent<Renderer>())
            {
                child.GetComponent<Renderer>().enabled = true;
            }
            else
            {
                child.GetChild(0).GetComponent<Renderer>().enabled = true;
            }
        }
    }
}
