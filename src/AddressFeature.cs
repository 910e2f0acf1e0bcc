/// <summary>
/// Address feature record: a type string, a geometry and a property set, all initialised non-null.
/// </summary>
public class AddressFeature
{
    public string type { get; set; } = string.Empty;
    public AddressGeometry geometry { get; set; } = new AddressGeometry();
    public AddressProperties properties { get; set; } = new AddressProperties();
}
