/*
 * Sun and ambient lighting of the montage: the time of day (LightTime, an hour angle in degrees,
 * -78 = 7 h 30, 0 = noon, 78 = 21 h), the sun's azimuth (0..359), the ambient luminosity
 * (0..0.9), the day / models-night / night mode, and the power of the objects' own lights at
 * night (LightPower, 0..254.9, in percent of each light's range as placed). Each change turns the
 * sun and raises OnLightChange with the resulting sun colour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zalnorel.Global;

public class LightConfiguration : MonoBehaviour
{
    public static event Action<Color> OnLightChange;

    public const float MinTime = -78f, MaxTime = 78f;
    public const float MinLuminosity = 0f, MaxLuminosity = 0.9f;
    public const float MinPower = 0f, MaxPower = 254.9f;

    [SerializeField] private Light sunLight;
    [SerializeField] private Light ambientLight;
    [SerializeField] private GameObject orientationGizmo;
    [SerializeField] private Transform floorShadows;
    [SerializeField] private Color dayColor = new Color(1f, 0.96f, 0.9f, 1f);
    [SerializeField] private Color duskColor = new Color(1f, 0.6f, 0.35f, 1f);
    [SerializeField] private float nightAmbient = 0.1f;

    private float _time;
    private float _azimut;
    private float _luminosity = 0.4f;
    private float _power = 100f;
    private DayNightModeEnum _mode = DayNightModeEnum.Day;
    private Vector3 _floorShadowsBaseScale = Vector3.one;
    private readonly List<KeyValuePair<Light, float>> _lightRanges = new List<KeyValuePair<Light, float>>();

    public float LightTime => _time;
    public float LightAzimut => _azimut;
    public float LightLuminosity => _luminosity;
    public float LightPower => _power;
    public DayNightModeEnum DayNightMode => _mode;

    private void Awake()
    {
        PC.objLightConfiguration = this;
        if (floorShadows == null)
        {
            GameObject fs = GameObject.Find("MainWithLibs/MainScene/lightEffects/floorShadows");
            if (fs != null) floorShadows = fs.transform;
        }
        if (floorShadows != null) _floorShadowsBaseScale = floorShadows.localScale;
        if (sunLight == null)
        {
            GameObject spec = GameObject.Find("SpecLight");
            if (spec != null) sunLight = spec.GetComponent<Light>();
        }
        ApplyLights();
    }

    public void InitLightTime(float t) { _time = Mathf.Clamp(t, MinTime, MaxTime); ApplyLights(); }
    public void initAzimut(float a) { _azimut = ((a % 360f) + 360f) % 360f; ApplyLights(); }
    public void InitLightLuminosity(float l) { _luminosity = Mathf.Clamp(l, MinLuminosity, MaxLuminosity); ApplyLights(); }

    public void ChangeLightTimeAbsolute(float t) => InitLightTime(t);
    public void ChangeLightTimeRelative(float d) => InitLightTime(_time + d);

    public void ChangeAzimutAbsolute(float a) { _azimut = Mathf.Clamp(a, 0f, 359f); ApplyLights(); }
    public void ChangeAzimutRelative(float d) => initAzimut(_azimut + d);

    public void ChangeLightLuminosityAbsolute(float l) => InitLightLuminosity(l);
    public void ChangeLightLuminosityRelative(float d) => InitLightLuminosity(_luminosity + d);

    /// <summary>Hour of the day (7.5 .. 21) that LightTime stands for.</summary>
    public float GetHour() => _time < 0 ? _time * 0.0576923076f + 12f : _time * 0.115384616f + 12f;

    public bool IsOrientationShown() => orientationGizmo != null && orientationGizmo.activeSelf;

    public void ShowOrientation(bool show)
    {
        if (orientationGizmo == null) return;
        orientationGizmo.SetActive(show);
        orientationGizmo.transform.rotation = Quaternion.Euler(0f, _azimut, 0f);
    }

    /// <summary>
    /// Day: sun and ambient from the time and luminosity, objects' lights off. Models-night: the
    /// photo stays in daylight, only the objects' lights are on. Night: sun off, low ambient.
    /// </summary>
    public void UpdateNightMode(DayNightModeEnum mode)
    {
        _mode = mode == DayNightModeEnum.ForceNight ? DayNightModeEnum.Night : mode == DayNightModeEnum.ForceDay ? DayNightModeEnum.Day : mode;
        ApplyLights();
        ApplyObjectLightsPower();
    }

    /// <summary>Notes every object light with its range as placed, the base of LightPower.</summary>
    public void PopulateLightRangesList()
    {
        _lightRanges.Clear();
        foreach (Function_SwitchLight f in FindObjectsOfType<Function_SwitchLight>())
        {
            foreach (Light l in f.GetComponentsInChildren<Light>(true))
            {
                _lightRanges.Add(new KeyValuePair<Light, float>(l, l.range * 100f / Mathf.Max(_power, 0.01f)));
            }
        }
    }

    /// <summary>Sets the objects' light power (percent of their placed range).</summary>
    public void ChangeLightPower(float power)
    {
        _power = Mathf.Clamp(power, MinPower, MaxPower);
        ApplyObjectLightsPower();
    }

    private void ApplyObjectLightsPower()
    {
        foreach (KeyValuePair<Light, float> pair in _lightRanges)
        {
            if (pair.Key != null) pair.Key.range = pair.Value * _power / 100f;
        }
    }

    /// <summary>Fits the floor shadows plane to the current scene scale.</summary>
    public void RebuildFloorShadows()
    {
        if (floorShadows == null) return;
        float scale = PC.objSceneControl != null ? PC.objSceneControl.CurrentScale : 1f;
        floorShadows.localScale = _floorShadowsBaseScale * scale;
    }

    private void ApplyLights()
    {
        // Sun elevation: 90° at noon down to 12° at the ends of the day.
        float elevation = 90f - Mathf.Abs(_time);
        float dusk = Mathf.Clamp01(Mathf.Abs(_time) / MaxTime);
        Color sunColor = Color.Lerp(dayColor, duskColor, dusk * dusk);
        bool night = _mode == DayNightModeEnum.Night;

        if (sunLight != null)
        {
            sunLight.transform.rotation = Quaternion.Euler(elevation, _azimut + _time, 0f);
            sunLight.color = sunColor;
            sunLight.intensity = night ? 0f : 1f;
            sunLight.enabled = !night;
        }
        if (ambientLight != null)
        {
            ambientLight.intensity = night ? nightAmbient : _luminosity;
        }
        if (orientationGizmo != null)
        {
            orientationGizmo.transform.rotation = Quaternion.Euler(0f, _azimut, 0f);
        }
        OnLightChange?.Invoke(night ? Color.black : sunColor * (0.5f + _luminosity));
    }
}
