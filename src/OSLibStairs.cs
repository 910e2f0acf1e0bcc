/*
 * A group of stair accessories; dependance is the id of the object category it belongs to.
 */
using System.Collections.Generic;

public class OSLibStairs : MultiLanguages
{
    protected int _id;
    protected int _dependance;
    protected List<OSLibStair> _stairs = new List<OSLibStair>();

    public OSLibStairs(int id, int dependance)
    {
        _id = id;
        _dependance = dependance;
    }

    public int GetId()
    {
        return _id;
    }

    public int GetDependance()
    {
        return _dependance;
    }

    public void AddStair(OSLibStair stair)
    {
        _stairs.Add(stair);
    }

    public List<OSLibStair> GetStairs()
    {
        return _stairs;
    }
}
