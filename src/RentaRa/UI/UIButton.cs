/*
 * Adds a hover highlight and a click ripple to a Button. Both are ignored while the button is not
 * interactable. Also greys the button out or restores it through a CanvasGroup.
 */
using DG.Tweening;
using RentaRa.Scriptables;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class UiButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private UISettings uiSettings;

        [SerializeField, Space] private Button button;
        [SerializeField] private Ripple ripple;

        [SerializeField, Space] private CanvasGroup hightlightHolder;

        /// <summary>
        /// Clears the highlight every time the object is enabled, so a highlight left on when it
        /// was disabled mid-hover does not remain.
        /// </summary>
        private void OnEnable()
        {
            hightlightHolder.alpha = 0f;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!button.interactable)
            {
                return;
            }

            ActivateClickEffect();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!button.interactable)
            {
                return;
            }

            SetHighlight();
        }

        public void MarkButtonDisabled()
        {
            
            // A CanvasGroup at 0.6 alpha dims the whole button and blocks interaction with its
            // children.
            var canvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (canvasGroup == null) canvasGroup = gameObject.AddComponent<CanvasGroup>();
            canvasGroup.alpha = 0.6f;
            canvasGroup.interactable = false;

            button.interactable = false;
        }
        public void MarkButtonEnabled()
        {
            button.interactable= true;
            // A CanvasGroup is restored only if one exists, so on a button that was never disabled
            // this only sets interactable.
            var canvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                canvasGroup.interactable = true;
                canvasGroup.alpha = 1f;
            }
        }

        /// <summary>
        /// Exit is not gated on interactable, so a highlight shown before the button was disabled
        /// still fades out.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            SetNormal();
        }

        private void SetHighlight()
        {
            hightlightHolder.DOFade(1, 0.15f);
        }

        private void SetNormal()
        {
            hightlightHolder.DOFade(0, 0.15f);
        }
        private void ActivateClickEffect()
        {
            ripple.ActivateRipple(Input.mousePosition);
        }
    }
}
