/*
 * A tool panel for standard shapes that routes every action through the Tab_DP2 singleton. Start
 * wires the add and delete buttons. The palette handler is attached on enable and detached on
 * disable, and while the panel is selected, colour picks go to the selected shape with 0.7 alpha.
 * Select and DeSelect toggle the indicator and the optional delete button, and deselecting also
 * stops the add-button blink.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class ShapeSelectUi : SelectUiBase
    {
        [SerializeField] protected PdfInnerRect pdfInnerRect;

        [Space]
        [SerializeField] protected Button addButton;

        [SerializeField] protected Button deleteButton;
        [SerializeField] protected ShapesColorInputs colorInput;

        [Space]
        [SerializeField] protected GameObject selectIndicator;

        protected virtual void Start()
        {
            // Button listeners are added in Start, so subclasses overriding Start call base.Start
            // to keep them.
            addButton.onClick.AddListener((() => OnAddButtonPressed()));
            deleteButton.onClick.AddListener((() => OnDeleteButtonPressed()));
        }

        private void OnEnable()
        {
            if (colorInput != null)
            {
                colorInput.onColorChanged += OnColorChanged;
            }
        }

        private void OnDisable()
        {
            if (colorInput != null)
            {
                colorInput.onColorChanged -= OnColorChanged;
            }
        }

        protected virtual void OnAddButtonPressed()
        {
            Tab_DP2.Instance.SpawnShape(ShapeType, colorInput.GetSelectedColor());
            FlashAddButton();
        }

        protected virtual void OnDeleteButtonPressed()
        {
            Tab_DP2.Instance.DeleteSelectedShape();
        }

        private void OnColorChanged(Color color)
        {
            if (_isSelected)
            {
                // The palette colour is made semi-transparent before it goes to the selected
                // shape.
                color.a = 0.7f;
                Tab_DP2.Instance.ChangeShapeColor(color);
            }
        }

        public override void Select()
        {
            _isSelected = true;

            selectIndicator.SetActive(true);
            // The delete button is optional on this panel, but selectIndicator must always be
            // assigned.
            if (deleteButton != null)
            {
                deleteButton.gameObject.SetActive(true);
            }
        }

        public override void DeSelect()
        {
            _isSelected = false;

            selectIndicator.SetActive(false);
            if (deleteButton != null)
            {
                deleteButton.gameObject.SetActive(false);
            }
            StopFlashingAddButton();
        }
    }
}
