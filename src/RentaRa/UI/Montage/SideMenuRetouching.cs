/*
 * Side menu for retouching. Hide and UnHide start the same PC.objGUISubTools mode and differ only
 * in the flag passed to StartGomme. Both close the right menu, hide the buttons holder and switch
 * object interaction off. Reset calls resetEraserV2.
 */
using RentaRa.Managers;
using Zalnorel.Global;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class SideMenuRetouching : SideMenu
    {

        [Space] 
        [SerializeField] private Button hideButton;
        [SerializeField] private Button unHideButton;
        [SerializeField] private Button resetRetouchingButton;
        
        private void Start()
        {
            hideButton.onClick.AddListener(() => { OnHideButtonPressed(); });
            unHideButton.onClick.AddListener(() => { OnUnHideButtonPressed(); });
            resetRetouchingButton.onClick.AddListener(() => { ResetMaskButtonPressed(); });

        }
        
        private void OnHideButtonPressed()
        {
            // The sub tools are activated before the mode is chosen, in both handlers.
            PC.objGUISubTools.Activate();
            PC.objGUISubTools.StartGomme(true);
            MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.Close();
            MontageManager.Instance.CanvasMontage.HideButtonsHolder();
            // Neither handler turns object interaction back on; it stays off after this.
            PC.objObjInteraction.Active = false;
        }

        private void OnUnHideButtonPressed()
        {
            PC.objGUISubTools.Activate();
            PC.objGUISubTools.StartGomme(false);
            MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.Close();
            MontageManager.Instance.CanvasMontage.HideButtonsHolder();
            PC.objObjInteraction.Active = false;
        }

        private void ResetMaskButtonPressed()
        {
            PC.objGUISubTools.resetEraserV2();
        }
        
    }
}
