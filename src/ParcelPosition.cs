/*
 * Holds a parcel's postal code, town, section and number in get-only properties set by the
 * constructor, together with a list of candidate towns as address models. ToString joins the four
 * text fields with ", ", so the values 12345, Town, AB and 12 give "12345, Town, AB, 12".
 */
using System.Collections.Generic;

public class ParcelPosition
{
    /// <summary>
    /// postcode
    /// </summary>
    public string PostalCode { get; }

    /// <summary>
    /// city
    /// </summary>
    public string Town { get; }

    /// <summary>
    /// section
    /// </summary>
    public string Section { get; }

    /// <summary>
    /// number
    /// </summary>
    public string Number { get; }
    public List<AddressModel> AvailableTowns { get; }

    public ParcelPosition(string postalCode, string town, string section, string number, List<AddressModel> availableTowns)
    {
        PostalCode = postalCode;
        Town = town;
        Section = section;
        Number = number;
        AvailableTowns = availableTowns;
    }

    public override string ToString()
    {
        return PostalCode + ", " + Town + ", " + Section + ", " + Number;
    }
}
