/*
 * Connects the surface designer to the montage canvas: the designer panel is shown while this
 * component is enabled and hidden when it is disabled. OnMaterialButtonPressed hides the flags and
 * the panel and opens the material menu for CurrentFunction. The menu's OK event, or a
 * click-and-release outside the menu, leads back through OnExitMaterialChangePanel, which restores
 * both. A chosen material goes through an undo/redo command only when it differs from the current
 * one. CurrentFunction must be set before any of these run.
 */
using Zalnorel;
using Zalnorel.Global;
using UnityEngine;

public class GMD_Surface : MonoBehaviour, GUIInterface
{
    #region GUI Methods
    private RentaRa.UI.Montage.SurfaceDesignerPanel surfaceDesignerPanel;
    /// <summary>
    /// Reads and writes the panel's state through the manager singleton rather than a field, so it
    /// always reflects the panel itself.
    /// </summary>
    public bool DisplayGUI
    {
        get
        {
            return RentaRa.Managers.MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel.IsOpened();
        }
        set
        {
            Debug.Log($"GMD_Surface DisplayGui {value}");
            RentaRa.Managers.MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel.SetVisibility(value);
        }
    }

    /// <summary>
    /// Armed by a press outside the open material menu and consumed on the following release, so
    /// closing needs both a press and a release.
    /// </summary>
    private bool exit;
    public bool DisplayMaterials { get; set; }

    public Function_SurfaceDesigner CurrentFunction { get; set; }

    private void Start () 
    {
        surfaceDesignerPanel = RentaRa.Managers.MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel;

        // Clears every listener on the shared button, not only earlier ones from this component,
        // before adding this one.
        surfaceDesignerPanel.MaterialButton.onClick.RemoveAllListeners();
        surfaceDesignerPanel.MaterialButton.onClick.AddListener(() =>
        {
            OnMaterialButtonPressed();
        });
    }
    
    private void OnEnable()
    {
        DisplayGUI = true;
        // Subscribed here and removed in OnDisable, so a disabled component does not react to the
        // OK button.
        RentaRa.Managers.MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.OnOkButtonPressed += OnMaterialOkButtonPressed;
    }
    
    private void OnDisable()
    {
        DisplayGUI = false;
        RentaRa.Managers.MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.OnOkButtonPressed -= OnMaterialOkButtonPressed;
    }

    private void LateUpdate()
    {
        // A press outside the open menu arms exit. On release, the OK event fires, which returns
        // to flag editing through OnMaterialOkButtonPressed, and then the menu closes. In tutorial
        // mode the release only clears the flag.
        if (DisplayMaterials && PC.In.Click1Down() && RentaRa.Managers.MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.IsOpened() && !RentaRa.Managers.MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.IsCursorOnUI())
        {
            exit = true;
        }
        else if (exit && PC.In.Click1Up())
        {
            exit = false;
            if (DisplayMaterials && !isTutorial)
            {
                RentaRa.Managers.MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.OnOkButtonPressed?.Invoke();
                RentaRa.Managers.MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.Close();
            }
        }
    }

    #endregion

    #region GUI Methods
    public void CreateGUIItems()
    {
    }

    public void OnMaterialButtonPressed()
    {
        DisplayMaterials = true;
        CurrentFunction.StopFlagsRenderer();
        CallShowMaterialSelectionUI();
        surfaceDesignerPanel.SetVisibility(false);
    }
    
    public void OnExitMaterialChangePanel()
    {
        DisplayMaterials = false;
        CurrentFunction.StartFlagsRenderer();
        surfaceDesignerPanel.SetVisibility(true);
    }

    public void UpdateGUIItem(GUIItemV2 itm, ItemAction actionId, bool reset = false)
    {
        Debug.Log($"Old GUI call: {actionId}");
    }

    public void UpdateGUI(bool forceRebuild = false, bool forceDisplay = false, bool keepSelected = false)
    {
    }

    /// <summary>
    /// Checks whichever UI is currently shown: the material menu while materials are displayed,
    /// otherwise the designer panel.
    /// </summary>
    public bool IsCursorOnGUI()
    {
        if (DisplayMaterials)
        {
            return RentaRa.Managers.MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.IsCursorOnUI();
        }
        else
        {
            return surfaceDesignerPanel.IsCursorOnUI();
        }
    }

    public void SetVisibility(bool b)
    {
    }

    public bool IsVisible()
    {
        return false;
    }

    public void CanDisplay(bool b)
    {
    }

    private void CallShowMaterialSelectionUI()
    {
        RentaRa.Managers.MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.SetThumbnailsFromModule(
            "mod.surface", CurrentFunction.gameObject, GetCurrentMaterial()
        );
    }

    private void OnMaterialOkButtonPressed()
    {
        if (DisplayMaterials)
        {
            OnExitMaterialChangePanel();
        }
    }

    /// <summary>
    /// Returns the configuration index of the "mod.surface" module. It returns 0 when the model has
    /// no such module, and the last match wins if there are several.
    /// </summary>
    private int GetCurrentMaterial()
    {
        int index = 0;
        
        foreach (OSLibModule module in CurrentFunction.gameObject.GetComponent<ObjData>().ObjectModel.GetModules()
                     .GetStandardModuleList())
        {
            if (module.GetModuleType().Equals("mod.surface"))
            {
                index = CurrentFunction.gameObject.GetComponent<ObjData>().GetCurrentConfiguration()[
                    module.GetModuleType()];
            }
        }
        return index;
    }

    /// <summary>
    /// Creates an undo/redo command only when the index differs, so picking the current material
    /// adds no history entry.
    /// </summary>
    public void ApplyMaterialWithIndex(int index)
    {
        foreach (OSLibModule module in CurrentFunction.gameObject.GetComponent<ObjData>().ObjectModel.GetModules()
                     .GetStandardModuleList())
        {
            if (module.GetModuleType().Equals("mod.surface"))
            {
                if (CurrentFunction.gameObject.GetComponent<ObjData>().GetCurrentConfiguration()[
                        module.GetModuleType()] != index)
                {
                    UR_ChangeMaterialSurface cmd = new UR_ChangeMaterialSurface
                    {
                        CurrentFunction = CurrentFunction,
                        OldIndex = CurrentFunction.gameObject.GetComponent<ObjData>()
                            .GetCurrentConfiguration()[module.GetModuleType()],
                        NewIndex = index
                    };
        
                    PC.objUndoRedo.AddCommand(cmd);
                    PC.objUndoRedo.Do();
                    UpdateActionButtons();
                }
            }
        }
    }

    public void UpdateActionButtons()
    {
        // Does nothing before Start has cached the panel.
        if (surfaceDesignerPanel != null)
        {
            surfaceDesignerPanel.UpdateButtonStats();
            surfaceDesignerPanel.SetLock(CurrentFunction.GetComponent<ObjBehav>().LockInDesignerMode);
        }
    }

    #endregion
    #region Input Management
    [HideInInspector]
    public bool isTutorial;
    #endregion
}
