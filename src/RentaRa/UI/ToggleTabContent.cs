/*
 * Shows and hides a settings tab page by fading its CanvasGroup and punching its scale. It keeps
 * the tweens it starts so that Hide can stop them. Show, Hide and ApplySettings are virtual for
 * subclasses.
 */
using DG.Tweening;
using RentaRa.Scriptables;
using UnityEngine;

namespace RentaRa.UI
{
    public class ToggleTabContent : MonoBehaviour
    {
        [SerializeField] protected UISettings uiSettings;
        [SerializeField] protected RectTransform rectTransform;
        [SerializeField] protected CanvasGroup canvasGroup;

        [SerializeField] protected SettingsData settingsData;

        private System.Collections.Generic.List<Tween> moveTween = new System.Collections.Generic.List<Tween>();

        public virtual void Show()
        {
            moveTween.Add(canvasGroup.DOFade(1, uiSettings.AnimeTime));
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            // Scale is reset first, so a Show that interrupts an earlier punch still starts from
            // normal size.
            rectTransform.transform.localScale = Vector3.one;
            moveTween.Add(rectTransform.DOPunchScale((-Vector3.one * 0.1f), uiSettings.AnimeTime,
                1, 1));
        }

        public virtual void Hide()
        {
            // Tweens still playing are killed so that a fade-in cannot finish after alpha is set
            // to 0. The list is cleared so it does not grow over repeated Show calls.
            foreach (var tween in moveTween)
            {
                if (tween.IsActive() && tween.IsPlaying())
                {
                    tween.Kill();
                }
            }

            moveTween.Clear();
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }

        public virtual void ApplySettings()
        {
        }

        /// <summary>
        /// Returns 10 on every call.
        /// </summary>
        protected int GetQualityLevelForiPad()
        {
            int qualityLevel = 10;
            return qualityLevel;

        }

    }
}
