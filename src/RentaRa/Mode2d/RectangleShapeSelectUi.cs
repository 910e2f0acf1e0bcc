/*
 * A panel for standard shapes that adds width and length fields and a size-label toggle to
 * ShapeSelectUi. Field edits resize the shape Tab_DP2 reports as selected, and new shapes take
 * their initial size from the same fields. Input is parsed with commas read as decimal points
 * under the invariant culture, so "2,5" and "2.5" both mean 2.5.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class RectangleShapeSelectUi : ShapeSelectUi
    {
        [Space]
        [SerializeField] private TMP_InputField widthIF;
        [SerializeField] private TMP_InputField lengthIF;
        [SerializeField] private Toggle sizeToggle;

        protected override void Start()
        {
            base.Start();

            // The defaults are assigned before the listeners below are added, so they do not
            // resize any shape at startup.
            widthIF.text = "8";
            lengthIF.text = "5";

            widthIF.onValueChanged.AddListener((value =>
            {
                // An emptied field is ignored, so the shape keeps its last size while the user
                // retypes.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                float size = float.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture);
                // Zero or negative sizes are ignored, and the shape keeps its previous width.
                if (size > 0)
                {
                    var shapeDP = Tab_DP2.Instance.GetSelectedShape();
                    if (shapeDP != null)
                    {
                        var standardShape = shapeDP.GetComponent<StandardShape>();
                        if (standardShape != null)
                        {
                            standardShape.SetWidth(size);
                        }
                    }
                }
            }));
            lengthIF.onValueChanged.AddListener((value =>
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                float size = float.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture);
                if (size > 0)
                {
                    var shapeDP = Tab_DP2.Instance.GetSelectedShape();
                    if (shapeDP != null)
                    {
                        var standardShape = shapeDP.GetComponent<StandardShape>();
                        if (standardShape != null)
                        {
                            standardShape.SetLength(size);
                        }
                    }
                }
            }));

            sizeToggle.onValueChanged.AddListener((value =>
            {
                var shapeDP = Tab_DP2.Instance.GetSelectedShape();
                if (shapeDP != null)
                {
                    var standardShape = shapeDP.GetComponent<StandardShape>();
                    // Size labels are switched only on rectangles; other shape types sharing this
                    // panel are left unchanged.
                    if (standardShape != null && standardShape.shapeType == ShapeType.Rectangle)
                    {
                        standardShape.SetSizeTextState(value);
                    }
                }
            }));
        }

        protected override void OnAddButtonPressed()
        {
            // New shapes from this panel start in the palette's default colour, not its current
            // selection.
            Tab_DP2.Instance.SpawnShape(ShapeType, colorInput.GetDefaultColor());
            FlashAddButton();
        }

        public override void ResetDefaultColor()
        {
            colorInput.ResetDefaultColor();
        }

        public override void AddShapeProperties(ShapeDP shapeDP)
        {
            var standardShape = shapeDP.GetComponent<StandardShape>();
            if (standardShape != null)
            {
                // Empty fields are not guarded here as they are in the listeners, so this relies
                // on both fields holding a number.
                float width = float.Parse(widthIF.text.Replace(',', '.'), CultureInfo.InvariantCulture);
                float length = float.Parse(lengthIF.text.Replace(',', '.'), CultureInfo.InvariantCulture);

                standardShape.SetWidthLength(width, length);

                if (standardShape.shapeType == ShapeType.Rectangle)
                {
                    standardShape.SetSizeTextState(sizeToggle.isOn);
                }
            }
        }

        public void SetWidthLengthValue(float width, float length, bool isTextEnabled = true)
        {
            // ToString uses the current culture and may write a comma; the comma replacement in
            // the parsers accepts that. Setting these texts fires the listeners, so the selected
            // shape is resized to the same values.
            widthIF.text = width.ToString();
            lengthIF.text = length.ToString();
            sizeToggle.isOn = isTextEnabled;
        }
    }
}
