/// <summary>
/// Pairs an address feature with a flag, and shows the address by its properties' label.
/// </summary>
public class AddressModel
{
    public AddressFeature Address { get; set; } = new AddressFeature();
    public bool IsResidencePrincipal { get; set; }

    public override string ToString()
    {
        return Address.properties.label;
    }
}
