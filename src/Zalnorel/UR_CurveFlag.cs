/*
 * Undoable command that sets the junction type and radius of one outline point of a surface. Do
 * applies the new pair and Undo the old. The point is edited in place, then the flags are
 * re-created and all surfaces rebuilt.
 */
using UnityEngine;
using System;

namespace Zalnorel
{

public class UR_CurveFlag : IUndoable 
{
	#region Attributs
	public GameObject SurfaceToConfigure;
	public Int32 IndexFlag = -1;

	public JunctionType OldJunctionType;
	public JunctionType NewJunctionType;
	public float OldRadius;
	public float NewRadius;
	#endregion

	#region Method
	public string DoFunctionName 
	{
	    get;set;
	} 
	public bool Do() 
	{
		return Apply(NewJunctionType,NewRadius);
	}	
	
	public string UndoFunctionName 
	{
	    get;set;
	} 
	public bool Undo() 
	{
		return Apply(OldJunctionType,OldRadius);
	} 
	public bool isUndoable
	{
		get { return true; }
	}
	public bool Reverse{get;set;}

	private bool Apply (JunctionType junctionType, float radius)
	{
		Function_SurfaceDesigner fsd = SurfaceToConfigure.GetComponent<Function_SurfaceDesigner> ();
		if (fsd != null) 
		{
			// IndexFlag indexes PointsData directly and must lie within its length.
			fsd.PointsData[IndexFlag].junctionType = junctionType;
			fsd.PointsData[IndexFlag].radius = radius;


			fsd.StopFlagsRenderer();
			fsd.StartFlagsRenderer ();
			fsd.UpdateSelectionRenderer ();


			Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();

            return true;
		}
        return false;
	}
	#endregion
}
}
