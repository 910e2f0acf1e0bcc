/*
 * Base of the texture-coordinate mappers (SurfaceMapper, SidewalkMapper, DispertionMapper):
 * RecalculateTextureCoordinate writes the UVs of the mesh from its geometry. mesh is the one the
 * mapper works on, given to the constructor; a mapper built without one keeps its own.
 */
using UnityEngine;

public abstract class BaseMapper
{
    protected Mesh mesh;

    protected BaseMapper()
    {
    }

    protected BaseMapper(Mesh mesh)
    {
        this.mesh = mesh;
    }

    public abstract void RecalculateTextureCoordinate(float scale = 1);
}
