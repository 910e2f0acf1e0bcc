/*
 * Undoable command that sets the UV rotation of a surface designer and moves the rotation slider
 * to match. Values are kept in degrees and converted to radians for UVRotation, while the slider
 * receives degrees.
 */
using UnityEngine;
using Zalnorel.Global;
using RentaRa;
using RentaRa.Managers;

namespace Zalnorel
{
public class UR_RotationUV : IUndoable 
{
	#region Attributs
	public Function_SurfaceDesigner FunctionToConfigure;
	
	public float OldRotation;
	public float NewRotation;
	#endregion

	#region Method
	public string DoFunctionName 
	{
	    get;set;
	} 
	public bool Do() 
	{
		Debug.Log ("UR_RotationUV, Doing Action");
		// Example: NewRotation 90 gives 90 / 360 * 2π ≈ 1.5708 radians.
		FunctionToConfigure.UVRotation = NewRotation/360*2*Mathf.PI;
		MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel.SliderControllerRotation.SetValueFromRange(NewRotation);
        return true;
	}	
	public string UndoFunctionName 
	{
	    get;set;
	} 
	public bool Undo() 
	{
		Debug.Log ("UR_RotationUV, Undo Action");
		FunctionToConfigure.UVRotation = OldRotation/360*2*Mathf.PI;
		MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel.SliderControllerRotation.SetValueFromRange(OldRotation);
		return true;
	} 
	public bool isUndoable
	{
		get { return true; }
	}
	public bool Reverse{get;set;}
	#endregion
}
}
