/*
 * Switches a lamp's lights on and off and scales their ranges. Start caches the child named
 * "light" and the lights below it, records the original ranges multiplied by BaseScaleFactor, and
 * sets Switch from the current night mode. Setting Switch does four things: it enables or disables
 * the lights and the "glow" light, sets shadow casting on the lamp meshes, updates the night-mode
 * materials and raises the static SwitchAction. Every subscriber receives SwitchAction whichever
 * lamp raised it. Function_AdjustLightRange edits and saves the ranges, since Load and Save here
 * write nothing.
 */
using System.Collections;
using UnityEngine;
using RentaRa.Managers;
using Zalnorel;

[RequireComponent(typeof(Light))]
public class Function_SwitchLight : MonoBehaviour, Function_OS3D
{
    private Light[] lightChildrens;
    private Light lightParent;

    public int Id = 0;

    //passe dans l'etat night pour l'animation on/off
    public  static System.Action<bool> SwitchAction;

    private bool _switch;
    private float _rangeLight;
    private float _rangeGlow;

    public bool Switch
    {
        get { return _switch; }
        set
        {
            _switch = value;
            UpdateLightState();
            UpdateLightShadowCasting();
            UpdateLightMaterial();

            InvokeSwitchEvent();
        }
    }

    private void InvokeSwitchEvent()
    {
        SwitchAction?.Invoke(Switch);
    }

    /// <summary>
    /// Light range at Start times BaseScaleFactor. Function_AdjustLightRange restores RangeLight to
    /// it on default config.
    /// </summary>
    public float RangeLightOrigin { get; set; }
    public float RangeLight
    {
        get { return _rangeLight; }
        set
        {
            _rangeLight = value;
            UpdateLightScale();
        }
    }
    public float RangeGlow
    {
        get { return _rangeGlow; }
        set
        {
            _rangeGlow = value;
            Transform t = transform.Find("glow");
            if (t != null)
            {
                // Glow lights use five times the stored value, scaled by local X scale over
                // BaseScaleFactor. For example, stored 2, scale 1 and factor 4 give 2.5.
                t.GetComponent<Light>().range = _rangeGlow * 5 * transform.localScale.x / Global.PC.objSceneControl.BaseScaleFactor;
            }
        }
    }

    //détection de la lumière parent
    private void Start()
    {
        //assignation of the parent light and childrens
        lightParent = transform.Find("light").GetComponent<Light>();
        lightChildrens = transform.Find("light").GetComponentsInChildren<Light>();

        //Ranges init
        RangeLightOrigin = lightParent.range * Global.PC.objSceneControl.BaseScaleFactor;
        // Assigned to the field, not the property, so Start does not rescale the lights.
        _rangeLight = RangeLightOrigin;

        Transform glow = transform.Find("glow");

        if (glow != null)
        {
            // Divided by 5 to undo the factor applied in RangeGlow. A range of 3 with factor 2
            // stores 1.2, and 1.2 × 5 × 1 / 2 gives 3 back at local X scale 1.
            _rangeGlow = glow.GetComponent<Light>().range * Global.PC.objSceneControl.BaseScaleFactor / 5f;
        }

        // Going through the property applies the full state update and raises SwitchAction once at
        // start.
        Switch = Global.PC.objMontage.GetSM().NightMode;
    }

    private void Update()
    {
        // Refreshed every frame so the cached lights follow changes in the "light" hierarchy.
        lightParent = transform.Find("light").GetComponent<Light>();
        lightChildrens = transform.Find("light").GetComponentsInChildren<Light>();
    }

    public string GetPrivateName()
    {
        if (name.Contains("lumin"))
        {
            // The key names the action the button will perform, so a lamp that is on offers
            // switching off.
            return Switch ? "Function.Light.SwitchOff" : "Function.Light.SwitchOn";
        }
        else
        {
            return Switch ? "Function.Light.SwitchOff.Pool" : "Function.Light.SwitchOn.Pool";
        }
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

    // Perform the action. Return true if the interface has to be updated
    public bool DoAction(GUIItemV2 item)
    {
        // Switch is not changed here. Switching on forces night mode, and the requested state goes
        // out through UsefullEvents.FireNightMode.
        if(!Switch) { Global.PC.objMontage.GetSM().DayNightMode = DayNightModeEnum.Night; }

        UsefullEvents.FireNightMode(!Switch);

        return true;
    }

    public bool DoValidate()
    {
        return true;
    }

    public void Load(System.IO.BinaryReader buf)
    {
    }

    public void Save(System.IO.BinaryWriter buf)
    {
    }

    // Ignore
    public void SetGUIItem(GUIItemV2 guiItem)
    {
    }

    public void SetUI(FunctionUI_OS3D ui)
    {
    }

    // Config need for viz 3D
    public System.Collections.ArrayList GetConfig()
    {
        // Order matters: SetConfig reads the range at index 0 and the glow at index 1.
        System.Collections.ArrayList l = new System.Collections.ArrayList();
        l.Add(RangeLight);
        l.Add(RangeGlow);

        return l;
    }

    public void SetConfig(System.Collections.ArrayList config)
    {
        // Unboxing requires the entries to be boxed floats.
        RangeLight = (float) config[0];
        RangeGlow = (float) config[1];
    }

    //Update Light States
    public void UpdateLightState()
    {
        // Sets the state of the lights
        if (transform.Find("light") != null)
        {
            // Uses the cached lights, so Start must have run.
            lightParent.enabled = Switch;
            foreach (Light child in lightChildrens)
            {
                child.enabled = Switch;
            }
        }

        Transform glow = transform.Find("glow");

        if (glow != null)
        {
            glow.GetComponent<Light>().enabled = Switch;
        }
    }

    //Update Light Shadows
    public void UpdateLightShadowCasting()
    {
        // Shadows follow night mode, not Switch. In night mode structure, terre and bulb cast no
        // shadows.
        bool en = Global.PC.objMontage.GetSM().NightMode;
        Transform structure = transform.Find("structure");
        if (structure != null)
        {
            structure.GetComponent<MeshRenderer>().shadowCastingMode = (en) ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.On;
        }

        Transform terre = transform.Find("terre");

        if (terre != null)
        {
            terre.GetComponent<MeshRenderer>().shadowCastingMode = (en) ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.On;
        }

        Transform bulb = transform.Find("bulb");

        if (bulb != null)
        {
            bulb.GetComponent<MeshRenderer>().shadowCastingMode = (en) ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.On;
        }
    }


    // Update Light Scaling
    public void UpdateLightScale()
    {
        // Sets the range of the light
        lightParent.range = (RangeLight * transform.localScale.x / Global.PC.objSceneControl.BaseScaleFactor);

        // Every child light gets the same range as the parent. For example, RangeLight 10, local X
        // scale 2 and factor 4 give 5.
        foreach (Light child in lightChildrens)
        {
            child.range = (RangeLight * transform.localScale.x / Global.PC.objSceneControl.BaseScaleFactor);
        }

        Transform glow = transform.Find("glow");

        if (glow != null)
        {
            glow.GetComponent<Light>().range = (RangeGlow * 5 * transform.localScale.x / Global.PC.objSceneControl.BaseScaleFactor);
        }
    }


    // Update Emissive Materials
    public void UpdateLightMaterial()
    {
        bool en = Global.PC.objMontage.GetSM().NightMode;
        // Every Modifier_MaterialNightMode below the lamp receives the night-mode flag, not the
        // switch state.
        foreach (Modifier_MaterialNightMode modifier in GetComponentsInChildren<Modifier_MaterialNightMode>())
        {
            modifier.UpdateMaterialNightMode(en);
        }
    }
}
