// Stand-in for HighlightingSystem (outline highlighting of 3D objects): only the members the project calls. Plain: state kept, nothing drawn.
using UnityEngine;

namespace HighlightingSystem
{
    /// <summary>Marks its object for highlighting; the project switches the flashing on and off.</summary>
    public class Highlighter : MonoBehaviour
    {
        public bool IsFlashing { get; private set; }

        public void FlashingOn() => IsFlashing = true;
        public void FlashingOff() => IsFlashing = false;

        /// <summary>Called after the object's meshes change; nothing is drawn here, so there is nothing to rebuild.</summary>
        public void ReinitMaterials() { }
    }

    /// <summary>The camera component that draws highlights; the project only enables or disables it.</summary>
    public class HighlightingRenderer : MonoBehaviour
    {
    }
}
