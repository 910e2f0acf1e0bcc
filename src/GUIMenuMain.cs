/*
 * Main state of the montage screen: whether a montage has started (a background photo is set),
 * the switch between the start screen and the montage, the guide lines of the calibration, and
 * the flush of every placed object when leaving the montage.
 */
using RentaRa.Managers;
using UnityEngine;
using Zalnorel.Global;

public class GUIMenuMain : MonoBehaviour
{
    /// <summary>True when the background comes from the photo library (a preset with its calibration).</summary>
    public bool bpresetPhoto;

    [SerializeField] private BackGridManager backGrid;
    [SerializeField] private EraserV2 eraser;
    /// <summary>Horizon and vanishing guide lines shown while the scale is calibrated.</summary>
    [SerializeField] private GameObject lineDisplay;

    public bool IsStarted { get; private set; }

    private void Awake()
    {
        PC.objGUIMenuMain = this;
    }

    /// <summary>
    /// started: the montage is on (grid and eraser in montage mode, objects can be picked).
    /// takePhoto / importPhoto first go through the camera or the file dialog of the start screen.
    /// </summary>
    public void SetStarter(bool started, bool takePhoto, bool importPhoto)
    {
        IsStarted = started;
        if (!started)
        {
            if (PC.startMontageManager != null) PC.startMontageManager.SwitchToStartMode(true);
            return;
        }
        if ((takePhoto || importPhoto) && PC.startMontageManager != null)
        {
            PC.startMontageManager.SwitchToInGameMode(takePhoto, importPhoto);
        }
        if (backGrid != null) backGrid.SetMontageMode();
        if (eraser != null && !UsefullData.lowTechnologie) eraser.SetVisible(true);
        if (PC.objObjInteraction != null) PC.objObjInteraction.Active = true;
    }

    /// <summary>Shows or hides the guide lines, and the ground grid with them when grid.</summary>
    public void ActivateLineDisplay(bool display, bool grid)
    {
        if (lineDisplay != null) lineDisplay.SetActive(display);
        if (grid && MontageManager.Instance != null && MontageManager.Instance.gridControl != null)
        {
            MontageManager.Instance.gridControl.ChangeGridVisibility(display);
        }
    }

    /// <summary>Creates the secondary tools of the montage (eraser tools) once a montage is loaded.</summary>
    public void CreateOthersGUI()
    {
        if (PC.objGUISubTools == null)
        {
            GUISubTools tools = GetComponent<GUISubTools>();
            if (tools == null) tools = gameObject.AddComponent<GUISubTools>();
            PC.objGUISubTools = tools;
        }
        IsStarted = true;
    }

    /// <summary>Removes every placed object, the surfaces and the undo history (leaving the montage).</summary>
    public void FlushAllObjects()
    {
        if (PC.objObjInteraction != null) PC.objObjInteraction.RemoveSelectedObjects();
        if (PC.objObjInstanciation != null)
        {
            foreach (GameObject go in PC.objObjInstanciation.GetInstantiatedObjects().ToArray())
            {
                if (go == null) continue;
                if (PC.objObjInstanciation.m_mode2D != null) PC.objObjInstanciation.m_mode2D.RemoveObj(go.transform);
                Destroy(go);
            }
        }
        if (PC.ObjSurfaceDesignerUI != null) PC.ObjSurfaceDesignerUI.FlushAllLevels();
        if (PC.objUndoRedo != null) PC.objUndoRedo.ResetStack();
        if (PC.objGUISubTools != null) PC.objGUISubTools.resetEraserV2();
        bpresetPhoto = false;
        IsStarted = false;
    }
}
