/// <summary>Layers the object picking works with (values are Unity layer numbers).</summary>
public enum RaycastLayer
{
    /// <summary>Default layer.</summary>
    Default = 0,
    /// <summary>Ignored by the object ray casts.</summary>
    None = 2,
    /// <summary>Placed objects.</summary>
    Objects = 9
}
