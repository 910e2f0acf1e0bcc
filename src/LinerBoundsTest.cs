/*
 * Put on the copy of a pool's liner used for the DP export: measures the liner's footprint
 * (world bounds of its mesh) once it is enabled, in metres, for the plan's dimensions.
 */
using UnityEngine;

public class LinerBoundsTest : MonoBehaviour
{
    /// <summary>Length (x) and width (z) of the liner's footprint.</summary>
    public Vector2 Size { get; private set; }
    public Bounds WorldBounds { get; private set; }

    private void OnEnable()
    {
        Measure();
    }

    public Vector2 Measure()
    {
        WorldBounds = ObjBehav.CalculateBoundingBox(gameObject, true, false);
        Size = new Vector2(WorldBounds.size.x, WorldBounds.size.z);
        return Size;
    }
}
