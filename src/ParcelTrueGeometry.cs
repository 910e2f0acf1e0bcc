using System.Collections.Generic;

public class ParcelTrueGeometry
{
    /// <summary>
    /// Polygon OR MultiPolygon
    /// </summary>
    public string type { get; set; }

    public List<List<List<double>>> coordinates { get; set; }

}
