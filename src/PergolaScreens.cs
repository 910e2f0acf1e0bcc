using UnityEngine;

/// <summary>
/// Screens of a pergola of the ValvitorPergolas library: the material the screens share
/// (none when the model has no screens), tinted by ObjData when the screen colour is chosen.
/// </summary>
public class PergolaScreens : MonoBehaviour
{
    public Material mat_screens;
}
