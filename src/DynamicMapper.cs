/*
 * Holds, on a mesh object, the mapper that recomputes its texture coordinates each time the mesh
 * is rebuilt (SurfaceGenerator asks it after every regeneration).
 */
using System;
using UnityEngine;

public class DynamicMapper : MonoBehaviour
{
    [NonSerialized]
    private BaseMapper _mapper;

    public void SetMapper(BaseMapper mapper)
    {
        _mapper = mapper;
    }

    public BaseMapper GetMapper()
    {
        return _mapper;
    }
}
