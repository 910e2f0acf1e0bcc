using UnityEngine;

/// <summary>
/// One module of a shelter (Function_ShelterDesigner.Shelter): a block ("b") or a front ("f"), or
/// one of its two limit markers ("LeftLimit", "RightLimit"), with its 3D and 2D layout state.
/// </summary>
public class ShelterElement
{
    public string Name;
    public string Type;
    public int Size;
    public int Style;

    /// <summary>
    /// Gap to the next module as a fraction of this module's depth (BBox.size.z): 1 = the next
    /// module starts where this one ends.
    /// </summary>
    public float Opening = 1f;

    public int MatIdx;

    public bool LockedToPrevious;
    public bool LockedToNext;
    public bool AnchorLeft;
    public bool AnchorRight;

    /// <summary>
    /// Start of the module along the shelter's local Z axis, in metres.
    /// </summary>
    public float PosZ3D;

    /// <summary>
    /// Position and width of the module in the designer's 2D strip view, in pixels.
    /// </summary>
    public int PosZ2D;
    public int WidthZ2D;

    public GameObject go3D;

    /// <summary>
    /// Bounding box of the module's meshes in the shelter's local space (a field, so it is changed in place).
    /// </summary>
    public Bounds BBox;
}
