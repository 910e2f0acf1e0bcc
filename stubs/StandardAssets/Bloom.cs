// Stand-in for Unity's Standard Assets image effects: a camera component that is switched on and off; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Bloom : MonoBehaviour
    {
    }
}
