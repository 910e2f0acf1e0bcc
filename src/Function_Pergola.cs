using UnityEngine;

/// <summary>
/// Frame of a pergola of the ValvitorPergolas library: the material its frame parts share,
/// tinted by ObjData when the frame colour is chosen.
/// </summary>
public class Function_Pergola : MonoBehaviour
{
    public Material mat_frame;
}
