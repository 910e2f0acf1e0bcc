using System.Collections.Generic;

public class AddressRoot
{
    /// <summary>
    /// type
    /// </summary>
    public string type { get; set; } = string.Empty;

    /// <summary>
    /// features
    /// </summary>
    public List<AddressFeature> features { get; set; } = new List<AddressFeature>();
}
