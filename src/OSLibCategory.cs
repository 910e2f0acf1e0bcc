/*
 * A node of a library's category tree (country, region, family...). A category holds child
 * categories and/or objects; the top categories have no parent. A brand id, when the catalogue
 * gives one, marks the categories of a manufacturer's range.
 */
using System.Collections.Generic;

public class OSLibCategory : MultiLanguages
{
    protected int _id;
    protected int _brandId;
    protected bool _primary;
    protected string _icon;
    protected OSLibCategory _parent;
    protected List<OSLibCategory> _children = new List<OSLibCategory>();
    protected List<OSLibObject> _objects = new List<OSLibObject>();

    public OSLibCategory(int id, OSLibCategory parent, bool primary, int brandId, string icon)
    {
        _id = id;
        _parent = parent;
        _primary = primary;
        _brandId = brandId;
        _icon = icon ?? "";
    }

    public int GetId()
    {
        return _id;
    }

    public int GetBrandId()
    {
        return _brandId;
    }

    public bool IsPrimary()
    {
        return _primary;
    }

    /// <summary>
    /// Name of the menu icon of the category (a LibIconLabel value), empty when none is given.
    /// </summary>
    public string GetIcon()
    {
        return _icon;
    }

    public OSLibCategory GetParentCategory()
    {
        return _parent;
    }

    public void AddChildCategory(OSLibCategory category)
    {
        _children.Add(category);
    }

    public List<OSLibCategory> GetChildCategories()
    {
        return _children;
    }

    public void AddObject(OSLibObject obj)
    {
        _objects.Add(obj);
    }

    public List<OSLibObject> GetObjects()
    {
        return _objects;
    }

    public void CollectObjects(List<OSLibObject> objects)
    {
        objects.AddRange(_objects);
        foreach (OSLibCategory child in _children)
        {
            child.CollectObjects(objects);
        }
    }
}
