/// <summary>Layers the object picking works with (values are Unity layer numbers).</summary>
public enum RaycastLayer
{
    /// <summary>Default layer.</summary>
    Default = 0,
    /// <summary>No layer: the object keeps its own.</summary>
    None = -1,
    /// <summary>Placed objects.</summary>
    Objects = 9
}
