/*
 * Steps through a list of strings with left and right buttons, wraps at both ends, shows the
 * current entry and reports its index through OnValueChanged.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class MultiValueSelection : MonoBehaviour
    {
        [SerializeField] private Button leftButton;
        [SerializeField] private Button rightButton;
        [SerializeField] private TMP_Text valueText;

        private List<string> _valuesList = new List<string>();
        private int _selectedIndex;

        public int SelectedIndex => _selectedIndex;
        public Action<int> OnValueChanged;

        private void Start()
        {
            leftButton.onClick.AddListener(() =>
            {
                // With three items, stepping left from index 0 gives -1, which wraps to 2.
                _selectedIndex--;
                if (_selectedIndex < 0)
                {
                    _selectedIndex = _valuesList.Count - 1;
                }
                valueText.text = _valuesList[SelectedIndex];
                OnValueChanged?.Invoke(_selectedIndex);
            });

            rightButton.onClick.AddListener(() =>
            {
                // Modulo wraps to the start. With three items, (2 + 1) % 3 gives 0.
                _selectedIndex = (_selectedIndex + 1) % _valuesList.Count;
                valueText.text = _valuesList[SelectedIndex];
                OnValueChanged?.Invoke(_selectedIndex);
            });
        }

        /// <summary>
        /// values must be non-empty and selectedIndex must be inside it, because the text is read
        /// straight from that index. The list is held by reference, and setting it this way does
        /// not raise OnValueChanged.
        /// </summary>
        public void SetUp(List<string> values, int selectedIndex)
        {
            _valuesList = values;
            _selectedIndex = selectedIndex;
            valueText.text = _valuesList[SelectedIndex];
        }
    }
}
