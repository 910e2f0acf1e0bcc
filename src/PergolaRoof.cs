using UnityEngine;

/// <summary>
/// Roof of a pergola of the ValvitorPergolas library: the material the roof shares,
/// tinted by ObjData when the roof colour is chosen.
/// </summary>
public class PergolaRoof : MonoBehaviour
{
    public Material mat_roof;
}
