/*
 * A texture offered for a module: the texture file in the asset bundle, an optional second file
 * and the type of the part that receives it, a tiling scale and a thumbnail.
 */
using UnityEngine;

public class OSLibTexture : MultiLanguages
{
    protected int _id;
    protected string _type;
    protected string _type2;
    protected string _file;
    protected string _file2;
    protected float _scale = 1;
    protected string _thumbnailPath;
    protected Texture2D _thumbnail;

    public OSLibTexture(int id, string type, string type2, string file, string file2, float scale, string thumbnailPath)
    {
        _id = id;
        _type = type ?? "";
        _type2 = type2 ?? "";
        _file = file ?? "";
        _file2 = file2 ?? "";
        _scale = scale;
        _thumbnailPath = thumbnailPath ?? "";
    }

    public int GetId()
    {
        return _id;
    }

    public string GetTextureType()
    {
        return _type;
    }

    public string GetTextureType2()
    {
        return _type2;
    }

    public string GetFilePath()
    {
        return _file;
    }

    public string GetFilePath2()
    {
        return _file2;
    }

    public float GetScale()
    {
        return _scale;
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
