/*
 * Recolors a lamp's lights and bulb and adjusts its light range from the montage lighting panel.
 * Awake runs Init, which subscribes to the static Function_SwitchLight.SwitchAction and caches the
 * child lights and the bulb renderer. OnEnable subscribes to the panel's color picker and power
 * slider. Range values are forwarded to the Function_SwitchLight on the same GameObject, which
 * owns and applies them. Every frame Update reapplies the tint and copies the last switch state
 * onto the configuration button. Save and Load persist the ranges and the tint.
 */
using Zalnorel;
using System;
using System.Collections;
using RentaRa.Managers;
using RentaRa.UI.Montage;
using UnityEngine;
using UnityEngine.Events;

public class Function_AdjustLightRange : MonoBehaviour, Function_OS3D
{
    /// <summary>
    /// Owns the actual range values. It is assigned only in Start, so LightRange, GlowRange, Load,
    /// Save and the range-change methods need Start to have run first.
    /// </summary>
    private Function_SwitchLight _funcSwitchLight;
    public int Id = 0;

    private ObjBehav objBehav;

    private ConfigurationButton _guiItem;
    /// <summary>
    /// Holds the last state raised through Function_SwitchLight.SwitchAction. Update copies it onto
    /// the configuration button's EnableUI every frame.
    /// </summary>
    private bool _switchState;

    private Light[] lights;
    /// <summary>
    /// Stored tint. It is the only color written by Save and returned by GetConfig.
    /// </summary>
    private Color ledColor = Color.white;
    private Material bulbMaterial;
    private Renderer bulbRenderer;
    private MeshRenderer bulbMeshRenderer;
    public Color _color
    {
        // Reading gives the stored tint only in night mode and white otherwise. In day mode every
        // light and the bulb are tinted white while ledColor keeps its value.
        get => MontageController.sm.NightMode ? ledColor : Color.white ;
        set => ledColor = value;
    }

    // Getters Setters for light informations
    public float LightRangeOrigin
    {
        get { return _funcSwitchLight.RangeLightOrigin; }
    }

    public float LightRange
    {
        get { return _funcSwitchLight.RangeLight; }
        set { _funcSwitchLight.RangeLight = value; }
    }

    public float GlowRange
    {
        get { return _funcSwitchLight.RangeGlow; }
        set { _funcSwitchLight.RangeGlow = value; }
    }

    /// <summary>
    /// Called by the color picker event and, every frame, by SetupBulb. The new color is stored
    /// only while the ObjBehav is active, but the current _color is applied either way. It goes to
    /// lights named "light" or whose parent is named "light", and to the bulb's _Huetint.
    /// </summary>
    private void ChangeLight(Color color)
    {
        if (objBehav != null && objBehav._isActive) { _color = color; }
        foreach (Light l in lights)
        {
            if (l != null)
            {
                if (l.transform.name == "light" || l.transform.parent?.name == "light")
                {
                    l.color = _color;
                }
            }
        }

        if (bulbMeshRenderer != null && bulbMeshRenderer.material != null)
        {
            bulbMeshRenderer.material.SetColor("_Huetint", _color);
        }
    }

    /// <summary>
    /// Works like ChangeLight but stores the color unconditionally. Load, SetConfig and the
    /// default-config paths use it.
    /// </summary>
    private void SetupLight(Color color)
    {
        _color = color;

        foreach (Light l in lights)
        {
            if (l != null)
            {
                if (l.transform.name == "light" || l.transform.parent?.name == "light")
                {
                    l.color = _color;
                }
            }
        }

        if (bulbMeshRenderer != null && bulbMeshRenderer.material != null)
        {
            bulbMeshRenderer.material.SetColor("_Huetint", _color);
        }
    }

    private void Awake()
    {
        Init();
    }

    private void OnDestroy()
    {
        Function_SwitchLight.SwitchAction-=ChangeSwitchBoolState;
    }

    private void Init()
    {
        // Removing before adding keeps a single subscription when Init runs again from SetConfig
        // or the default-config methods.
        Function_SwitchLight.SwitchAction-=ChangeSwitchBoolState;
        Function_SwitchLight.SwitchAction+=ChangeSwitchBoolState;

        // Cached per Init call, so lights added later are not tinted until Init runs again.
        lights = GetComponentsInChildren<Light>();

        Transform bulb = transform.Find("bulb");

        if (bulb != null)
        {
            bulbMeshRenderer = bulb.GetComponent<MeshRenderer>();
        }

    }

    private void SetupObjBehav()
    {
        objBehav = gameObject.GetComponent<ObjBehav>();
    }

    private void Start()
    {
        _funcSwitchLight= gameObject.GetComponent<Function_SwitchLight>();
        SetupObjBehav();
    }

    private void Update()
    {

        // Unity's overloaded equality makes a destroyed component compare equal to null. This
        // matters because SetGUIItem calls Update directly.
        if (this == null) { return; }
        
        SetupBulb();

        if (_guiItem != null)
        {
            _guiItem.EnableUI = _switchState;

        }
        
    }

    private void ChangeSwitchBoolState(bool state)
    {
        _switchState = state;
    }


