// Stand-in for the HBAO ambient-occlusion image effect: a camera component that is switched on and off; nothing is drawn.
using UnityEngine;

public class HBAO : MonoBehaviour
{
}
