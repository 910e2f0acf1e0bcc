/*
 * Shows a resizable compass overlay that a toggle can hide. A slider sets its size between half
 * and one and a half times the default size. GetCompassData and SetCompassData save and restore
 * its visibility, slider value and local position as one tuple. ResetCompass puts it back to a
 * fixed position, the middle scale and visible.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class CompassSelectUI : MonoBehaviour
    {
        
        [SerializeField] private Toggle compassToggle;
        [SerializeField] private Slider scaleSlider;

        [Space]
        [SerializeField] private RectTransform compassRect;

        [Space]
        [SerializeField] private Vector2 defaultRectSize = new Vector2(100f, 100f);
        [SerializeField] private float dragThreshold = 5f;
        private Vector2 _minSize;
        private Vector2 _maxSize;
        
        private bool _canDrag = false;
        private bool _isCompassActive = true;

        
        private Camera _canvasCamera;
        private RectTransform _parentRect;
        private Vector2 _originalOffset;
        private Vector3 _originalMouseDragPosition;
        
        

        private void Start()
        {
            // Bounds for the slider: with the default 100×100, the minimum is 50×50 and the
            // maximum is 150×150.
            _minSize = defaultRectSize * 0.5f;
            _maxSize = defaultRectSize * 1.5f;
            compassToggle.onValueChanged.AddListener(value =>
            {
                // The stored flag is what GetCompassData reports, and it stays in step with the
                // toggle.
                _isCompassActive = value;
                if (!value)
                {
                    _canDrag = false;
                }
                compassRect.gameObject.SetActive(value);
                // While the compass is hidden, the slider is locked so its scale cannot change.
                scaleSlider.interactable = value;
            });
            
            scaleSlider.onValueChanged.AddListener(value =>
            {
                // Vector2.Lerp clamps the slider value to 0..1, so a value of 0.5 gives 100×100
                // with the default size.
                compassRect.sizeDelta = Vector2.Lerp(_minSize, _maxSize, value);
            });
            
            
            _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
            _parentRect = compassRect.parent.GetComponent<RectTransform>();
            
        }

        public void ResetCompass()
        {
          
            compassRect.anchoredPosition = new Vector2(214.1f, 237.7f);
            // A value of 0.5 is the midpoint, so the compass returns to the default size.
            scaleSlider.value = 0.5f;
            compassToggle.isOn = true;
        }
        
        
        

        
        
        public (bool isActive,float scale, Vector3 position) GetCompassData()
        {
            
            // The position is local, which matches how SetCompassData restores it.
            return ( _isCompassActive, scaleSlider.value, compassRect.localPosition);
        }
        
        
        public void SetCompassData(bool isActive, float scale,Vector3 position)
        {
            compassToggle.isOn = isActive;
            scaleSlider.value = scale;
            compassRect.localPosition = position;
            // The bounds are recomputed here so the size comes out right even if this runs before
            // Start has set them.
            _minSize = defaultRectSize * 0.5f;
            _maxSize = defaultRectSize * 1.5f;
            // The size is applied directly as well, because the slider listener does not fire when
            // the value is unchanged.
            compassRect.sizeDelta = Vector2.Lerp(_minSize, _maxSize, scale);
        }
        

        
        
        
        
        
    }
}
