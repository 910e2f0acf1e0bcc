/*
 * One placeable object of a library: its id and type ("pool", "pergola", "abri",
 * "dynamicShelter", "carre"...), brand, model in the asset bundle, material modules, category and
 * thumbnail, with its names in several languages.
 */
using UnityEngine;

public class OSLibObject : MultiLanguages
{
    /// <summary>
    /// Brand ids up to this value belong to manufacturers' ranges; higher ids are generic ranges.
    /// </summary>
    private const int c_brandIdLimit = 900;

    protected int _id = -1;
    protected string _type;
    protected string _brand;
    protected string _thumbnailPath;
    protected Texture2D _thumbnail;
    protected OSLib _library;
    protected OSLibModel _model;
    protected OSLibModules _modules;
    protected OSLibCategory _category;
    protected bool _mode2d;

    public OSLibObject(int id, string type, string brand, string thumbnailPath, OSLib library, OSLibModel model,
        OSLibModules modules, OSLibCategory category, bool mode2d)
    {
        _id = id;
        _type = type ?? "";
        _brand = brand ?? "";
        _thumbnailPath = thumbnailPath ?? "";
        _library = library;
        _model = model;
        _modules = modules;
        _category = category;
        _mode2d = mode2d;
    }

    public int GetId()
    {
        return _id;
    }

    public string GetObjectType()
    {
        return _type;
    }

    public string GetBrand()
    {
        return _brand;
    }

    public bool IsMode2D()
    {
        return _mode2d;
    }

    public OSLib GetLibrary()
    {
        return _library;
    }

    public OSLibModel GetModel()
    {
        return _model;
    }

    public OSLibModules GetModules()
    {
        return _modules;
    }

    public OSLibCategory GetCategory()
    {
        return _category;
    }

    public string GetThumbnailPath()
    {
        return _thumbnailPath;
    }

    public Texture2D GetThumbnail()
    {
        return _thumbnail;
    }

    public void SetThumbnail(Texture2D thumbnail)
    {
        _thumbnail = thumbnail;
    }

    /// <summary>
    /// True for an object of a manufacturer's range: the nearest category above it that carries a
    /// brand id decides; without any, an object that names its brand is a brand object.
    /// </summary>
    public bool IsBrandObject()
    {
        OSLibCategory category = _category;
        while (category != null)
        {
            if (category.GetBrandId() > 0)
            {
                return category.GetBrandId() <= c_brandIdLimit;
            }

            category = category.GetParentCategory();
        }

        return !string.IsNullOrEmpty(_brand);
    }
}
