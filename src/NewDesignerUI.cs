/*
 * Base behaviour for a designer that opens through DoActionUI and closes through DoValidateUI,
 * with virtual hooks that subclasses fill in for starting, showing, generating and stopping. While
 * the component is enabled, FixedUpdate keeps the montage canvas's interaction and configuration
 * menus in step with MenuBase. It validates the designer once nothing is selected, and
 * it opens the configuration menu when any menu in the LowerMenu chain wants to display.
 * ExecuteAction is the channel menus use to report actions; the base handles only MenuValidate,
 * which closes the designer.
 */
using UnityEngine;
using RentaRa.Managers;
using UnityEngine.Localization.Settings;

/// <summary>
/// handles the main designer gui
/// </summary>
public class NewDesignerUI : MonoBehaviour, FunctionUI_OS3D
{
	[HideInInspector]
	public NewGUIMenuBase MenuBase = null;

    protected void FixedUpdate()
    {
        if (MenuBase != null)
        {
            // Computed before the designer may be validated below, so it reflects the state at the
            // start of this frame.
            bool bInteractionMenuDisplayNeeded = MenuBase.DisplayGUI && !Zalnorel.Global.PC.objObjInteraction.IsSwapping;
            if (MontageManager.Instance.CanvasMontage.InteractionMenu.IsOpened() != bInteractionMenuDisplayNeeded)
            {
                // The configuration link is switched off only for this SetVisibility call and then
                // restored, so toggling the interaction menu here runs without it.
                bool bCachedConfMenuLink = MontageManager.Instance.CanvasMontage.InteractionMenu.MenuConfigurationLink;
                MontageManager.Instance.CanvasMontage.InteractionMenu.MenuConfigurationLink = false;
                MontageManager.Instance.CanvasMontage.InteractionMenu.SetVisibility(bInteractionMenuDisplayNeeded);
                MontageManager.Instance.CanvasMontage.InteractionMenu.MenuConfigurationLink = bCachedConfMenuLink;
            }

            bool bConfigMenuDisplayNeeded = false;
            if (Zalnorel.Global.PC.objObjInteraction.SelectedObject == null)
            {
                DoValidateUI();
            }
            // The configuration menu is needed if any menu in the chain displays; for example, a
            // hidden base menu with a visible lower menu still keeps it open.
            NewGUIMenuBase currentMenu = MenuBase;
            while (currentMenu != null)
            {
                if (currentMenu.DisplayGUI)
                {
                    bConfigMenuDisplayNeeded = true;
                    break;
                }
                currentMenu = currentMenu.LowerMenu;
            }
            if (MontageManager.Instance.CanvasMontage.ConfigurationMenu.IsOpened() != bConfigMenuDisplayNeeded)
            {
                MontageManager.Instance.CanvasMontage.ConfigurationMenu.SetVisibility(bConfigMenuDisplayNeeded);
                // The interaction menu follows the configuration menu whenever that menu changes,
                // which can override the choice made above in the same frame.
                MontageManager.Instance.CanvasMontage.InteractionMenu.SetVisibility(bConfigMenuDisplayNeeded);
            }
        }
    }



    public virtual bool IsLowerMenuEnabled()
    {
        return ((MenuBase != null) && ((MenuBase.LowerMenu == null) || !MenuBase.LowerMenu.enabled));
    }

    public bool DoActionUI(GameObject go, GUIItemV2 item)
	{
		// The first call runs the start sequence in this order and then enables the component;
		// later calls only refresh the menus. It always reports the action as handled.
		if (!this.enabled)
		{
            StartDesigner(go);
            ShowDesignerObjects();
            ShowDesignerMenus(item);
            Generate();

            this.enabled = true;
        }
		else
		{
            ShowDesignerMenus(item);
        }

		return true;
	}

	public bool DoValidateUI()
	{
		// Tears down in the reverse of the start order, and returns false when the designer was
		// not open.
		if (this.enabled)
		{
            HideDesignerMenus();
            HideDesignerObjects();
            StopDesigner();

            this.enabled = false; 

            return true;
		}

		return false;
	}

	public virtual void StartDesigner(GameObject go)
	{
    }

	public virtual void StopDesigner()
	{
	}

	public virtual void RestartDesigner(GameObject go)
	{
    }

	public virtual void ShowDesignerObjects()
	{
	}

	public virtual void HideDesignerObjects()
	{
	}

	public virtual void ShowDesignerMenus(GUIItemV2 item)
	{
		ExecuteAction(NewGUIItemAction.NewSelectedObject);
    }

	public virtual void HideDesignerMenus()
	{
	}

	public virtual void Generate()
	{
	}

    public virtual bool IsCursorOnGUI()
	{
		return false;
	}

    public virtual bool ExecuteAction(NewGUIItemAction action, NewGUIItemBase item = null)
	{
		if (action == NewGUIItemAction.MenuValidate)
		{
			DoValidateUI();
		}

        return false;
    }
}
