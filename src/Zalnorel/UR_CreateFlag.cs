/*
 * Undoable command that inserts a new point, with its junction type, radius and position, into a
 * surface's outline and shows it as the selected flag. Undo removes that point again. After each
 * change the flags are re-created and all surfaces rebuilt.
 */
using UnityEngine;
using System;

namespace Zalnorel
{
public class UR_CreateFlag : IUndoable 
{
	#region Attributs
	public GameObject SurfaceToConfigure;
	public Int32 IndexFlag = -1;

	public JunctionType CurrentJunctionType;
	public float CurrentRadius;
	public Vector2 CurrentPosition;
	#endregion

	#region Method
	public string DoFunctionName 
	{
	    get;set;
	} 
	public bool Do() 
	{
		Function_SurfaceDesigner fsd = SurfaceToConfigure.GetComponent<Function_SurfaceDesigner> ();
		if (fsd != null) 
		{
			Point2Data p = new Point2Data ();
			p.junctionType = CurrentJunctionType;
			p.radius = CurrentRadius;
			p.position = CurrentPosition;

			// The new point ends up at IndexFlag + 1: that is the flag selected below and the
			// index Undo removes. Example: IndexFlag 4 selects "groundFlag 005".
			fsd.InsertPointData (p , IndexFlag);

			// Flags are stopped and started again so their objects match the changed point list
			// before one is looked up by name.
			fsd.StopFlagsRenderer ();
			GameObject flags = fsd.StartFlagsRenderer ();
			fsd.UpdateSelectionRenderer ();

			Zalnorel.Global.PC.ObjSurfaceDesignerUI.SetSelectedFlag (flags.transform.Find ("groundFlag " + (IndexFlag+1).ToString ("000")).gameObject);

			Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
            return true;
		}
        return false;

	}	
	
	public string UndoFunctionName 
	{
	    get;set;
	} 
	public bool Undo() 
	{
		Function_SurfaceDesigner fsd = SurfaceToConfigure.GetComponent<Function_SurfaceDesigner> ();
		if (fsd != null) 
		{
			fsd.RemovePointData (IndexFlag + 1);
			fsd.StopFlagsRenderer();
			fsd.StartFlagsRenderer ();
			fsd.UpdateSelectionRenderer ();

			fsd.StopFlagsRenderer();
			fsd.StartFlagsRenderer ();
			fsd.UpdateSelectionRenderer ();


			Zalnorel.Global.PC.ObjSurfaceDesignerUI.SetSelectedFlag (null);

			Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();

            return true;
		}
        return false;
	} 
	public bool isUndoable
	{
		get { return true; }
	}
	public bool Reverse{get;set;}
	#endregion
}
}
