using System.Collections.Generic;

/// <summary>
/// type and coordinates
/// </summary>
public class ParcelGeometry
{

    /// <summary>
    /// MultiPolygon
    /// </summary>
    public string type { get; set; } = string.Empty;

    public List<double> coordinates { get; set; } = new List<double>();
}
