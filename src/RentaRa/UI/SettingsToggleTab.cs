/*
 * Adds to the toggle's check-mark fill a selected background that fades to 0.6 alpha when on and
 * to 0 when off.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class SettingsToggleTab : ToggleButton
    {
        [SerializeField, Space] private Image selectedBG;

        /// <summary>
        /// Replaces the base Start instead of calling it, so only this listener is registered and
        /// the fill is not animated twice.
        /// </summary>
        protected override void Start()
        {
            var toggle = GetComponent<Toggle>();

            toggle.onValueChanged.AddListener(value =>
            {
                checkMarkIcon.DOFillAmount(value ? 1 : 0, uISettings.AnimeTime);
                selectedBG.DOFade(value ? 0.6f : 0, uISettings.AnimeTime);
            });

            checkMarkIcon.fillAmount = toggle.isOn ? 1 : 0;
        }
    }
}
