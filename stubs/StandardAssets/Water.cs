// Stand-in for Unity's Standard Assets water: the component keeps its reflection layers; nothing is drawn.
using UnityEngine;

public class Water : MonoBehaviour
{
    public LayerMask m_ReflectLayers;
}
