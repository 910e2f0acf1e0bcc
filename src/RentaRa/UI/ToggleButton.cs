/*
 * Animates a toggle's check-mark fill to full when on and to empty when off, after setting it to
 * match the toggle's state at start.
 */
using DG.Tweening;
using RentaRa.Scriptables;
using RentaRa.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class ToggleButton : MonoBehaviour
    {
        [SerializeField] protected UISettings uISettings;
        [SerializeField] protected Image checkMarkIcon;

        /// <summary>
        /// Virtual so subclasses can replace the setup. Needs a Toggle on the same object.
        /// </summary>
        protected virtual void Start()
        {
            var toggle = GetComponent<Toggle>();

            toggle.onValueChanged.AddListener(value =>
            {
                checkMarkIcon.DOFillAmount(value ? 1 : 0, uISettings.AnimeTime);
            });

            checkMarkIcon.fillAmount = toggle.isOn ? 1 : 0;
        }
    }
}
