/*
 * Base for modals that fade a canvas group and scale a content holder in and out with DOTween,
 * over the duration set in the UI settings asset.
 */
using DG.Tweening;
using RentaRa.Scriptables;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class ModalBase : MonoBehaviour
    {
        [SerializeField] protected UISettings uISettings;
        [SerializeField] protected CanvasGroup canvasGroup;
        [SerializeField] protected RectTransform contentHolder;
        [SerializeField] protected Button closeButton;

        /// <summary>
        /// Stays true during the close tween, since the object is deactivated only when the
        /// scale-out completes.
        /// </summary>
        public bool IsOpened => gameObject.activeSelf;

        protected virtual void Start()
        {
            closeButton.onClick.AddListener(() =>
            {
                Close();
            });
        }
        
        public virtual void Show()
        {
            gameObject.SetActive(true);
            // Killing running tweens first keeps an unfinished close from deactivating the modal
            // after it is shown again. The new tweens then start from fully transparent and zero
            // scale.
            canvasGroup.DOKill();
            contentHolder.DOKill();
            contentHolder.localScale = Vector3.zero;
            canvasGroup.alpha = 0;

            canvasGroup.DOFade(1, uISettings.AnimeTime);
            contentHolder.DOScale(Vector3.one, uISettings.AnimeTime).SetEase(Ease.OutBack);
        }
        
        public virtual void Close()
        {
            canvasGroup.DOFade(0, uISettings.AnimeTime);
            // Deactivation waits for the scale tween to complete.
            contentHolder.DOScale(Vector3.zero, uISettings.AnimeTime).OnComplete(() => {
                gameObject.SetActive(false);
            });
        }

        public Button GetCloseButton() => closeButton;

    }
}
