/*
 * Pairs a slider running from 0 to 1 with a label that shows the value rescaled to sliderRange as
 * a whole number. The label is shown only while the pointer hovers, and the handle grows at the
 * same time.
 */
using DG.Tweening;
using RentaRa.Scriptables;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class SliderButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private UISettings uISettings;
        [SerializeField] private Slider slider;
        [SerializeField] private Transform handleRect;
        [SerializeField] private TMP_Text valueText;

        [SerializeField] private Vector2 sliderRange = new Vector2(0f, 100f);

        public Slider Slider => slider;

        private void Start()
        {
            slider.onValueChanged.AddListener(value =>
            {
                valueText.text = ((int)Remap(value, new Vector2(0, 1), sliderRange)).ToString();
            });
        }

        /// <summary>
        /// The label is also written here, because setting an unchanged value raises no change
        /// event and the listener exists only after Start.
        /// </summary>
        public void SetValue(float value)
        {
            slider.value = value;
            valueText.text = ((int)Remap(value, new Vector2(0, 1), sliderRange)).ToString();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            handleRect.DOScale(Vector3.one * 1.5f, uISettings.AnimeTime);
            valueText.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            handleRect.DOScale(Vector3.one, uISettings.AnimeTime);
            valueText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Linear remap from InMinMax to OutMinMax. With the default range of 0 to 100, an input of
        /// 0.375 gives 37.5, and the int cast in the callers shows 37.
        /// </summary>
        private float Remap(float In, Vector2 InMinMax, Vector2 OutMinMax)
        {
            return OutMinMax.x + (In - InMinMax.x) * (OutMinMax.y - OutMinMax.x) / (InMinMax.y - InMinMax.x);
        }
    }
}
