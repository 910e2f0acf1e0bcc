/*
 * One object library: its identity, the asset bundle that holds its models, textures and
 * materials, the standard module sets (colours/textures/materials by brand), the category tree
 * and the stair accessories read from its catalogue document.
 */
using System.Collections.Generic;

public class OSLib
{
    protected List<OSLibModules> _modulesList = new List<OSLibModules>();
    protected List<OSLibCategory> _categories = new List<OSLibCategory>();
    protected List<OSLibStairs> _stairsList = new List<OSLibStairs>();

    public OSLib(int id, string version, string oneShotVersion, string name, string assetBundlePath)
    {
        Id = id;
        Version = version;
        OneShotVersion = oneShotVersion;
        Name = name;
        AssetBundlePath = assetBundlePath;
    }

    public int Id { get; }

    /// <summary>
    /// Version of the library's asset bundle ("@version" of the catalogue, empty when absent),
    /// handed to the bundle loader.
    /// </summary>
    public string Version { get; }

    /// <summary>
    /// Lowest application version the catalogue was written for.
    /// </summary>
    public string OneShotVersion { get; }

    public string Name { get; }

    public string AssetBundlePath { get; }

    public void AddModule(OSLibModules modules)
    {
        _modulesList.Add(modules);
    }

    public List<OSLibModules> GetModulesList()
    {
        return _modulesList;
    }

    /// <summary>
    /// The standard module set of a brand, or null.
    /// </summary>
    public OSLibModules FindModules(string brand)
    {
        return _modulesList.Find(m => m.GetBrand() == (brand ?? ""));
    }

    public void AddCategory(OSLibCategory category)
    {
        _categories.Add(category);
    }

    public List<OSLibCategory> GetCategories()
    {
        return _categories;
    }

    public void AddStairs(OSLibStairs stairs)
    {
        _stairsList.Add(stairs);
    }

    public List<OSLibStairs> GetStairsList()
    {
        return _stairsList;
    }

    /// <summary>
    /// Every object of the library, depth first through the category tree.
    /// </summary>
    public List<OSLibObject> GetAllObjects()
    {
        List<OSLibObject> objects = new List<OSLibObject>();
        foreach (OSLibCategory category in _categories)
        {
            category.CollectObjects(objects);
        }

        return objects;
    }
}