    private void OnEnable()
    {
        // Every enabled instance subscribes, so one color or slider change reaches each enabled
        // lamp. The handlers then check ObjBehav._isActive.
        MontageManager.Instance.CanvasMontage.AdjustingLightUI.ColorPickerSlider.OnColorChanged +=ChangeLight;
        MontageManager.Instance.CanvasMontage.AdjustingLightUI.SliderControllerLightPower.OnValueChanged +=ChangeLightRange;
    }

    private void OnDisable()
    {
        MontageManager.Instance.CanvasMontage.AdjustingLightUI.ColorPickerSlider.OnColorChanged -= ChangeLight;
        MontageManager.Instance.CanvasMontage.AdjustingLightUI.SliderControllerLightPower.OnValueChanged -= ChangeLightRange;
    }

    public string GetPrivateName()
    {
        // Objects whose name contains "lumin" use one text key; every other object uses the
        // ".Pool" key.
        return gameObject.name.Contains("lumin") ? "Function.Light.AdjustRangeAndColor" : "Function.Light.AdjustRangeAndColor.Pool";
    }

    // Gets the name for GUI purposes
    public string GetFunctionName()
    {
        return TextManager.GetText(GetPrivateName());
    }

    // Gets the menu id. Every function comes with a menu id
    public int GetFunctionId()
    {
        return Id;
    }

    // Gets the menu name.
    public string GetMenuName()
    {
        return null;
    }

    // Gets the menu item pictograms
    public string[] GetMenuPictograms()
    {
        return null;
    }

    public bool DoAction(GUIItemV2 item)
    {
        MontageManager.Instance.CanvasMontage.AdjustingLightUI.OpenColorPickerMode();
        return true;
    }

    /// <summary>
    /// Runs every frame: it resets the bulb shader floats and reapplies the tint. Alpha zero can
    /// only come from the night-mode branch of _color, since day mode reads white. In that case
    /// white is applied and, if the object is active, stored as the new tint.
    /// </summary>
    private void SetupBulb()
    {
        if (bulbMeshRenderer != null)
        {
            bulbMeshRenderer.material.SetFloat("_Emission",0.4f);
            bulbMeshRenderer.material.SetFloat("_Lightwarping",1.0f);
        }
        
        if (_color.a == 0.0f)
        {
            ChangeLight(Color.white);
            return;
        }

        ChangeLight(ledColor);
    }

    public bool DoValidate()
    {
        return false;
    }

    //DATA HANDLING 
    public void Load(System.IO.BinaryReader buf)
    {

        if(!LibraryLoaderManager.CompareNumsVersions(Global.PC.objMontage.VersionCubFile,"2.0.0.001"))
        {
            // Field order must match Save: light range, glow range, then r, g, b, a, each as a
            // double.
            _funcSwitchLight.RangeLight = (float) buf.ReadDouble();
            _funcSwitchLight.RangeGlow = (float) buf.ReadDouble();

            Color c;
            c.r = (float) buf.ReadDouble();
            c.g = (float) buf.ReadDouble();
            c.b = (float) buf.ReadDouble();
            c.a = (float) buf.ReadDouble();

            SetupLight(c);
        }
    }

    public void Save(System.IO.BinaryWriter buf)
    {
        // Writes ledColor rather than _color, so the tint chosen at night survives a save made in
        // day mode.
        buf.Write((double) _funcSwitchLight.RangeLight);
        buf.Write((double) _funcSwitchLight.RangeGlow);
        buf.Write((double) ledColor.r);
        buf.Write((double) ledColor.g);
        buf.Write((double) ledColor.b);
        buf.Write((double) ledColor.a);
    }

    // Ignore
    public void SetGUIItem(GUIItemV2 guiItem)
    {
    }
    public void SetGUIItem(ConfigurationButton guiItem)
    {
        _guiItem = guiItem;
        Update();
    }

    public void SetUI(FunctionUI_OS3D ui)
    {
    }

    // Config need for viz 3D
    public System.Collections.ArrayList GetConfig()
    {
        ArrayList l = new ArrayList();
        l.Add(ledColor);
        return l;
    }

    public void SetConfig(ArrayList config)
    {
        // The color is stored through the setter, then compared through the getter. So the
        // all-transparent check replaces the color with white only in night mode.
        _color = (Color)config[0];
        Init();
        SetupObjBehav();
        if (_color == new Color(0f,0f,0f,0f)) { _color = Color.white; }
        SetupLight(_color);
    }

    public System.Collections.IEnumerator SetDefaultConfigRoutine()
    {
        // Waits until the end of the frame before resetting, unlike SetDefaultConfig, and does not
        // refresh the ObjBehav reference.
        yield return new WaitForEndOfFrame();
        _color = Color.white;
        Init();
        SetupLight(_color);
        LightRange = LightRangeOrigin;
    }

    public void SetDefaultConfig()
    {
        _color = Color.white;
        Init();
        SetupObjBehav();
        SetupLight(_color);
        LightRange = LightRangeOrigin;
    }

    public void ChangeLightRange(float value)
    {
        // Maps the slider value linearly: 500 gives 254.9, 250 gives 127.45 and 0 gives 0. The
        // value is ignored while the ObjBehav is inactive or missing.
        if (objBehav != null && objBehav._isActive) { LightRange = (value / 500 * 254.9f + 0f); }
    }

    public void ChangeLightRangeDirectly(float value)
    {
        // Uses the same mapping as ChangeLightRange, without the active check.
        LightRange = (value / 500 * 254.9f + 0f);
    }
}
