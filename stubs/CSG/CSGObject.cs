// Stand-in for the CSG mesh-boolean package: the component keeps the operations asked of it; the boolean cut of
// the meshes is not computed (the surface keeps its own mesh).
using System.Collections.Generic;
using UnityEngine;

public class CsgOperation
{
    public enum ECsgOperation
    {
        CsgOper_Additive,
        CsgOper_Subtractive,
        CsgOper_Intersect
    }
}

public class CSGObject : MonoBehaviour
{
    /// <summary>The last operation performed and the objects it was performed with.</summary>
    public CsgOperation.ECsgOperation LastOperation { get; private set; }
    public readonly List<GameObject> Operands = new List<GameObject>();

    public void PerformCSG(CsgOperation.ECsgOperation operation, GameObject[] others)
    {
        LastOperation = operation;
        Operands.Clear();
        Operands.AddRange(others);
    }

    public void RebuildMesh()
    {
        Operands.Clear();
    }
}
