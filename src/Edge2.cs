/*
 * A segment of a Polygon from one Point2 to the next; creating it links both points to it.
 */
public class Edge2
{
    protected Point2 _prevPoint;
    protected Point2 _nextPoint;

    public Edge2(Point2 prevPoint, Point2 nextPoint)
    {
        _prevPoint = prevPoint;
        _nextPoint = nextPoint;

        _prevPoint.SetNextEdge(this);
        _nextPoint.SetPrevEdge(this);
    }

    public Point2 GetPrevPoint2()
    {
        return _prevPoint;
    }

    public Point2 GetNextPoint2()
    {
        return _nextPoint;
    }
}
