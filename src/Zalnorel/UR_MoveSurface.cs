/*
 * Undoable command that sets a surface's world position and Euler rotation, Do with the new pair
 * and Undo with the old. It selects the surface first and rebuilds all surfaces after. Do and Undo
 * return true whatever Apply does.
 */
using UnityEngine;
using Zalnorel.Global;

namespace Zalnorel
{
public class UR_MoveSurface : IUndoable 
{
	#region Attributs
	public GameObject SurfaceToConfigure;

	public Vector3 OldPosition;
	public Vector3 NewPosition;

	public Vector3 OldRotation;
	public Vector3 NewRotation;
	#endregion

	#region Method
	public string DoFunctionName 
	{
	    get;set;
	} 
	public bool Do() 
	{
		Apply(NewPosition,NewRotation);
        return true;
	}	
	
	public string UndoFunctionName 
	{
	    get;set;
	} 
	public bool Undo() 
	{
		Apply (OldPosition, OldRotation);
        return true;
	}	
	public bool isUndoable
	{
		get { return true; }
	}
	public bool Reverse{get;set;}


	private void Apply(Vector3 position, Vector3 euler)
	{
		Zalnorel.Global.PC.ObjSurfaceDesignerUI.SetSelectedSurface (SurfaceToConfigure);

		SurfaceToConfigure.transform.position = position;
		SurfaceToConfigure.transform.eulerAngles = euler;

		Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
	}
	#endregion
}
}
