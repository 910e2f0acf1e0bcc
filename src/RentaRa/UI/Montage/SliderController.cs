/*
 * Wraps a Unity slider whose own value is treated as 0..1 and maps it to a configurable range. It
 * raises OnValueChanged with the mapped value and OnDragEnded when a drag is released. The arrow
 * buttons, by click or by hold, step the mapped value by an amount picked from the range's upper
 * bound. The value text can use a separate display range plus an offset, so the number shown may
 * differ from the one reported. During a drag the last change is recorded, so that a change
 * landing within IgnoreThreshold seconds of release can be rolled back in OnEndDragSlider.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Zalnorel.Global;
using System.Collections;

namespace RentaRa.UI.Montage
{
    /// <summary>
    /// Custom slider controller for the montage module.
    /// This is a slider that has a range of values on it. The value will be remapped based on the range settings.
    /// The slider has also a visual range, this is used to tell the user the real value of the slider in a visual way.
    /// </summary>
    public class SliderController : MonoBehaviour
    {
        [SerializeField]
        private Slider slider;

        [SerializeField]
        private Button leftButton;

        [SerializeField]
        private Button rightButton;

        [Space]
        [SerializeField]
        private TMP_Text headerText;

        [SerializeField]
        private TMP_Text valueText;

        [Space]
        [SerializeField]
        private CanvasGroup canvasGroup;

        public UnityAction<float> OnValueChanged;
        public UnityAction<float> OnDragEnded;

        [HideInInspector]
        public float StartValue;
        [HideInInspector]
        public float CurrentValue;
        [HideInInspector]
        public float EndValue;

        private Vector2 _sliderRange;
        private Vector2 _sliderTextRange;
        private string _extraSymbol;
        private string _stringFormat = "F2";
        private float _textAddAmount;   // The text might be display with an addition
        private bool _isInteractingWithSlider;

        private float _lastValueChangeTime = 0;
        private float _dragStartTime = 0;
        private float _lastSliderValue = 0;
        private float _prevSliderValue = 0;
        private float _buttonMoveRange = .1f;
        private float _lastMotionDelta = 0f;

        private bool _isDragging = false;

        /// <summary>
        /// Seconds before release within which the last drag change is undone.
        /// </summary>
        private const float IgnoreThreshold = .3f;

        public float SliderValue
        {
            get
            {
                return slider.value;
            }
            set
            {
                Debug.Log($"Setting slider value {value}");
                slider.value = value;
            }
        }

        private void Start()
        {
            leftButton.GetComponent<ArrowSliderButton>().OnHold.AddListener(() => SliderLeft());
            leftButton.onClick.AddListener(() => SliderLeft());

            rightButton.GetComponent<ArrowSliderButton>().OnHold.AddListener(() => SliderRight());
            rightButton.onClick.AddListener(() => SliderRight());

            // The listener ignores the passed value and reads the slider again through
            // OnSliderChanged.
            slider.onValueChanged.AddListener((float value) => OnSliderChanged());
        }

        public void OnBeginDragSlider(BaseEventData data)
        {
            // The last and previous tracked values are seeded with the mapped start value.
            StartValue = GetRemappedValue();
            _isInteractingWithSlider = true;
            _isDragging = true;
            _dragStartTime = Time.unscaledTime;
            _lastSliderValue = StartValue;
            _prevSliderValue = StartValue;

            _lastValueChangeTime = Time.unscaledTime;
        }

        public void OnEndDragSlider(BaseEventData data)
        {
            EndValue = GetRemappedValue();

            // Because we are ignoring the first frames after the drag has started, and in those frames the values 
            // are changing, we need to take a z motion delta and ignore it too.
            if (Time.unscaledTime - _lastValueChangeTime < IgnoreThreshold && Mathf.Abs(_lastMotionDelta) > Mathf.Epsilon)
            {
                float v = CurrentValue - _lastMotionDelta;
                v = Mathf.Clamp(v, _sliderRange.x, _sliderRange.y);

                // When this write changes the slider, onValueChanged fires while _isDragging is
                // still true, so OnSliderChanged runs first with the restored value. CurrentValue
                // is then overwritten with the clamped v.
                slider.value = Remap(_prevSliderValue, _sliderRange, new Vector2(0, 1));
                SetTextValue();

                CurrentValue = v;

                OnValueChanged?.Invoke(CurrentValue);
                Debug.Log($"End: {EndValue} , current: {CurrentValue}");
                EndValue = CurrentValue;
            }
            _isDragging = false;
            OnDragEnded?.Invoke(EndValue);
            // IsSliderInteracting stays true for one more frame after release.
            StartCoroutine(WaitFrameToMarkNotInteractable());
        }

        public void SetIsActive(bool isActive)
        {
            if (canvasGroup == null)
            {
                // A CanvasGroup is added on demand. Inactive means 60% alpha, no interaction and
                // no raycast blocking.
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            canvasGroup.alpha = isActive ? 1 : .6f;
            canvasGroup.interactable = isActive;
            canvasGroup.blocksRaycasts = isActive;
        }

        public void SetUp(string title, Vector2 sliderRange, string extraSymbol, float snapValue = 0, string stringFormat = "F2", float sliderStartValue = -1)
        {
            headerText.text = title;
            _sliderRange = sliderRange;
            _sliderTextRange = sliderRange; // By default, the text range will be the same as the slider range
            _extraSymbol = extraSymbol;
            _stringFormat = stringFormat;

            // A sliderStartValue of -1 leaves the slider where it is. Any other value is written
            // as the raw 0..1 slider value, not as a value in sliderRange.
            if (sliderStartValue != -1)
            {
                slider.value = sliderStartValue;
            }

            SetTextValue();
            // The step is chosen from the upper bound: (0, 180) gives 0.05 and (0, 5) gives 0.005.
            AssignMoveRange(_sliderRange.y);
        }

        /// <summary>
        /// Changes the mapping without moving the slider, so the same position now reports a
        /// different value. At 0.5, range (0, 180) gives 90 and range (0, 90) gives 45. The text is
        /// not refreshed here.
        /// </summary>
        public void UpdateSliderRange(Vector2 value, bool updatedSliderTextRange = true)
        {
            _sliderRange = value;
            AssignMoveRange(_sliderRange.y);

            if (updatedSliderTextRange)
            {
                _sliderTextRange = value;
            }
        }

        public void UpdateSliderTextRange(Vector2 value)
        {
            _sliderTextRange = value;
            valueText.text = (Remap(slider.value, new Vector2(0f, 1f), _sliderTextRange) + _textAddAmount).ToString(_stringFormat) + " " + _extraSymbol;
        }

        public Vector2 GetSliderRange()
        {
            return _sliderRange;
        }

        public float GetRemappedValue()
        {
            return Remap(slider.value, new Vector2(0, 1), _sliderRange);
        }

        public void SetSliderFromRange(float value)
        {
            // Writing slider.value fires onValueChanged only when the value actually changes. The
            // explicit text refresh also covers the unchanged case.
            slider.value = Remap(value, _sliderRange, new Vector2(0, 1));
            SetTextValue();
        }

        public void ChangeTextAddAmount(float value)
        {
            _textAddAmount = value;
        }

        /// <summary>
        /// Unlike SetSliderFromRange, the text is refreshed only through onValueChanged, so it does
        /// not update when the value is unchanged.
        /// </summary>
        public void SetValueFromRange(float value)
        {
            slider.value = Remap(value, _sliderRange, new Vector2(0, 1));
        }

        public void SetTextValue()
        {
            // Example: slider 0.25, text range (0, 180), add amount 0 and format F2 give 45.00,
            // followed by a space and the extra symbol.
            valueText.text = (Remap(slider.value, new Vector2(0f, 1f), _sliderTextRange) + _textAddAmount).ToString(_stringFormat) + " " + _extraSymbol;
        }

        public void SetTextValue(string value)
        {
            valueText.text = value;
        }

        public bool IsSliderInteracting()
        {
            return _isInteractingWithSlider;
        }

        public void SetSliderIntractable(bool value)
        {
            slider.interactable = value;
        }

        private IEnumerator WaitFrameToMarkNotInteractable()
        {
            yield return null;
            if (_isInteractingWithSlider)
            {
                _isInteractingWithSlider = false;
            }
        }

        #region Helpers

        private void OnSliderChanged()
        {
            // previous is captured before CurrentValue is refreshed, so _lastMotionDelta is the
            // size of this single change.
            float previous = CurrentValue;

            SetTextValue();
            CurrentValue = GetRemappedValue();
            OnValueChanged?.Invoke(CurrentValue);


            // To avoid the snapping issue after the drag ended (caused by the physics), we need to calculate the z motion delta
            // so we store the stuff that is being change while the user moves the z pan image.
            if (_isDragging)
            {
                // Keeps the last two drag values, which OnEndDragSlider uses to restore the
                // slider.
                _prevSliderValue = _lastSliderValue;
                _lastSliderValue = CurrentValue;
                _lastValueChangeTime = Time.unscaledTime;
                _lastMotionDelta = CurrentValue - previous;
            }
        }

        private float Remap(float In, Vector2 InMinMax, Vector2 OutMinMax)
        {
            // Linear map, so InMinMax.x and InMinMax.y must differ. Example: 45 from (0, 180) to
            // (0, 1) gives 0.25.
            return OutMinMax.x + (In - InMinMax.x) * (OutMinMax.y - OutMinMax.x) / (InMinMax.y - InMinMax.x);
        }

        private void SliderLeft()
        {
            // The step is in mapped units. SetValueWithoutNotify avoids a second callback, so
            // OnSliderChanged is called once by hand, and the slider clamps the written value to
            // its own limits.
            float v = GetRemappedValue() - _buttonMoveRange;
            slider.SetValueWithoutNotify(Remap(v, _sliderRange, new Vector2(0, 1)));
            OnSliderChanged();
        }

        private void SliderRight()
        {
            float v = GetRemappedValue() + _buttonMoveRange;
            slider.SetValueWithoutNotify(Remap(v, _sliderRange, new Vector2(0, 1)));
            OnSliderChanged();
        }

        private void AssignMoveRange(float maxValue)
        {
            // The cast truncates toward zero before Abs, so 9.9 counts as 9 and gets the small
            // step.
            int range = Mathf.Abs((int)maxValue);
            if (range >= 0 && range <= 9)
            {
                _buttonMoveRange = .005f;
            }
            else
            {
                _buttonMoveRange = .05f;
            }
        }

        #endregion
    }
}
