/*
 * Holds indices of mesh vertices that move together along one normalized direction. Setting Offset
 * moves them by the change in offset and shifts their UVs by the x and z parts of that move.
 * SetValueOnly records an offset without moving anything, so the next move is measured from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VertexGroup : List<int>
{
    protected Mesh _mesh;
    protected Vector3 _direction;
    protected float _offset;
    Vector3 _origin = Vector3.zero;

    public VertexGroup(Mesh m)
    {
        _mesh = m;
    }

    public VertexGroup(Mesh m, Vector3 direction) : base()
    {
        _mesh = m;
        _direction = direction;

        _direction.Normalize();
    }

    public void SetMesh(Mesh mesh)
    {
        _mesh = mesh;
    }

    protected void UpdateVerticesPosition(float newOffset)
    {
        // _origin cancels out, leaving direction times the change in offset: direction (1, 0, 0)
        // going from offset 0 to 2 adds 2 to each vertex x and to each UV x.
        Vector3 delta = _origin + _direction * newOffset - (_origin + _direction * _offset);
        var delta2 = new Vector2(delta.x, delta.z);
        var v = _mesh.vertices;
        var uv = _mesh.uv;

        foreach (int i in this)
        {
            if( i < uv.Length )
            {
                uv[i] += delta2;
            }

            if (i < v.Length )
            {
                v[i] += delta;
            }
        }
        _mesh.vertices = v;
        _mesh.uv = uv;
        _mesh.RecalculateBounds();

        _offset = newOffset;
    }

    public float Offset
    {
        get
        {
            return _offset;
        }

        set
        {
            UpdateVerticesPosition(value);
        }
    }

    public void SetValueOnly(float offset)
    {
        _offset = offset;
    }
}
