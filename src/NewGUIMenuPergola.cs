/*
 * Pergola designer menu that binds to the auto-feet component of the selected object, turns that
 * object's highlight flashing off while the menu has focus and back on when focus leaves.
 */
using RentaRa.Managers;
using UnityEngine;

public class NewGUIMenuPergola : NewGUIMenuBase
{
    public FunctionConf_PergolaAutoFeet FuncPAF
    {
        get
        {
            return FunctionToConfigure as FunctionConf_PergolaAutoFeet;
        }
    }

    public override bool ExecuteAction(NewGUIItemAction action, NewGUIItemBase item)
    {
        switch (action)
        {
            case NewGUIItemAction.NewSelectedObject:
                base.ExecuteAction(action, item);
                // After the base handles the selection, the function is rebound to the new
                // object's auto-feet component, null if it has none, and the menu is rebuilt for
                // it.
                FunctionToConfigure = GameObjectToConfigure?.GetComponent<FunctionConf_PergolaAutoFeet>();
                ExecuteAction(NewGUIItemAction.MenuRebuild, null);
                break;
            case NewGUIItemAction.MenuFocusOn:
                {
                    // dÃ©sactive le flash du sous objet
                    HighlightingSystem.Highlighter highlighter = FuncPAF != null ? FuncPAF.GetComponent<HighlightingSystem.Highlighter>() : null;
                    if (highlighter != null && highlighter.isActiveAndEnabled)
                    {
                        highlighter.FlashingOff();
                    }
                    break;
                }
            case NewGUIItemAction.MenuFocusOff:
                {
                    // rÃ©active le flash du sous objet
                    HighlightingSystem.Highlighter highlighter = FuncPAF != null ? FuncPAF.GetComponent<HighlightingSystem.Highlighter>() : null;
                    if (highlighter != null && highlighter.isActiveAndEnabled)
                    {
                        highlighter.FlashingOn();
                        // Materials are reinitialised after flashing resumes.
                        highlighter.ReinitMaterials();
                    }
                    break;
                }
            default:
                return base.ExecuteAction(action, item);
        }
        // Handled cases return false, and all other actions return the base result.
        return false;
    }
}
