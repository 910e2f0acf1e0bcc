using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace RentaRa.Mode2d
{
    /// <summary>
    /// Represents the UI for selecting and interacting with a line shape in the 2D editor mode.
    /// </summary>
    public class LineShapeSelectUi : ShapeSelectUi
    {
        [Space]
        [SerializeField] private TMP_InputField thicknessIF;
        [SerializeField] private Vector2 thicknessRange = new Vector2(0.25f, 5f);

        /// <summary>
        /// Called before the first frame update.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            thicknessIF.text = "1";
            thicknessIF.onValueChanged.AddListener((value) =>
            {
                if (string.IsNullOrEmpty(value)) return;
                if (!float.TryParse(value.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float floatValue)) return;
                float newValue = Mathf.Clamp(floatValue, thicknessRange.x, thicknessRange.y);
                if (newValue > 0)
                {
                    var shapeDP = Tab_DP2.Instance.GetSelectedShape();
                    if (shapeDP != null)
                    {
                        var lineShape = shapeDP.GetComponent<LineShape>();
                        if (lineShape != null)
                        {
                            lineShape.SetLineThickness(newValue);
                        }
                    }
                }

                if (floatValue < 0 || floatValue > thicknessRange.y)
                {
                    thicknessIF.text = newValue.ToString();
                }
            });
        }


        /// <summary>
        /// Overrides the OnAddButtonPressed method from the base class.
        /// </summary>
        protected override void OnAddButtonPressed()
        {
            Tab_DP2.Instance.SpawnShape(ShapeType, colorInput.GetSelectedColor());
            FlashAddButton();
        }

        /// <summary>
        /// Adds shape properties to the specified ShapeDP object.
        /// </summary>
        /// <param name="shapeDP">The ShapeDP object to add shape properties to.</param>
        public override void AddShapeProperties(ShapeDP shapeDP)
        {
            LineShape lineShape = shapeDP.GetComponent<LineShape>();
            if (lineShape != null)
            {
                if (!float.TryParse(thicknessIF.text.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float linethickness)) return;
                linethickness = Mathf.Clamp(linethickness, thicknessRange.x, thicknessRange.y);
                lineShape.SetLineThickness(linethickness);
            }
        }

        public void SetInputFieldValue(float value)
        {
            thicknessIF.text = value.ToString();
        }
    }
}
