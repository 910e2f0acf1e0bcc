/*
 * Edits circle shapes by sizing them from a single diameter input field. Start seeds the field
 * with 5 and then listens for edits, resizing the currently selected shape live.
 * AddShapeProperties applies the same diameter to a newly created shape. Typed text is read with
 * either a comma or a dot as the decimal separator.
 */
using System;
using System.Globalization;
using RentaRa.EventSystemProject;
using TMPro;
using UnityEngine;

namespace RentaRa.Mode2d
{
    public class CircleShapeSelectUi : ShapeSelectUi
    {
        [Space]
        [SerializeField] private TMP_InputField diameterIF;

        protected override void Start()
        {
            base.Start();
            // The default is set before the listener is attached, so it resizes no shape.
            diameterIF.text = "5";
            diameterIF.onValueChanged.AddListener(value =>
            {
                if(string.IsNullOrEmpty(value)) return;
                // A comma is turned into a dot before parsing with the invariant culture, so "2,5"
                // reads as 2.5; text that does not parse is ignored.
                if (!float.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var val)) return;
                // Zero and negative diameters leave the selected shape as it is.
                if (val > 0)
                {
                    var shapeDP = Tab_DP2.Instance.GetSelectedShape();
                    if (shapeDP != null)
                    {
                        var standardShape = shapeDP.GetComponent<StandardShape>();
                        if (standardShape != null)
                        {
                            // A circle here is a standard shape whose width and length both equal
                            // the diameter.
                            standardShape.SetWidthLength(val,val);
                        }
                    }
                }
            });
        }


        protected override void OnAddButtonPressed()
        {
            Tab_DP2.Instance.SpawnShape(ShapeType, colorInput.GetSelectedColor());
            
            FlashAddButton();
        }
        
        public override void AddShapeProperties(ShapeDP shapeDP)
        {
            var standardShape = shapeDP.GetComponent<StandardShape>();
            if (standardShape != null)
            {
                // If the field's text does not parse, the new shape keeps its existing size.
                if (!float.TryParse(diameterIF.text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var diameter)) return;
                standardShape.SetWidthLength(diameter, diameter);
            }
        }
        
        public void SetDiameterInputFieldValue(float value)
        {
            diameterIF.text = value.ToString();
        }
    }
}
