/*
 * Base for placed shapes, holding the shape type, selection flag and colour, and deleting itself
 * through Tab_DP2.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace RentaRa.Mode2d
{
    public class ShapeDP : MonoBehaviour
    {
        public ShapeType shapeType;
        
        protected bool _isSelected;
        protected Color _selectedColor;

        public virtual void SetSelectedState(bool isSelected)
        {
            _isSelected = isSelected;
        }

        public virtual void OnDeleteButtonPressed()
        {
            Tab_DP2.Instance.UnSelectShapeUi();
            Destroy(gameObject);
        }

        public virtual void SetColor(Color color)
        {
            _selectedColor = color;
        }

        public virtual Color GetColor()
        {
            return _selectedColor;
        }

        /// <summary>
        /// Reads the sizeDelta of this object's RectTransform, so it assumes the shape is a UI
        /// element.
        /// </summary>
        public virtual Vector2 GetSizeDelta()
        {
            return GetComponent<RectTransform>().sizeDelta;
        }
    }
}
