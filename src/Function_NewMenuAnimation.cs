/*
 * Function of a shelter whose animation (the "video marketing" opening) is driven from the shelter
 * designer's functions menu (NewGUIMenuShelterFunctions): FunctionName is the text key of its button
 * and of the slider's title. Its button opens the shelter designer with that menu; the animation
 * position itself is kept and saved by Function_ShelterDesigner, so this function saves nothing.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class Function_NewMenuAnimation : MonoBehaviour, Function_OS3D
{
    public string FunctionName = "NewGUIMenuShelterFunctions.ShelterAnim";

    public string GetPrivateName() => FunctionName;
    public string GetFunctionName() => TextManager.GetText(FunctionName);
    public int GetFunctionId() => 0;
    public string GetMenuName() => null;
    public string[] GetMenuPictograms() => null;

    /// <summary>Opens the object's shelter designer; the item's text selects the functions menu.</summary>
    public bool DoAction(GUIItemV2 item) => GetComponent<Function_ShelterDesigner>().DoAction(item);

    public bool DoValidate() => GetComponent<Function_ShelterDesigner>().DoValidate();

    public void Load(BinaryReader buf) { }
    public void Save(BinaryWriter buf) { }
    public void SetGUIItem(GUIItemV2 guiItem) { }
    public void SetUI(FunctionUI_OS3D ui) { }
    public ArrayList GetConfig() => null;
    public void SetConfig(ArrayList config) { }
}
