/*
 * Undoable command that moves one flag of a surface to a world position and writes the matching
 * outline point. Do uses NewPosition and Undo uses OldPosition. The surface and the moved flag are
 * selected, and all surfaces are rebuilt.
 */
using UnityEngine;
using System;
using Zalnorel.Global;
using RentaRa;
using RentaRa.Managers;

namespace Zalnorel
{
public class UR_MoveFlag : IUndoable 
{
	#region Attributs
	public GameObject SurfaceToConfigure;
	public Int32 IndexFlag = -1;

	public Vector3 OldPosition;
	public Vector3 NewPosition;
	#endregion

	#region Method
	public string DoFunctionName 
	{
	    get;set;
	}
	public bool Do() 
	{
		return Apply (NewPosition);
	}	
	
	public string UndoFunctionName 
	{
	    get;set;
	} 
	public bool Undo() 
	{
		return Apply(OldPosition);
	} 
	public bool isUndoable
	{
		get { return true; }
	}
	public bool Reverse{get;set;}

	private bool Apply(Vector3 position)
	{
		Zalnorel.Global.PC.ObjSurfaceDesignerUI.SetSelectedSurface (SurfaceToConfigure);
		Function_SurfaceDesigner fsd = SurfaceToConfigure.GetComponent<Function_SurfaceDesigner> ();
		if (fsd != null) 
		{
			Transform tr = SurfaceToConfigure.transform.Find ("flags");
			// Flag names carry a three-digit index: IndexFlag 7 finds "groundFlag 007".
			tr = tr.Find ("groundFlag " + IndexFlag.ToString ("000"));
			tr.position = position;

			Zalnorel.Global.PC.ObjSurfaceDesignerUI.SetSelectedFlag (tr.gameObject);

			Vector3 p = position;
			// The position is dropped to the surface's height, made local, and divided by 0.01 to
			// return to the points' scale of 100. Local x gives the point's x and local z its y.
			// Example: local (0.25, 0, -0.1) gives (25, -10).
			p.y = SurfaceToConfigure.transform.position.y;
			p = SurfaceToConfigure.transform.InverseTransformPoint (p);
			fsd.PointsData[IndexFlag].position.x = p.x / 0.01f;
			fsd.PointsData[IndexFlag].position.y = p.z / 0.01f;

			
			Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();

            return true;
		}
        return false;
	}
	#endregion
}
}
