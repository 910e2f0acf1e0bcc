/*
 * Undoable command that moves a surface one step in the drawing order of its height level by
 * swapping orders with its neighbour, then rebuilds all surfaces.
 */
using UnityEngine;
using Zalnorel.Global;
namespace Zalnorel
{
public class UR_ChangeLevelSurface : IUndoable 
{
	#region Attributs
	public GameObject SurfaceToConfigure; 

	
	#endregion

	#region Method
	public string DoFunctionName 
	{
	    get;set;
	} 
	public bool Do() 
	{
		return Apply(1);
	}	
	
	public string UndoFunctionName 
	{
	    get;set;
	} 
	public bool Undo() 
	{
		return Apply(-1);
	} 
	public bool isUndoable
	{
		get { return true; }
	}
	public bool Reverse{get;set;}

	/// <summary>
	/// direction is +1 for Do and -1 for Undo. Example: a surface at Order 2 on Do swaps with the
	/// one at 3, ending at 3 while the other drops to 2. Both are taken out of the level before
	/// their orders change and put back after.
	/// </summary>
	private bool Apply(int direction)
	{
		ObjBehav obj_beh = SurfaceToConfigure.GetComponent<ObjBehav> ();
		SurfaceDesignerUI.SurfaceLevel sl = PC.ObjSurfaceDesignerUI.GetLevel(obj_beh.RealHeight);
		Function_SurfaceDesigner F_sd = SurfaceToConfigure.GetComponent<Function_SurfaceDesigner>();
		Function_SurfaceDesigner F_sd2 = sl.GetSurface(F_sd.Order + direction);
		sl.RemoveSurface(F_sd);
		sl.RemoveSurface(F_sd2);
		F_sd.Order += direction;
		F_sd2.Order -= direction;
		sl.AddSurface(F_sd);
		sl.AddSurface(F_sd2);

		PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
		return true;
	}
	#endregion
}
}
