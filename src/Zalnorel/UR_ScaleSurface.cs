/*
 * Undoable command that scales a surface's outline points about their average position. Flags are
 * hidden during the change, and all surfaces are rebuilt after.
 */
using UnityEngine;
using Zalnorel.Global;

namespace Zalnorel
{
public class UR_ScaleSurface : IUndoable 
{
	#region Attributs
	public GameObject SurfaceToConfigure;

	public float NewScale;
	#endregion

	#region Method
	public string DoFunctionName 
	{
	    get;set;
	}
	public bool Do()
	{
		return Apply (NewScale);
	} 
	
	public string UndoFunctionName 
	{
	    get;set;
	} 
	public bool Undo() 
	{
		// Undo passes the delta whose factor is the inverse of Do's. Example: NewScale 1 gives
		// factor 1 + 1/2 = 1.5; Undo's delta is 2/1.5 - 2 ≈ -0.667, giving factor 1 - 0.333 ≈
		// 0.667 = 1/1.5.
		return Apply(2f / (1f + NewScale / 2f) - 2f);
	}	
	public bool isUndoable
	{
		get { return true; }
	}
	public bool Reverse{get;set;}

	private bool Apply(float deltaScale)
	{
		// A delta of 0 keeps the size and 2 doubles it; the same factor also multiplies fsd.Scale.
		float scale = 1f + deltaScale / 2f;

		Function_SurfaceDesigner fsd = SurfaceToConfigure.GetComponent<Function_SurfaceDesigner>();
        if (fsd == null)
        {
            return false;
        }
		bool flags_are_renderer = fsd.IsFlagsRenderer ();
		if (flags_are_renderer)
			fsd.StopFlagsRenderer ();

		Vector2 center = Vector3.zero;
		foreach (Point2Data data in fsd.PointsData) 
		{
			center += data.position;
		}
		// The center is the mean of the points, not the center of their bounds.
		center /= fsd.PointsData.Length;


		fsd.Scale *= scale;
		foreach (Point2Data data in fsd.PointsData) 
		{
			Vector2 position_to_center = data.position - center;
			position_to_center = position_to_center * scale;
			// Assigning through the loop variable changes the stored point, which the language
			// allows only because Point2Data is a reference type.
			data.position = position_to_center + center;
		}


		if (flags_are_renderer)
			fsd.StartFlagsRenderer ();

		Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
        return true;
	}
	#endregion
}
}
