/*
 * Reads values from a parsed XML tree stored as nested hashtables, where a key that holds several
 * child elements maps to an XMLNodeList. Paths are keys joined by '>', and after a key that yields
 * a list, the next segment must be an integer index into that list. GetNodeList, GetNode and
 * GetValue all walk the path through GetObject and cast what it returns; GetNodeList and GetValue
 * turn a missing or wrong-typed result into an empty list or an empty string.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

public class XMLNode : Hashtable
{
    public XMLNodeList GetNodeList(string path)
    {
        XMLNodeList nl = GetObject(path) as XMLNodeList;
        if (nl == null)
        {
            nl = new XMLNodeList();
        }

        return nl;
    }

    public XMLNode GetNode(string path)
    {
        return GetObject(path) as XMLNode;
    }

    public string GetValue(string path)
    {
        string v = GetObject(path) as string;
        if (v == null)
        {
            v = "";
        }

        return v;
    }

    private object GetObject(string path)
    {
        // Example: "a>b>0>c" reads key a, then key b; if b holds a list, segment 0 picks its first
        // node, and c is read from that node.
        string[] p = path.Split('>');
        XMLNode i = this;
        XMLNodeList nl = null;
        bool iterate = false;
        for (int x = 0; x < p.Length; x++)
        {
            if (iterate)
            {
                i = (XMLNode)nl[int.Parse(p[x])];
                iterate = false;
            }
            else
            {
                object o = i[p[x]];
                if (o is ArrayList)
                {
                    nl = (XMLNodeList)(o as ArrayList);
                    iterate = true;
                    continue;
                }
                else
                {
                    if (x != p.Length - 1)
                    {
                        string curpath = "";
                        for (int y = 0; y <= x; y++)
                        {
                            curpath += ">" + p[y];
                        }
                    }
                    return o;
                }
            }
        }
        // A path that ends on a list key returns the whole list rather than a node.
        if (iterate)
            return nl;

        return i;
    }

}
public class XMLNodeList : ArrayList
{
    /// <summary>
    /// Returns null on an empty list instead of throwing; otherwise it removes and returns the last
    /// node.
    /// </summary>
    public XMLNode Pop()
    {
        XMLNode n = null;
        try
        {
            n = (XMLNode)this[this.Count - 1];
        }
        catch (System.ArgumentOutOfRangeException)
        {
            return null;
        }

        this.Remove(n);
        return n;
    }

    public int Push(XMLNode item)
    {
        this.Add(item);
        return this.Count;
    }
}
