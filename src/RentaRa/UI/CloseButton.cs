/*
 * Turns a close icon a quarter turn to 90 degrees while the pointer is over it, and back to zero
 * on exit, each over 0.25 seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RentaRa.UI
{
    public class CloseButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private RectTransform iconRect;

        public void OnPointerEnter(PointerEventData eventData)
        {
            iconRect.DOLocalRotate(new Vector3(0f, 0f, 90f), 0.25f);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            iconRect.DOLocalRotate(new Vector3(0f, 0f, 0f), 0.25f);
        }
    }
}
