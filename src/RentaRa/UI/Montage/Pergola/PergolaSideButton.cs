/*
 * Extends the item button used for pergola corners with a selected flag, an active state and an
 * add or delete icon. Setting Active switches clickability and the icon holder together.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage.Pergola
{
    // CLASS ******************************************************************************************** PergolaSideButton
    //
    //
    public class PergolaSideButton : PergolaItemButton
    {
        /// <summary>
        /// A plain flag with no visual effect; the visible selection mark is handled by the base
        /// class.
        /// </summary>
        [HideInInspector] public bool Selected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        public bool Active
        {
            get { return _active; }
            set
            {
                // Setting Active to true also shows the icon holder, before any icon sprite has
                // been chosen.
                Interactable = value;
                _active      = value;
                iconHolder.SetActive(_active);
            }
        }

        private bool _active = true;

        private bool _isSelected;

        [Space]
        [SerializeField] private GameObject iconHolder;
        [SerializeField] private Image      iconImage;
        [SerializeField] private Sprite     addIcon;
        [SerializeField] private Sprite     deleteIcon;

        public void ActivateAddIcon()
        {
            iconImage.sprite = addIcon;
            iconHolder.SetActive(true);
            iconImage.transform.localScale = Vector3.one;
        }

        public void ActivateDeleteIcon()
        {
            iconImage.sprite = deleteIcon;
            iconHolder.SetActive(true);
            // The delete icon is drawn at 0.8 times the add icon's scale.
            iconImage.transform.localScale = Vector3.one * 0.8f;
        }

        public void HideIcon()
        {
            iconHolder.SetActive(false);
        }
    }
}
