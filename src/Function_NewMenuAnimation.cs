using UnityEngine;

/// <summary>
/// Put on an object with an animation driven from the shelter designer's functions menu
/// (NewGUIMenuShelterFunctions): FunctionName is the text key of the slider's title.
/// </summary>
public class Function_NewMenuAnimation : MonoBehaviour
{
    public string FunctionName = "NewGUIMenuShelterFunctions.ShelterAnim";
}
