/*
 * Wires up the measure-arrow panel. The add button spawns a white MeasureArrow shape through
 * Tab_DP2, and the delete button removes the selected shape. The size field forwards each parsed
 * value as a length to the selected shape's MeasureArrowShape. Select and DeSelect toggle the
 * indicator and the delete button, and deselecting also stops the add-button flash and empties the
 * field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class MeasureArrowSelectUi : SelectUiBase
    {
        [Space]
        [SerializeField] private Button addButton;
        [SerializeField] private Button deleteButton;
        [SerializeField] private TMP_InputField sizeInput;

        [Space]
        [SerializeField] private GameObject selectIndicator;


        private void Start()
        {
            addButton.onClick.AddListener(() =>
            {
                Tab_DP2.Instance.SpawnShape(ShapeType.MeasureArrow, Color.white);
                FlashAddButton();
            });
            
            deleteButton.onClick.AddListener(() =>
            {
                Tab_DP2.Instance.DeleteSelectedShape();
            });
            sizeInput.onValueChanged.AddListener(value =>
            {
                var shapeDP = Tab_DP2.Instance.GetSelectedShape();
                if (shapeDP != null)
                {
                    var measureArrowShape = shapeDP.GetComponent<MeasureArrowShape>();
                    if (measureArrowShape != null)
                    {
                        // Commas become dots and the text is parsed with the invariant culture, so
                        // both "2,5" and "2.5" give 2.5. Text that cannot be parsed is ignored.
                        if (float.TryParse(value.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float result))
                        {
                            // Length changes are not applied while the add button is flashing.
                            if (!_isFlashing)
                            {
                                measureArrowShape.SetLength(result);
                            }
                        }
                    }
                }
            });
        }

        public override void Select()
        {
            _isSelected = true;
            selectIndicator.SetActive(true);
            deleteButton.gameObject.SetActive(true);
        }

        public override void DeSelect()
        {
            _isSelected = false;
            selectIndicator.SetActive(false);
            deleteButton.gameObject.SetActive(false);
            StopFlashingAddButton();
            // Setting the text raises onValueChanged with an empty string. That fails to parse, so
            // no shape length changes.
            SetText("");
        }

        public void SetText(string value)
        {
            sizeInput.text = value;
        }
    }
}
