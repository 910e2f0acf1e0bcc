/*
 * Drives one button in a configuration list, either as a plain action button with an icon or as a
 * checkbox that swaps between on and off sprites. Setup fills in the label, action and toggle
 * state. A click flips a checkbox, updates its icon, passes the new state to a related button's
 * EnableUI and then runs the action. A related button that is disabled collapses by shrinking its
 * height and preferred size to zero, and it stops accepting clicks.
 */
using DG.Tweening;
using RentaRa.Scriptables;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class ConfigurationButton : MonoBehaviour
    {
        [SerializeField]
        private UISettings uISettings;

        [SerializeField] 
        private TMP_Text text;

        [SerializeField]
        private Image image;

        [SerializeField]
        private Button button;
        
        [SerializeField]
        private LayoutElement layoutElement;

        [Space]
        [SerializeField]
        private Sprite toggleOnIcon;
        [SerializeField]
        private Sprite toggleOffIcon;

        public int ActionId;
        public bool isHideObject;

        public string privateName;

        private System.Action _buttonAction;
        private bool _isToggle;
        private bool _toggleIsOn;
        private string objName = "";
        
        private ConfigurationButton _relateItem;
        private string _relateItemString;
        /// <summary>
        /// Starts true, so the first EnableUI = true does nothing; only an actual change animates.
        /// </summary>
        private bool _enableUI = true;

        public Button Button => button;
        public TMP_Text Text => text;

        public bool IsCheckbox => _isToggle;
        public bool CheckboxValue
        {
            get => _toggleIsOn;
            set
            {
                _toggleIsOn = value;
                // Only the icon follows this setter; the related button is updated by clicks and
                // by SetRelateItem.
                image.sprite = _toggleIsOn ? toggleOnIcon : toggleOffIcon;
            }
        }

        public bool EnableUI
        {
            set
            {
                if (_enableUI != value)
                {
                    _enableUI = value;
                    AnimateUI(value);
                }
            }
        }

        public ConfigurationButton RelateItem => _relateItem;
        public string RelateItemString => _relateItemString;

        private void Start()
        {
            button.onClick.AddListener(() =>
            {
                if (_isToggle)
                {
                    _toggleIsOn = !_toggleIsOn;
                    image.sprite = _toggleIsOn ? toggleOnIcon : toggleOffIcon;
                    
                    // The related item follows the new state before the action runs, so the action
                    // sees it already shown or collapsed.
                    if(_relateItem != null)
                    {
                        _relateItem.EnableUI = _toggleIsOn;
                    }
                }
                _buttonAction?.Invoke();
            });
        }
        
        public void Setup(string name, Sprite icon, System.Action onClickAction, int actionId, string functionName, bool isToggle = false, bool toggleIsOn = false)
        {
            text.text = name;
            _buttonAction = onClickAction;
            _isToggle = isToggle;
            _toggleIsOn = toggleIsOn;
            privateName = functionName;
            ActionId = actionId;

            // Checkbox buttons take their sprite from the toggle state and ignore the icon that
            // was passed in.
            if (_isToggle)
            {
                image.sprite = _toggleIsOn ? toggleOnIcon : toggleOffIcon;
            }
            else
            {
                image.sprite = icon;
            }
        }

        public void ActivateFlashingColorEffect()
        {
            Color targetColor = Color.green;
            targetColor.a = 0.89f;

            // Tints each transform that GetChildrenWithName returns for Background to green at
            // 0.89 alpha; each one needs an Image component.
            var transformationRightTransform = transform.GetChildrenWithName("Background");

            foreach (var item in transformationRightTransform)
            {
                item.GetComponent<Image>().color = targetColor;
            }
        }

        public void UpdateText(string value)
        {
            text.text = value;
        }

        public void SetObjName(string _objName)
        {
            objName = _objName;
        }

        public string GetObjName()
        {
            return objName;
        }
        
        public void SetRelateItem(ConfigurationButton item)
        {
            _relateItem = item;
            if (_relateItem != null)
            {
                // Syncs the related button right away, so a checkbox that is off collapses it at
                // once.
                _relateItem.EnableUI = _toggleIsOn;
            }
        }
        
        public void SetRelateItem(string item)
        {
            _relateItemString = item;
        }

        private void AnimateUI(bool isOpen)
        {
            button.interactable = isOpen;

            transform.DOScaleY(isOpen ? 1f : 0f, uISettings.AnimeTime);
            // Collapsing animates the Y scale and the preferred height to 0, and opening restores
            // scale 1 and height SideButtonSize, both over AnimeTime. This way the button gives up
            // or regains its layout space.
            layoutElement.DOPreferredSize(isOpen ? new Vector2(0, uISettings.SideButtonSize) : new Vector2(0, 0), uISettings.AnimeTime);
        }
    }
}
