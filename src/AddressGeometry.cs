/*
 * Geometry of an address feature: a type string and a flat list of coordinates.
 */
using System.Collections.Generic;

public class AddressGeometry
{
    public string type { get; set; } = string.Empty;
    public List<double> coordinates { get; set; } = new List<double>();
}
