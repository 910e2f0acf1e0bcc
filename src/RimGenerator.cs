/*
 * Generator of the raised rim (border) around a surface. SurfaceGenerator keeps a field of this
 * type but builds no rim: nothing in the project asks one of it.
 */
public class RimGenerator
{
}
