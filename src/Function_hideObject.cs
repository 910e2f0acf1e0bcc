/*
 * Function of a library object that shows or hides one of its parts (the child named
 * _nameObjectToHide, e.g. "plage" or "margelle"); the configuration menu shows it as a checkbox.
 * The hidden state is saved with the object and copied to a clone or a replacing object.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class Function_hideObject : MonoBehaviour, Function_OS3D
{
    /// <summary>Name of the child this function shows or hides.</summary>
    public string _nameObjectToHide;
    /// <summary>True while the part is hidden.</summary>
    public bool _hide;
    /// <summary>Identifies the function among the object's hide functions (2 = the coping).</summary>
    public int id;

    private void Start()
    {
        ApplyHide();
    }

    private void ApplyHide()
    {
        Transform part = string.IsNullOrEmpty(_nameObjectToHide) ? null : transform.Find(_nameObjectToHide);
        if (part != null) part.gameObject.SetActive(!_hide);
    }

    public void SetHide(bool hide)
    {
        _hide = hide;
        ApplyHide();
    }

    public string GetPrivateName() => "Function.Hide." + _nameObjectToHide;
    public string GetFunctionName() => "Function.Hide." + _nameObjectToHide;
    public int GetFunctionId() => id;
    public string GetMenuName() => null;
    public string[] GetMenuPictograms() => new[] { "Level3_checkbox" };

    /// <summary>Toggles the part.</summary>
    public bool DoAction(GUIItemV2 item)
    {
        SetHide(!_hide);
        return true;
    }

    public bool DoValidate() => true;

    public void Load(BinaryReader buf)
    {
        SetHide(buf.ReadBoolean());
    }

    public void Save(BinaryWriter buf)
    {
        buf.Write(_hide);
    }

    public void SetGUIItem(GUIItemV2 guiItem)
    {
        if (guiItem != null) guiItem.CheckboxValue = _hide ? 1 : 0;
    }

    /// <summary>The part is shown or hidden in place: no designer UI is used.</summary>
    public void SetUI(FunctionUI_OS3D ui) { _ui = ui; }

    private FunctionUI_OS3D _ui;

    public ArrayList GetConfig() => new ArrayList { _hide };

    public void SetConfig(ArrayList config)
    {
        if (config != null && config.Count > 0 && config[0] is bool hide) SetHide(hide);
    }
}
