/*
 * Exposes the serialized transform that holds this side menu's buttons, so other code can reach
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class ConfigurationSideMenu : SideMenu
    {
        [Space]
        [SerializeField] private Transform buttonsHolder;

        public Transform ButtonsHolder => buttonsHolder;
    }
}
