/*
 * The 3D model of a library object: the name of its prefab in the library's asset bundle and the
 * placement the catalogue gives it.
 */
using UnityEngine;

public class OSLibModel
{
    protected string _path;
    protected Vector3 _position = Vector3.zero;
    protected Quaternion _orientation = Quaternion.identity;
    protected Vector3 _scale = Vector3.one;

    public OSLibModel(string path)
    {
        _path = path ?? "";
    }

    public string GetPath()
    {
        return _path;
    }

    public Vector3 GetPosition()
    {
        return _position;
    }

    public void SetPosition(Vector3 position)
    {
        _position = position;
    }

    public Quaternion GetOrientation()
    {
        return _orientation;
    }

    public void SetOrientation(Quaternion orientation)
    {
        _orientation = orientation;
    }

    public Vector3 GetScale()
    {
        return _scale;
    }

    public void SetScale(Vector3 scale)
    {
        _scale = scale;
    }
}
