public class AddressProperties
{
    public string label { get; set; } = string.Empty;
    public double Score { get; set; }

    /// <summary>
    /// housenumber
    /// </summary>
    public string housenumber { get; set; } = string.Empty;

    public double x { get; set; }

    public string DepartmentCode
    {
        get
        {
            if (citycode .Length <= 2 ) return string.Empty;

            return citycode .Substring(0,2);
        }
    }

    /// <summary>
    /// Municipality
    /// </summary>
    public string MunicipalityCode
    {
        get
        {
            if (citycode.Length <= 2) return string.Empty;

            return citycode.Substring(2, citycode.Length - 2);
        }
    }

    /// <summary>
    /// id
    /// </summary>
    public string id { get; set; } = string.Empty;

    /// <summary>
    /// name
    /// </summary>
    public string name { get; set; } = string.Empty;

    /// <summary>
    /// postcode
    /// </summary>
    public string postcode { get; set; } = string.Empty;


    /// <summary>
    /// citycode
    /// </summary>
    public string citycode { get; set; } = string.Empty;

    /// <summary>
    /// city
    /// </summary>
    public string city { get; set; } = string.Empty;

    public double y { get; set; }

    public double importance { get; set; }

    /// <summary>
    /// context
    /// </summary>
    public string context { get; set; } = string.Empty;

    /// <summary>
    /// type
    /// </summary>
    public string type { get; set; } = string.Empty;

    /// <summary>
    /// street
    /// </summary>
    public string street { get; set; } = string.Empty;

    public string _type { get; set; } = string.Empty;

    /// <summary>
    /// lieudit
    /// </summary>
    public string lieudit { get; set; } = string.Empty;
}
