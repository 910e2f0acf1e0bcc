/*
 * Repeats OnHold while an arrow button stays pressed. After pointer down it waits
 * startHoldDuration, then fires every fireRepeatDuration until pointer up stops the coroutine.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace RentaRa.UI.Montage
{
    public class ArrowSliderButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private float startHoldDuration = 0.25f;
        [SerializeField] private float fireRepeatDuration = 0.1f;
       
        public UnityEvent OnHold;
        
        private Coroutine _holdCoroutine;
        private bool _isPointerDown;

        public void OnPointerDown(PointerEventData eventData)
        {
            _isPointerDown = true;
            _holdCoroutine = StartCoroutine(HoldRoutine());
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _isPointerDown = false;
           
            if (_holdCoroutine != null)
            {
                StopCoroutine(_holdCoroutine);
                _holdCoroutine = null;
            }
        }

        private System.Collections.IEnumerator HoldRoutine()
        {
            // A press shorter than this delay fires nothing. With the defaults, a 0.6 s hold fires
            // at about 0.25, 0.35, 0.45 and 0.55 s.
            yield return new WaitForSeconds(startHoldDuration);
            
            while (_isPointerDown)
            {
                OnHold?.Invoke();
                yield return new WaitForSeconds(fireRepeatDuration);
            }
        }
    }
}
