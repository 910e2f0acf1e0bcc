/*
 * Drives the pergola designer window for the selected pergola. Awake registers this component as
 * the global PC.ObjNewPergolaDesignerUi and Start disables it, so the designer runs only after
 * DoActionUINew starts it. SetSelectedPergola keeps PergolaToConfigure and its
 * Function_PergolaDesigner in step. Menu requests open the montage canvas window or one of its
 * functions, HideDesignerMenus closes the menu stack from the bottom up, and ExecuteAction
 * forwards selection events to every enabled menu on the designer's menu object.
 */
using RentaRa.Managers;
using RentaRa.UI.Montage;
using Zalnorel.Global;
using UnityEngine;

public class NewPergolaDesignerUI : NewDesignerUI
{
    [HideInInspector]
    public Function_PergolaDesigner FunctionToConfigure;

    [HideInInspector]
    public GameObject PergolaToConfigure;

    // Use this for initialization
    void Awake()
    {
        // A second instance logs an error but still replaces the registered one.
        if (PC.ObjNewPergolaDesignerUi != null)
        {
            Debug.LogError("PC.ObjNewPergolarDesignerUi already initialized!");
        }

        PC.ObjNewPergolaDesignerUi = this;
    }

    // Use this for initialization
    void Start()
    {
        // Stays disabled until DoActionUINew enables it, so LateUpdate does not run while no
        // designer session is active.
        enabled = false;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (PergolaToConfigure == null)
        {
            return;
        }
        // gestion souris
        float rotation;
        float incline;
        float zoom;
        // Input is polled each frame, but only while a pergola is selected.
        PC.In.Zoom_n_drag2V_n_rotate2D(out zoom, out incline, out rotation);
    }

    public override bool IsLowerMenuEnabled()
    {
        return !MontageManager.Instance.CanvasMontage.PergolaDesigner.ModifyMode;
    }

    #region DesignerUI

    // Called when the designer object is selected by the user or when the user clicks on the Right Panel > Configure
    public override void StartDesigner(GameObject go)
    {
        SetSelectedPergola(go);
    }

    // Called when Clicking on Right panel > Hide on the designer object
    public override void StopDesigner()
    {
        SetSelectedPergola(null);
    }

    public override void RestartDesigner(GameObject go)
    {
        Debug.Log("RestartDesigner");
        SetSelectedPergola(go);
    }

    public void DoActionUINew(GameObject go, ConfigurationButton configurationButton)
    {
        // The first call of a session selects the pergola, shows objects and menus, generates,
        // then enables this component; later calls only route the button to the window.
        if (!enabled)
        {
            StartDesigner(go);

            ShowDesignerObjects();
            ShowDesignerMenus(configurationButton);
            Generate();
            enabled = true;
        } else
        {
            ShowDesignerMenus(configurationButton);
        }
    }

    public override void ShowDesignerMenus(GUIItemV2 item)
    {
        Debug.Log("Pergola ShowDesignerMenus Old:");
        base.ShowDesignerMenus(item);
        bool isPergolaWindowOpen = MontageManager.Instance.CanvasMontage.PergolaDesigner.IsOpened();
        if (!isPergolaWindowOpen)
        {
            // The window is not opened while an object swap is in progress.
            if (!PC.objObjInteraction.IsSwapping)
            {
                MontageManager.Instance.CanvasMontage.PergolaDesigner.SetVisibility(true);
            }
            return;
        }
        else
        {
            Debug.Log("Pergola designer already opened");
            return;
        }
    }

    public void ShowDesignerMenus(ConfigurationButton buttonItem)
    {
        Debug.Log("Pergola ShowDesignerMenus New:");
        bool isPergolaWindowClosed = !MontageManager.Instance.CanvasMontage.PergolaDesigner.IsOpened();

        if (isPergolaWindowClosed)
        {
            if (!PC.objObjInteraction.IsSwapping)
            {
                MontageManager.Instance.CanvasMontage.PergolaDesigner.SetVisibility(true);
            }
        }
        else
        {
            // When the window is already open, the button's private name chooses which function to
            // open, and a null button leaves the window as it is. The call that opens the window
            // does not also open the button's function.
            string configurationType = buttonItem != null ? buttonItem.privateName : null;
            if (buttonItem != null)
            {
                MontageManager.Instance.CanvasMontage.PergolaDesigner.OpenFunction(configurationType);
            }
        }
    }
    #endregion

