/*
 * Shows loading progress as a message, a content line, two side labels and a slider. Callers push
 * every value in through the setters, and Show activates the bar with the slider reset to 0.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.MainMenu
{
    public class LoadingBar : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text loadingMessageText;

        [Space]
        [SerializeField]
        private TMP_Text loadingContentText;
        [SerializeField]
        private TMP_Text leftText;
        [SerializeField]
        private TMP_Text rightText;
        [SerializeField]
        private Slider loadingSlider;


        public void Show()
        {
            gameObject.SetActive(true);
            // Resetting here keeps a reused bar from starting with the previous progress.
            loadingSlider.value = 0;
        }




        public void SetMessageText(string text)
        {
            loadingMessageText.text = text;
        }

        public void SetContentText(string text)
        {
            loadingContentText.text = text;
        }

        public void SetLoadingLeftText(string text)
        {
            leftText.text = text;
        }

        public void SetLoadingRightText(string text)
        {
            rightText.text = text;
        }

        public void UpdateSliderValue(float value)
        {
            // The Slider clamps the value to its configured minimum and maximum.
            loadingSlider.value = value;
        }
    }
}
