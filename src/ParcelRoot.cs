/*
 * Top-level parcel response: a type string and the list of parcel features.
 */
using System.Collections.Generic;

public class ParcelRoot
{
    /// <summary>
    /// FeatureCollection
    /// </summary>
    public string type { get; set; } = string.Empty;

    public List<ParcelFeature> features { get; set; } = new List<ParcelFeature>();
}
