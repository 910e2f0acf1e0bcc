/*
 * Moves keyboard focus through a fixed list of TMP input fields with Tab, or backwards with Left
 * Shift held, wrapping at both ends. Each press first adopts whichever field currently has focus,
 * so clicking into a field changes where Tab continues from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class InputNavigator : MonoBehaviour
    {
        [SerializeField]
        private List<TMP_InputField> selectables = new List<TMP_InputField>();
        private TMP_InputField _selected;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Tab))
                HandlePressTab();
        }

        private void HandlePressTab()
        {
            if (selectables.Count <= 0)
                return;
            
            TMP_InputField focused = selectables.Find(selectable => selectable.isFocused);
            if (focused != null)
                _selected = focused;
            
            int dir = (Input.GetKey(KeyCode.LeftShift) ? -1 : +1);
            // With no known selection the index is -1. Tab then goes to the first field, and
            // Shift+Tab gives -2, which wraps to the last field.
            int nextIndex = _selectedIndex + dir;
            if (nextIndex < 0) // loop
                nextIndex = selectables.Count - 1;
            if (nextIndex > selectables.Count - 1) // loop
                nextIndex = 0;

            selectables.ElementAt(nextIndex).Select();
            _selected = selectables[nextIndex];
        }

        private int _selectedIndex => selectables.FindIndex(s => s == _selected);
    }
}
