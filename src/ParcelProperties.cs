/// <summary>
/// Property set of one parcel feature. It holds identifier strings (department, municipality, old
/// municipality, district, section, sheet, number, id), a city, numeric distance and score, and the
/// truegeometry that ParcelModel.Area parses. Every string field starts as empty rather than null.
/// </summary>
public class ParcelProperties
{
    /// <summary>
    /// id
    /// </summary>
    public string id { get; set; } = string.Empty;

    /// <summary>
    /// departmentcode
    /// </summary>
    public string departmentcode { get; set; } = string.Empty;

    /// <summary>
    /// municipalitycode
    /// </summary>
    public string municipalitycode { get; set; } = string.Empty;

    /// <summary>
    /// oldmunicipalitycode
    /// </summary>
    public string oldmunicipalitycode { get; set; } = string.Empty;

    /// <summary>
    /// districtcode
    /// </summary>
    public string districtcode { get; set; } = string.Empty;

    /// <summary>
    /// section
    /// </summary>
    public string section { get; set; } = string.Empty;

    /// <summary>
    /// sheet
    /// </summary>
    public string sheet { get; set; } = string.Empty;

    /// <summary>
    /// number
    /// </summary>
    public string number { get; set; } = string.Empty;

    /// <summary>
    /// city
    /// </summary>
    public string city { get; set; } = string.Empty;

    public double distance { get; set; }

    public double score { get; set; }

    /// <summary>
    /// Builds a one-line summary, recomputed on each read, of id, city, distance, score and all the
    /// code fields, separated by " | ". It leaves out truegeometry and _type.
    /// </summary>
    public string FullInfos
    {
        get => $"id: {id} | departmentcode: {departmentcode} | municipalitycode: {municipalitycode} | oldmunicipalitycode: {oldmunicipalitycode} | districtcode: {districtcode} | section: {section} | sheet: {sheet} | number: {number} | city: {city} | distance: {distance} | score: {score} ";
    }

    public ParcelTrueGeometry truegeometry { get; set; } = new ParcelTrueGeometry();

    public string _type { get; set; } = string.Empty;
}
