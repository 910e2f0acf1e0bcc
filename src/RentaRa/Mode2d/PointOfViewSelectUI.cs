/*
 * A side panel that creates and edits point-of-view markers through a DpShapeSpawner. The add
 * button spawns a marker in the palette's selected colour. While the panel is selected, the
 * rotation slider and the text field write straight to the marker the spawner reports as selected,
 * and palette changes are forwarded with 0.7 alpha. A new marker receives the panel's current text
 * and rotation before the spawner selects it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class PointOfViewSelectUI : SelectUiBase
    {
        [SerializeField] private PdfInnerRect pdfInnerRect;

        [Space]
        [SerializeField] private Button addButton;
        [SerializeField] private Button deleteButton;
        [SerializeField] private TMP_InputField texIF;
        [SerializeField] private Slider rotationSlider;

        [Space]
        [SerializeField] protected ShapesColorInputs colorInput;

        [SerializeField] private GameObject selectIndicator;

        [Space]
        [SerializeField] private DpShapeSpawner dpShapeSpawner;

        private void Start()
        {
            addButton.onClick.AddListener((() =>
            {
                dpShapeSpawner.SpawnShape(ShapeType.PointOfView, colorInput.GetSelectedColor());
                FlashAddButton();
            }));
            deleteButton.onClick.AddListener((() => dpShapeSpawner.DeleteSelectedShape()));
            rotationSlider.onValueChanged.AddListener((value =>
            {
                if (_isSelected)
                {
                    ShapeDP shapeDP = dpShapeSpawner.GetSelectedShape();
                    if (shapeDP != null)
                    {
                        // Mathf.Lerp clamps its parameter to 0..1, so the slider maps 0 to -180°,
                        // 0.5 to 0° and 0.75 to 90°.
                        float roValue = Mathf.Lerp(-180f, 180f, rotationSlider.value);
                        shapeDP.GetComponent<PointOfViewObject>().SetRotationValue(roValue);
                    }
                }
            }));

            //Textbox
            texIF.onValueChanged.AddListener((value =>
            {
                // Setting texIF.text from code also fires this listener, so while selected, a
                // value written through SetText is echoed back to the selected marker.
                if (_isSelected)
                {
                    ShapeDP shapeDP = dpShapeSpawner.GetSelectedShape();
                    if (shapeDP != null)
                    {
                        shapeDP.GetComponent<PointOfViewObject>().SetText(value);
                    }
                }
            }));
        }

        private void OnEnable()
        {
            if (colorInput != null)
            {
                // The color handler is subscribed only while this panel is enabled, so a hidden
                // panel ignores palette clicks.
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

        private void OnColorChanged(Color color)
        {
            if (_isSelected)
            {
                color.a = 0.7f;
                dpShapeSpawner.ChangeShapeColor(color);
            }
        }

        public override void AddShapeProperties(ShapeDP shapeDP)
        {
            PointOfViewObject pointOfViewObject = shapeDP.GetComponent<PointOfViewObject>();
            pointOfViewObject.SetText(texIF.text);
            float roValue = Mathf.Lerp(-180f, 180f, rotationSlider.value);
            pointOfViewObject.SetRotationValue(roValue);

            // The rotation is applied before selection is requested; selection is deferred through
            // the spawner's WaitFrameToSelectShape.
            dpShapeSpawner.WaitFrameToSelectShape(ShapeType.PointOfView, pointOfViewObject, false);
        }

        public override void Select()
        {
            _isSelected = true;

            selectIndicator.SetActive(true);
            deleteButton.gameObject.SetActive(true);
        }

        public override void DeSelect()
        {
            // The flag is cleared before the text is emptied, so the change event raised by the
            // blank text skips the marker and its label is kept.
            _isSelected = false;

            selectIndicator.SetActive(false);
            deleteButton.gameObject.SetActive(false);
            texIF.text = "";
        }

        public void SetText(string value)
        {
            texIF.text = value;
        }
    }
}
