/*
 * Contract of the configurable functions carried by the library objects (Function_* components):
 * their names and menu place in the configuration menu, the action they run, their saved data and
 * their configuration copied between objects. Some functions also take the newer
 * ConfigurationButton UI or a configuration from a simulation file; the extension methods below
 * reach those members on the functions that declare them, and give the plain behaviour otherwise.
 * FunctionUI_OS3D is the designer UI a function opens.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using RentaRa.UI.Montage;
using UnityEngine;

public interface Function_OS3D
{
    /// <summary>Internal name, used as a text key and to order the menu buttons.</summary>
    string GetPrivateName();
    /// <summary>Text key of the button label.</summary>
    string GetFunctionName();
    int GetFunctionId();
    /// <summary>"a/b/c" path of the side menu holding the button, or null.</summary>
    string GetMenuName();
    string[] GetMenuPictograms();
    bool DoAction(GUIItemV2 item);
    bool DoValidate();
    void Load(BinaryReader buf);
    void Save(BinaryWriter buf);
    void SetGUIItem(GUIItemV2 guiItem);
    void SetUI(FunctionUI_OS3D ui);
    ArrayList GetConfig();
    void SetConfig(ArrayList config);
}

public interface FunctionUI_OS3D
{
    bool DoActionUI(GameObject go, GUIItemV2 item);
    bool DoValidateUI();
}

public static class Function_OS3DExtensions
{
    private static MethodInfo Find(Function_OS3D f, string name, System.Type arg)
    {
        if (f == null) return null;
        var types = arg == null ? System.Type.EmptyTypes : new[] { arg };
        return f.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, types, null);
    }

    /// <summary>True when the function runs from the ConfigurationButton UI (DoAction(ConfigurationButton)).</summary>
    public static bool HasNewUIReference(this Function_OS3D f)
    {
        MethodInfo m = Find(f, "HasNewUIReference", null);
        return m != null && (bool)m.Invoke(f, null);
    }

    /// <summary>Runs the function from a ConfigurationButton; a function without that UI runs its plain action.</summary>
    public static bool DoAction(this Function_OS3D f, ConfigurationButton button)
    {
        MethodInfo m = Find(f, "DoAction", typeof(ConfigurationButton));
        if (m != null) return (bool)m.Invoke(f, new object[] { button });
        return f.DoAction(new GUIItemV2());
    }

    /// <summary>Hands the function its ConfigurationButton, for the functions that keep one.</summary>
    public static void SetGUIItem(this Function_OS3D f, ConfigurationButton button)
    {
        MethodInfo m = Find(f, "SetGUIItem", typeof(ConfigurationButton));
        if (m != null) m.Invoke(f, new object[] { button });
    }

    /// <summary>Applies a configuration read from a simulation file (SetConfig2), else the plain SetConfig.</summary>
    public static void SetConfig2(this Function_OS3D f, ArrayList config)
    {
        MethodInfo m = Find(f, "SetConfig2", typeof(ArrayList));
        if (m != null) m.Invoke(f, new object[] { config });
        else f.SetConfig(config);
    }
}
