/*
 * Holds one surface material entry: a primary and secondary id, type and file path, a thumbnail
 * path and texture, and a scale, plus inherited multilingual names. Getters return the stored
 * values unchanged.
 */
using UnityEngine;

/// <summary>
/// Class <c>OSLibMaterial</c> that store the LibMaterial for buildings of the Standard document.
/// </summary>
public class OSLibMaterial : MultiLanguages
{
    protected string _type;
    protected string _type2;
    protected string _file;
    protected string _file2;

    /// <summary>
    /// Both ids start at -1, but the constructor always overwrites them, so -1 appears only if a
    /// caller passes it.
    /// </summary>
    protected int _id = -1;
    protected int _id2 = -1;

    protected string _thumbnailPath;
    /// <summary>
    /// Stays null until SetThumbnail is called, because the constructor takes only the path.
    /// </summary>
    protected Texture2D _thumbnail;

    /// <summary>
    /// The constructor takes no scale, so it stays 1 unless SetScale changes it.
    /// </summary>
    protected float _scale = 1;

    public OSLibMaterial(int id, int id2, string type, string type2, string file, string file2, string thumbnail)
    {
        _id = id;
        _id2 = id2;
        _type = type;
        _type2 = type2;
        _file = file;
        _file2 = file2;
        _thumbnailPath = thumbnail;
    }

    public int GetId()
    {
        return _id;
    }

    public int GetId2()
    {
        return _id2;
    }

    public void SetId2(int id2)
    {
        _id2 = id2;
    }

    public string GetMaterialType()
    {
        return _type;
    }

    public string GetMaterialType2()
    {
        return _type2;
    }

    /// <summary>
    /// The secondary type and secondary file have no setters, so they never change after
    /// construction.
    /// </summary>
    public void SetMaterialType(string type)
    {
        _type = type;
    }

    public string GetThumbnailPath()
    {
        return _thumbnailPath;
    }

    public void SetThumbnailPath(string path)
    {
        _thumbnailPath = path;
    }

    public Texture2D GetThumbnail()
    {
        return _thumbnail;
    }

    public void SetThumbnail(Texture2D thumbnail)
    {
        _thumbnail = thumbnail;
    }

    public string GetFilePath()
    {
        return _file;
    }

    public string GetFilePath2()
    {
        return _file2;
    }

    public void SetFilePath(string path)
    {
        _file = path;
    }

    public void SetScale(float scale)
    {
        _scale = scale;
    }

    public float GetScale()
    {
        return _scale;
    }
}
