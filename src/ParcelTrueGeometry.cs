using Newtonsoft.Json.Linq;

public class ParcelTrueGeometry
{
    /// <summary>
    /// Polygon OR MultiPolygon
    /// </summary>
    public string type { get; set; }

    /// <summary>
    /// Rings of a Polygon, or the polygons (each its rings) of a MultiPolygon
    /// </summary>
    public JToken coordinates { get; set; }

}
