/*
 * One configurable part of a model: its type (e.g. "mod.surface"), the child transform it applies
 * to (the root when empty or absent), the material slot (-1 = the main material), an optional
 * lightmap in the asset bundle, and the colours, textures and materials offered for it.
 */
using System.Collections.Generic;

public class OSLibModule
{
    protected string _type;
    protected string _brand;
    protected string _name;
    protected int _subIndex;
    protected List<OSLibColor> _colors = new List<OSLibColor>();
    protected List<OSLibTexture> _textures = new List<OSLibTexture>();
    protected List<OSLibMaterial> _materials = new List<OSLibMaterial>();

    public OSLibModule(string type, string brand, string name = "", int subIndex = -1, string lightmap = "")
    {
        _type = type ?? "";
        _brand = brand ?? "";
        _name = name ?? "";
        _subIndex = subIndex;
        Lightmap = lightmap ?? "";
    }

    /// <summary>
    /// Name of the lightmap texture in the asset bundle; empty when the module has none.
    /// </summary>
    public string Lightmap { get; set; }

    public string GetModuleType()
    {
        return _type;
    }

    public string GetBrand()
    {
        return _brand;
    }

    public string GetModuleName()
    {
        return _name;
    }

    public int GetModuleSubIndex()
    {
        return _subIndex;
    }

    public void AddColor(OSLibColor color)
    {
        _colors.Add(color);
    }

    public void AddTexture(OSLibTexture texture)
    {
        _textures.Add(texture);
    }

    public void AddMaterial(OSLibMaterial material)
    {
        _materials.Add(material);
    }

    public List<OSLibColor> GetColorsList()
    {
        return _colors;
    }

    public List<OSLibTexture> GetTexturesList()
    {
        return _textures;
    }

    public List<OSLibMaterial> GetMaterialsList()
    {
        return _materials;
    }

    /// <summary>
    /// Copies into this module the entries of another module that have one of the given types, or
    /// all of them when no type is given (used for object modules that take a brand's standard set).
    /// </summary>
    public void AddEntriesFrom(OSLibModule source, ICollection<string> types)
    {
        bool all = types == null || types.Count == 0;
        foreach (OSLibColor color in source._colors)
        {
            if (all || types.Contains(color.GetColorType()))
            {
                _colors.Add(color);
            }
        }

        foreach (OSLibTexture texture in source._textures)
        {
            if (all || types.Contains(texture.GetTextureType()))
            {
                _textures.Add(texture);
            }
        }

        foreach (OSLibMaterial material in source._materials)
        {
            if (all || types.Contains(material.GetMaterialType()))
            {
                _materials.Add(material);
            }
        }
    }
}
