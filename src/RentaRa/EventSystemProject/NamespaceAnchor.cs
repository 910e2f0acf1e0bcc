namespace RentaRa.EventSystemProject
{
    /// <summary>
    /// Keeps the RentaRa.EventSystemProject namespace present: the 2D-mode palettes
    /// (CircleShapeSelectUi, DP2_TextInputHolder) import it but use none of its types.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
