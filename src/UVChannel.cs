/*
 * Texture-coordinate channel of a mesh: uv0 is Mesh.uv, uv1 is Mesh.uv2.
 */
public enum UVChannel
{
    uv0,
    uv1
}
