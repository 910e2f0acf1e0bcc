namespace RentaRa.Mode2d
{
    /// <summary>
    /// Kind of an element drawn on a DP page (DP1 situation plan, DP2 mass plan). A palette entry
    /// (SelectUiBase.ShapeType) is matched to the shape it edits by this value.
    /// </summary>
    public enum ShapeType
    {
        Rectangle,
        Circle,
        Line,
        FreeForm,
        MeasureArrow,
        PointOfView,
        Text,
        Pool
    }
}
