/// <summary>
/// type,geometry, and properties
/// </summary>
public class ParcelFeature
{
    /// <summary>
    /// Polygon
    /// </summary>
    public string type { get; set; } = string.Empty;

    public ParcelGeometry geometry { get; set; } = new ParcelGeometry();

    public ParcelProperties properties { get; set; } = new ParcelProperties();
}
