/*
 * Undoable command that creates a new surface from the model of an existing one and, on undo,
 * deletes it while keeping enough state to rebuild it. Creation and deletion complete through
 * UsefullEvents callbacks, each subscribed just before the request and unsubscribed when it fires.
 * Undo saves the new surface's transforms, outline points, material configuration and order. A
 * later Do makes a fresh object and restores these onto it. Because each redo yields a different
 * object, deleted ids are tracked in s_madeAgain.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Zalnorel
{
public class UR_CreateSurface : IUndoable 
{
	#region Attributs
	public GameObject OldSurfaceToConfigure;
	public GameObject NewSurfaceToConfigure;

	public Point2Data[] NewPoints;

    public Vector3 NewPosition = Vector3.zero;
    public Vector3 NewRotation = Vector3.zero;
    public Vector3 NewScale = Vector3.zero;

    public Vector3 NewPositionSub = Vector3.zero;
    public Vector3 NewRotationSub = Vector3.zero;
    public Vector3 NewScaleSub = Vector3.zero;

    public int NewOrder = -1;

    Dictionary<string, int> _newConfig;

    // A surface deleted by one of these commands and made again when that is undone is a new object: the id of
    // the one deleted gives the one made in its place, for the other commands that still hold the deleted one.
    static readonly Dictionary<int, GameObject> s_madeAgain = new Dictionary<int, GameObject>();
    /// <summary>
    /// Instance id of the surface this command last deleted; 0 until Undo has run.
    /// </summary>
    int _deletedId;
	#endregion

	#region Method
	public string DoFunctionName 
	{
	    get;set;
	} 
	public bool Do() 
    {
        UsefullEvents.OnCloneObjectCB += UR_CreateSurfaceCB;


        OSLibObject os_lib_obj = OldSurfaceToConfigure.GetComponent<ObjData>().ObjectModel;
        // The new object arrives later through the clone callback rather than as a return value.
        Zalnorel.Global.PC.objObjInstanciation.AddObject(os_lib_obj, 0, 0, 1, -1);

        return true;
	} 

    void UR_CreateSurfaceCB(GameObject go)
    {
        // Records the replacement for the surface deleted by this command's last Undo.
        if (_deletedId != 0) s_madeAgain[_deletedId] = go;
        NewSurfaceToConfigure = go;

        Function_SurfaceDesigner fsd = go.GetComponent<Function_SurfaceDesigner>();

        // These are only all set after an Undo, so the first Do keeps the new object's defaults
        // and a redo restores the saved state.
        if (NewPoints != null && _newConfig != null && NewOrder>-1)
        {
            Transform tr = go.transform;
            tr.position = NewPosition;
            tr.eulerAngles = NewRotation;
            tr.localScale = NewScale;
            tr = tr.Find("surface");
            tr.position = NewPositionSub;
            tr.eulerAngles = NewRotationSub;
            tr.localScale = NewScaleSub;
            fsd.PointsData = NewPoints;
            go.GetComponent<ObjData>().ApplyMaterialsConfiguration(_newConfig);
            Zalnorel.Global.PC.ObjSurfaceDesignerUI.GetLevel(fsd.Level).ChangeSurfaceOrder(fsd, NewOrder);
        }

        Zalnorel.Global.PC.ObjSurfaceDesignerUI.RestartDesigner(go);

        UsefullEvents.OnCloneObjectCB -= UR_CreateSurfaceCB;
    }
	
	public string UndoFunctionName 
	{
	    get;set;
	} 
	public bool Undo() 
	{
        UsefullEvents.OnDeleteObjectCB += UR_DeleteSurfaceCB;

        // A destroyed Unity object compares equal to null while the reference itself is still set.
        // Such an object is replaced by its recorded successor, following the chain across several
        // undo and redo rounds.
        while (NewSurfaceToConfigure == null && (object)NewSurfaceToConfigure != null && s_madeAgain.ContainsKey(NewSurfaceToConfigure.GetInstanceID()))
            NewSurfaceToConfigure = s_madeAgain[NewSurfaceToConfigure.GetInstanceID()];
        if (NewSurfaceToConfigure == null)
        {
            Debug.LogError("Surface to configure is null");
            return false;
        }

        // Saves the state that UR_CreateSurfaceCB restores on the next Do.
        _deletedId = NewSurfaceToConfigure.GetInstanceID();
        Transform tr = NewSurfaceToConfigure.transform;
        NewPosition = tr.position;
        NewRotation = tr.eulerAngles;
        NewScale = tr.localScale;

        tr = tr.Find("surface");
        NewPositionSub = tr.position;
        NewRotationSub = tr.eulerAngles;
        NewScaleSub = tr.localScale;

        NewPoints = NewSurfaceToConfigure.GetComponent<Function_SurfaceDesigner>().PointsData;
        _newConfig = NewSurfaceToConfigure.GetComponent<ObjData>().GetMaterialsConfiguration();
        NewOrder = NewSurfaceToConfigure.GetComponent<Function_SurfaceDesigner>().Order;

        // Deletion goes through selection: the surface is selected, the delete is fired, and
        // UR_DeleteSurfaceCB finishes the step.
        Zalnorel.Global.PC.objObjInteraction.SetSelected(NewSurfaceToConfigure, true);
        Zalnorel.Global.PC.objObjInteraction.FireDeleteObject();

		return true;
	} 

    void UR_DeleteSurfaceCB(bool ok)
    {
        NewSurfaceToConfigure = null;
        // The designer returns to the surface the new one was made from.
        Zalnorel.Global.PC.ObjSurfaceDesignerUI.RestartDesigner(OldSurfaceToConfigure);
        UsefullEvents.OnDeleteObjectCB -= UR_DeleteSurfaceCB;
    }

	public bool isUndoable
	{
		get { return true; }
	}
	public bool Reverse{get;set;}
	#endregion
}
}
