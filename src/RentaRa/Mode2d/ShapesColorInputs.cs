/*
 * A colour palette of buttons in which exactly one is marked selected. Each click hides the
 * previous indicator, shows the clicked one and raises onColorChanged with its colour. Start marks
 * the default entry without raising the event. ResetDefaultColor goes through the default button's
 * click, so subscribers are notified as if the user had clicked it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class ShapesColorInputs : MonoBehaviour
    {
        [Serializable]
        public class ColorButton
        {
            public Button button;
            public Color color;
            public GameObject selectedIndicator;
        }

        [SerializeField] private List<ColorButton> colorButtons = new();
        /// <summary>
        /// Must be a valid index into colorButtons; Start, GetDefaultColor and ResetDefaultColor
        /// all index with it directly.
        /// </summary>
        [SerializeField] private int defaultSelectedIndex = 0;

        private ColorButton _selectedButton;

        /// <summary>
        /// A multicast delegate that the select panels subscribe to while enabled.
        /// </summary>
        public Action<Color> onColorChanged;

        private void Start()
        {
            foreach (var colorButton in colorButtons)
            {
                colorButton.button.onClick.AddListener((() =>
                {
                    if (_selectedButton != null)
                    {
                        _selectedButton.selectedIndicator.SetActive(false);
                    }
                    
                    _selectedButton = colorButton;
                    _selectedButton.selectedIndicator.SetActive(true);
                    
                    onColorChanged?.Invoke(_selectedButton.color);
                }));
            }

            // Start marks the default entry directly, so onColorChanged is not raised.
            _selectedButton = colorButtons[defaultSelectedIndex];
            _selectedButton.selectedIndicator.SetActive(true);
        }

        public Color GetDefaultColor()
        {
            return colorButtons[defaultSelectedIndex].color;
        }
        
        public void ResetDefaultColor()
        {
            // Invoking the click reuses the listener added in Start, which moves the indicator and
            // notifies subscribers; before Start has run, the invoke has no listener to reach.
            colorButtons[defaultSelectedIndex].button.onClick?.Invoke();
        }
        
        public Color GetSelectedColor()
        {
            if (_selectedButton != null)
            {
                return _selectedButton.color;
            }

            // White is returned only if nothing has been selected yet, which means before Start.
            return Color.white;
        }
    }
}
