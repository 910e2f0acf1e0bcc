/*
 * A colour offered for a module: the colour applied to the part, an optional second colour and
 * the name of the child that receives it, the type used to match the configured part, and a
 * thumbnail.
 */
using UnityEngine;

public class OSLibColor : MultiLanguages
{
    protected int _id;
    protected Color _color;
    protected Color _color2;
    protected string _type;
    protected string _type2;
    protected string _thumbnailPath;
    protected Texture2D _thumbnail;

    public OSLibColor(int id, Color color, Color color2, string type, string type2, string thumbnailPath)
    {
        _id = id;
        _color = color;
        _color2 = color2;
        _type = type ?? "";
        _type2 = type2 ?? "";
        _thumbnailPath = thumbnailPath ?? "";
    }

    public int GetId()
    {
        return _id;
    }

    public Color GetColor()
    {
        return _color;
    }

    public Color GetColor2()
    {
        return _color2;
    }

    public string GetColorType()
    {
        return _type;
    }

    /// <summary>
    /// Name of the child transform painted with the second colour; empty when there is none.
    /// </summary>
    public string GetColorType2()
    {
        return _type2;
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
}
