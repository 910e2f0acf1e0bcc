using UnityEngine;

/// <summary>
/// Blades ("F" kind) of a pergola of the ValvitorPergolas library: the material they share,
/// tinted by ObjData when the blade colour is chosen.
/// </summary>
public class PergolaFBlades : MonoBehaviour
{
    public Material mat_blades;
}
