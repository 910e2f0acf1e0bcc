/*
 * Base class for the pool drawings. It holds a sprite image, its rect and the labels for length,
 * width and area, and resizes the rect so the drawing fits sizeLimits in UI pixels. Subclasses
 * change what the two dimensions mean. GetMeterSize turns the current rect width into pixels per
 * meter for the shared scale.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class PoolImage : MonoBehaviour
    {
        [SerializeField] protected Image poolImage;
        [SerializeField] protected RectTransform poolImageRect;
        
        [Space(10)]
        [SerializeField] protected TMP_Text lengthText;
        [SerializeField] protected TMP_Text widthText;
        [SerializeField] protected TMP_Text areaText;

        [Space(10)]
        [SerializeField] protected Vector2 sizeLimits = new Vector2(316, 200);

        protected float _imageAspectRatio;
        protected float _length;
        protected float _width;
        protected float _depth;

        /// <summary>
        /// The width is set to the limit and the height follows the sprite's aspect, so an 800 by
        /// 400 sprite gives 316 by 158 with the default limits; the height is not capped here.
        /// </summary>
        public virtual void SetImage(Sprite sprite)
        {
            poolImage.sprite = sprite;
            Vector2 imageSize = sprite.rect.size;
            _imageAspectRatio = imageSize.x/imageSize.y;
            
            poolImageRect.sizeDelta = new Vector2(sizeLimits.x, sizeLimits.x / _imageAspectRatio);
        }

        /// <summary>
        /// Does nothing in the base class; TopPoolImage overrides it.
        /// </summary>
        public virtual void SetSide(bool isFrontSide)
        {
            
        }
        
        public virtual void SetAreaText(string area)
        {
            areaText.text = area;
        }

        /// <summary>
        /// A pool that is longer than it is wide takes the full limit width with no height cap, for
        /// example 8 by 4 gives 316 by 158. Otherwise the rect is fitted, so 3 by 4 gives 150 by
        /// 200.
        /// </summary>
        public virtual void UpdateTextSize(float length, float width)
        {
            _length = length;
            _width = width;
            lengthText.text = length.ToString("F2") + " m";
            widthText.text = width.ToString("F2") + " m";

            if (_length > _width)
            {
                _imageAspectRatio = length/width;
                poolImageRect.sizeDelta = new Vector2(sizeLimits.x, sizeLimits.x / _imageAspectRatio);
            }
            else
            {
                _imageAspectRatio = length/width;
                poolImageRect.sizeDelta = CalculateMaxDimensions(_imageAspectRatio, sizeLimits.x, sizeLimits.y);
            }
        }
        
        /// <summary>
        /// Pixels per meter along the length, for example 316 / 8 = 39.5; this needs a nonzero
        /// length.
        /// </summary>
        public float GetMeterSize()
        {
            return poolImageRect.sizeDelta.x / _length;
        }

        /// <summary>
        /// Each line edit refits the rect to the new length-over-width ratio.
        /// </summary>
        public virtual void UpdateFirstLineSize(float length)
        {
            _length = length;
            lengthText.text = length.ToString("F2") + " m";
            
            _imageAspectRatio = _length / _width;
            poolImageRect.sizeDelta = CalculateMaxDimensions(_imageAspectRatio, sizeLimits.x, sizeLimits.y);
        }

        public virtual void UpdateSecondLineSize(float width)
        {
            _width = width;
            widthText.text = width.ToString("F2") + " m";
            
            _imageAspectRatio = _length / _width;
            poolImageRect.sizeDelta = CalculateMaxDimensions(_imageAspectRatio, sizeLimits.x, sizeLimits.y);
        }
        
        /// <summary>
        /// Fits the ratio inside maxWidth by maxHeight. With 316 by 200, ratio 2 gives 316 by 158,
        /// ratio 1.2 first gives 316 by 263.3 and is capped to 240 by 200, and ratio 0.5 gives 100
        /// by 200. A ratio of exactly 1 takes the height-first branch.
        /// </summary>
        protected virtual Vector2 CalculateMaxDimensions(float aspectRatio, float maxWidth, float maxHeight)
        {
            float newWidth, newHeight;

            if (aspectRatio > 1)
            {
                newWidth = maxWidth;
                newHeight = maxWidth / aspectRatio;

                if (newHeight > maxHeight)
                {
                    newHeight = maxHeight;
                    newWidth = maxHeight * aspectRatio;
                }
            }
            else
            {
                newHeight = maxHeight;
                newWidth = maxHeight * aspectRatio;

                if (newWidth > maxWidth)
                {
                    newWidth = maxWidth;
                    newHeight = maxWidth / aspectRatio;
                }
            }

            return new Vector2(newWidth, newHeight);
        }
    }
}
