/*
 * Keeps an orientation slider and a text field in step, the field showing the slider value minus a
 * fixed offset. Start sets the allowed range to offset ±180, and ChangeSliderValue parses the
 * field, clamps it, and writes both controls back.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrienterAdjuster : MonoBehaviour
{
    [SerializeField] private Slider orienterSlider;
    [SerializeField] private InputField orienterInput;
    [SerializeField] private float orienterOffset;
    private float borderMin, borderMax;

    private void Start()
    {
        borderMin = -180 + orienterOffset;
        borderMax = 180 + orienterOffset;

        if (orienterSlider != null)
        {
            SetDefaultValue();
        }
    }

    public void SetDefaultValue()
    {
        orienterInput.text = (orienterSlider.value - orienterOffset).ToString();
    }

    public void ChangeSliderValue()
    {
        float inputValue;
        // Unparseable text leaves both controls unchanged.
        if (!float.TryParse(orienterInput.text, out inputValue))
            return;
        inputValue += orienterOffset;

        // Example: offset 90 and input 200 give 290, clamped to 270, so the field is rewritten as
        // 180 and the slider set to 270.
        if (inputValue > borderMax)
            inputValue = borderMax;
        else if (inputValue < borderMin)
            inputValue = borderMin;

        orienterInput.text = (inputValue - orienterOffset).ToString();
        orienterSlider.value = inputValue;
        // Listeners are invoked with the clamped value even if the slider already held it.
        orienterSlider.onValueChanged?.Invoke(inputValue);
    }
}
