/*
 * A stair accessory of the catalogue: id, type, brand and thumbnail file, with its names.
 */
public class OSLibStair : MultiLanguages
{
    protected int _id;
    protected string _type;
    protected string _brand;
    protected string _thumbnailPath;

    public OSLibStair(int id, string type, string brand, string thumbnailPath)
    {
        _id = id;
        _type = type ?? "";
        _brand = brand ?? "";
        _thumbnailPath = thumbnailPath ?? "";
    }

    public int GetId()
    {
        return _id;
    }

    public string GetStairType()
    {
        return _type;
    }

    public string GetBrand()
    {
        return _brand;
    }

    public string GetThumbnailPath()
    {
        return _thumbnailPath;
    }
}
