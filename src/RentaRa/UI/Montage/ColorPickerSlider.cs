/*
 * Turns a slider position into a color by sampling a gradient texture, reports both the raw value
 * and the color to listeners, and tints an optional preview image. It also tracks whether the
 * slider is being dragged and clears that state one frame after release.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class ColorPickerSlider : MonoBehaviour
    {
        public Color color = Color.white;
        [SerializeField]
        private Slider slider;
        
        [SerializeField]
        private Texture2D colorTexture;

        [Space]
        [SerializeField]
        private Image colorImage;

        public UnityAction<float> OnValueChanged;
        public UnityAction<Color> OnColorChanged;

        public bool Interactable
        {
            set => slider.interactable = value;
            get => slider.interactable;
        }

        public float SliderValue
        {
            set
            {
                Debug.Log($"Setting slider value {value}");
                // Assigning through this setter raises the slider's onValueChanged when the value
                // changes, so the color and both callbacks update as well.
                this.slider.value = value;
            }
            get => this.slider.value;
        }
        
        private void Start()
        {
            slider.onValueChanged.AddListener((value) =>
            {
                OnValueChanged?.Invoke(value);

                // The column is value times width, clamped to the last column, read from row 1.
                // With a 256-wide texture, 0.5 gives column 128, and 1 gives 256, which is clamped
                // to 255.
                color = colorTexture.GetPixel(Mathf.Min((int)(value * colorTexture.width), colorTexture.width - 1), 1);
                OnColorChanged?.Invoke(color);
                if (colorImage != null)
                {
                    colorImage.color = color;
                }
            });
        }

        private bool _isInteractingWithSlider;

        public bool IsSliderInteracting()
        {
            return _isInteractingWithSlider;
        }
        
        public void OnPointerDown(BaseEventData eventData)
        {
            _isInteractingWithSlider = true;
        }

        public void OnPointerUp(BaseEventData eventData)
        {
            StartCoroutine(WaitFrame());
        }

        private IEnumerator WaitFrame()
        {
            yield return null;

            // The flag clears one frame after release, so code that checks IsSliderInteracting in
            // the release frame still sees true.
            if (_isInteractingWithSlider)
            {
                _isInteractingWithSlider = false;
            }
        }
    }
}
