/*
 * Colours a mesh by height by writing each vertex's normalized y, mapped into [_uvMin,_uvMax],
 * into a UV channel as equal u and v values.
 */
using UnityEngine;


public class DispertionMapper : BaseMapper
{
    protected Mesh _mesh;
    protected UVChannel _uvChannel = UVChannel.uv0;

    protected float _uvMin = 0;
    protected float _uvMax = 1;

    public DispertionMapper(Mesh mesh, UVChannel uvChannel = UVChannel.uv0, float uvMin = 0, float uvMax = 1)
    {
        _mesh = mesh;
        _uvChannel = uvChannel;
        _uvMin = uvMin;
        _uvMax = uvMax;
    }

    public override void RecalculateTextureCoordinate(float scale = 1)
    {
        // Bounds are recalculated so the mapping uses the current vertex heights.
        _mesh.RecalculateBounds();
        var meshBounds = _mesh.bounds;
        var vertices = _mesh.vertices;
        var uv = new Vector2[_mesh.vertexCount];

        for (int i = 0; i < _mesh.vertexCount; i++)
        {
            // Example: bounds min y 0 and size 10, vertex y 5, range 0 to 1 gives 0.5.
            float z = (meshBounds.size.y > 0 ? (vertices[i].y - meshBounds.min.y) / meshBounds.size.y : 0f) * (_uvMax - _uvMin) + _uvMin;
            // Keeps every value 0.01 inside each end of the range.
            z = Mathf.Clamp(z, _uvMin + 0.01f, _uvMax - 0.01f);
            uv[i] = new Vector2(z, z);
        }

        // Only uv0 and uv1 are written; any other channel value leaves the mesh unchanged.
        switch (_uvChannel)
        {
            case UVChannel.uv0: _mesh.uv = uv; break;
            case UVChannel.uv1: _mesh.uv2 = uv; break;
        }
    }

    public void Generate()
    {
        RecalculateTextureCoordinate();
    }
}
