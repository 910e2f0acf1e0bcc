/*
 * The material modules of one brand (a library's standard set) or of one object: each module
 * names a part of the model and lists the colours, textures and materials it can take.
 */
using System.Collections.Generic;

public class OSLibModules
{
    protected string _brand;
    protected List<OSLibModule> _standardModules = new List<OSLibModule>();

    public OSLibModules(string brand)
    {
        _brand = brand ?? "";
    }

    public string GetBrand()
    {
        return _brand;
    }

    public void AddStandard(OSLibModule module)
    {
        _standardModules.Add(module);
    }

    public List<OSLibModule> GetStandardModuleList()
    {
        return _standardModules;
    }

    /// <summary>
    /// The first module of the given type, or null when there is none.
    /// </summary>
    public OSLibModule FindModule(string type)
    {
        return _standardModules.Find(m => m.GetModuleType() == type);
    }
}