    public override void HideDesignerMenus()
    {
        // masque la fenÃªtre
        MontageManager.Instance.CanvasMontage.PergolaDesigner.SetVisibility(false);

        // masque les menus ouverts du plus haut au plus bas
        NewGUIMenuBase m = MenuBase;
        // Walks down to the lowest open menu first, so menus close from the deepest level upward
        // and each upper menu regains focus after its child closes.
        while (m != null && m.LowerMenu != null)
        {
            m = m.LowerMenu;
        }

        while (m != null)
        {
            if (m.DisplayGUI)
            {
                // fonctions de masquage propres aux menus
                m.ExecuteAction(NewGUIItemAction.MenuClose, null);
                if (m.UpperMenu != null)
                {
                    m.UpperMenu.ExecuteAction(NewGUIItemAction.MenuFocusOn, null);
                }
            }
            m = m.UpperMenu;
        }
        // The chain is dropped after closing, so the next session builds a new one.
        MenuBase = null;
    }

    public override bool IsCursorOnGUI()
    {
        bool res = false;

        // True when the cursor is over any enabled menu on the designer's menu object.
        NewGUIMenuInterface[] menus = GameObject.Find("MainWithLibs/NewGUIMenus/PergolaDesigner").GetComponents<NewGUIMenuInterface>();
        foreach (NewGUIMenuInterface menu in menus)
        {
            NewGUIMenuBase nguimb = menu as NewGUIMenuBase;
            if (nguimb != null && nguimb.enabled)
            {
                // retourne vrai si on est sur les icÃ´nes de menu
                res |= nguimb.IsCursorOnGUI();
            }
        }
        return res;
    }

    public override bool ExecuteAction(NewGUIItemAction action, NewGUIItemBase item)
    {
        Debug.Log(string.Format("PergolaUI ExecuteAction: {0}", action));
        switch (action)
        {
            case NewGUIItemAction.TestSubObject:
                {
                    // Returns false if the base handled it; otherwise every enabled menu on the
                    // designer menu object receives the action, and the result is true if any of
                    // them handled it.
                    if (base.ExecuteAction(action, item))
                    {
                        return false;
                    }
                    GameObject go = GameObject.Find("MainWithLibs/NewGUIMenus/PergolaDesigner");
                    if (go != null)
                    {
                        bool res = false;
                        foreach (NewGUIMenuBase menu in go.GetComponents<NewGUIMenuBase>())
                        {
                            if (menu.enabled)
                            {
                                res |= menu.ExecuteAction(action, item);
                            }
                        }
                        return res;
                    }
                    return false;
                }
            case NewGUIItemAction.NewSelectedObject:
                {
                    if (base.ExecuteAction(action, item))
                    {
                        return false;
                    }
                    GameObject go = GameObject.Find("MainWithLibs/NewGUIMenus/PergolaDesigner");
                    if (go != null)
                    {
                        bool res = false;
                        foreach (NewGUIMenuBase menu in go.GetComponents<NewGUIMenuBase>())
                        {
                            if (menu.enabled)
                            {
                                res |= menu.ExecuteAction(action, item);
                            }
                        }
                        return res;
                    }
                    return false;
                }
            default:
                break;
        }
        if (action == NewGUIItemAction.SelectedSubObject)
        {
            Debug.Log("Select sub object action");
            if (!base.ExecuteAction(action, item))
            {
                MontageManager.Instance.CanvasMontage.PergolaDesigner.OpenedFunction.SelectSubObject();
            }
            // Always reports handled, but the opened function is asked to select the sub-object
            // only when the base did not handle it.
            return true;
        }
        return base.ExecuteAction(action, item);
    }

    public void SetSelectedPergola(GameObject goPergola)
    {
        // Only a change of pergola updates the function reference and refreshes the menu actions,
        // and passing null clears both.
        if (PergolaToConfigure != goPergola)
        {
            PergolaToConfigure = goPergola;
            FunctionToConfigure = PergolaToConfigure != null ? goPergola.GetComponent<Function_PergolaDesigner>() : null;
            if (MenuBase != null)
            {
                MenuBase.UpdateActions();
            }
        }
    }
}
