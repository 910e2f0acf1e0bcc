/*
 * Shows a click ripple: a round image is placed at the clicked point in this rect's local space.
 * It scales from zero to full size while fading from startAlpha to zero over the same duration,
 * and is hidden when the fade ends. A new click kills both running tweens first, so ripples never
 * stack.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    /// <summary>
    /// Click ripple: a round image, child of this rect, appears where the pointer clicked, grows to
    /// cover the rect and fades out.
    /// </summary>
    public class Ripple : MonoBehaviour
    {
        [SerializeField] private Image rippleImage;
        [SerializeField] private float duration = 0.5f;
        [SerializeField] private float startAlpha = 0.3f;

        private Tween _growTween;
        private Tween _fadeTween;

        public void ActivateRipple(Vector3 screenPosition)
        {
            RectTransform area = (RectTransform)transform;
            Canvas canvas = GetComponentInParent<Canvas>();
            // An overlay canvas needs a null camera for the screen-to-local conversion; other
            // render modes use the canvas's world camera.
            Camera eventCamera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, screenPosition, eventCamera, out Vector2 localPoint))
                return;

            // Killing the old fade stops its OnComplete from hiding the ripple that is about to
            // start.
            _growTween?.Kill();
            _fadeTween?.Kill();

            RectTransform ripple = rippleImage.rectTransform;
            // Twice the larger side, e.g. a 200×100 rect gives a 400×400 ripple.
            float size = 2f * Mathf.Max(area.rect.width, area.rect.height);
            ripple.localPosition = localPoint;
            ripple.sizeDelta = new Vector2(size, size);
            ripple.localScale = Vector3.zero;

            Color color = rippleImage.color;
            color.a = startAlpha;
            rippleImage.color = color;
            rippleImage.gameObject.SetActive(true);

            _growTween = ripple.DOScale(1f, duration);
            _fadeTween = rippleImage.DOFade(0f, duration).OnComplete(() => rippleImage.gameObject.SetActive(false));
        }
    }
}
