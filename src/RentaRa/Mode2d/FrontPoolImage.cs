/*
 * Draws a pool section and serves both the front and the side views. It keeps length, width and
 * depth in meters, resizes its rect to fit them, and places two terrain markers at heights
 * proportional to the depth. The side view is fed through the width-specific methods, while the
 * front view uses the length ones.
 */
using TMPro;
using UnityEngine;

namespace RentaRa.Mode2d
{
    public class FrontPoolImage : PoolImage
    {
        [Space(10)]
        [SerializeField] private RectTransform tn1RectTransform;
        [SerializeField] private TMP_Text tn1Text;
        
        [Space(10)]
        [SerializeField] private RectTransform tn2RectTransform;
        [SerializeField] private TMP_Text tn2Text;

        private float _tn1Value;
        private float _tn2Value;
        
        /// <summary>
        /// The labels start from the stored values, so they read 0 cm until a terrain value is set.
        /// </summary>
        private void Start()
        {
            tn1Text.text = (_tn1Value * 100) + " cm";
            tn2Text.text = (_tn2Value * 100) + " cm";
        }

        /// <summary>
        /// Stores meters and shows centimeters, and moves the marker down by its share of the
        /// depth. For example, 0.75 m in a 1.5 m pool drawn 59.25 pixels high sits at -29.625 + 2 =
        /// -27.625.
        /// </summary>
        public void UpdateTn1Value(float tn1Value)
        {
            _tn1Value = tn1Value;
            tn1Text.text = (_tn1Value * 100) + " cm";
            var valValue = _tn1Value / _depth;
            tn1RectTransform.anchoredPosition = new Vector2(tn1RectTransform.anchoredPosition.x, -(valValue * poolImageRect.sizeDelta.y) + 2);
        }

        /// <summary>
        /// Sizes the rect from a pixels-per-meter scale instead of the limits, so the drawing
        /// matches the top view's scale.
        /// </summary>
        public void UpdateMeterSizeFromLength(float meterSize)
        {
            poolImageRect.sizeDelta = new Vector2(meterSize * _length, meterSize * _depth);
        }
        
        public void UpdateMeterSizeFromWidth(float meterSize)
        {
            poolImageRect.sizeDelta = new Vector2(meterSize * _width, meterSize * _depth);
        }

        public void UpdateTn2Value(float tn2Value) 
        {
            _tn2Value = tn2Value;
            tn2Text.text = (_tn2Value * 100) + " cm";
            var valValue = _tn2Value / _depth;
            tn2RectTransform.anchoredPosition = new Vector2(tn2RectTransform.anchoredPosition.x, -(valValue * poolImageRect.sizeDelta.y) + 2);
        }

        /// <summary>
        /// Depth is shown on the widthText label, which is the vertical side of the section, and
        /// the rect is refitted to length over depth.
        /// </summary>
        public void UpdateDepthSize(float depth)
        {
            _depth = depth;
            widthText.text = _depth.ToString("F2") + " m";
            
            _imageAspectRatio =  _length  / _depth;
            poolImageRect.sizeDelta = CalculateMaxDimensions(_imageAspectRatio, sizeLimits.x, sizeLimits.y);
        }

        /// <summary>
        /// The second argument is taken as the depth; the base method also stores it in _width.
        /// </summary>
        public override void UpdateTextSize(float length, float width)
        {
            base.UpdateTextSize(length, width);
            _depth = width;
        }

        public void UpdateWidthValue(float value)
        {
            _width = value;
        }
        
        public override void UpdateFirstLineSize(float length)
        {
            _length = length;
            lengthText.text = length.ToString("F2") + " m";
            
            _imageAspectRatio = _length / _depth;
            poolImageRect.sizeDelta = CalculateMaxDimensions(_imageAspectRatio, sizeLimits.x, sizeLimits.y);
        }

        public override void UpdateSecondLineSize(float width)
        {
            _width = width;
            widthText.text = width.ToString("F2") + " m";

            _imageAspectRatio = _width / _depth;
            poolImageRect.sizeDelta = CalculateMaxDimensions(_imageAspectRatio, sizeLimits.x, sizeLimits.y);
        }
        
        /// <summary>
        /// Side-view counterpart of the first line: the width is shown on the top label and the
        /// rect is fitted to width over depth.
        /// </summary>
        public void UpdateWidthTopLineSize(float value)
        {
            _width = value;
            lengthText.text = value.ToString("F2") + " m";

            _imageAspectRatio = _width / _depth;
            poolImageRect.sizeDelta = CalculateMaxDimensions(_imageAspectRatio, sizeLimits.x, sizeLimits.y);
        }
    }
}
