/*
 * Base for the shape tool panels: it holds the panel's selection flag and blinks an add-button
 * highlight. FlashAddButton replaces any running blink, so only one coroutine toggles the
 * highlight, and StopFlashingAddButton ends the blink and leaves the highlight hidden.
 */
using System.Collections;
using UnityEngine;

namespace RentaRa.Mode2d
{
    public class SelectUiBase : MonoBehaviour
    {
        public ShapeType ShapeType;
        [SerializeField] protected GameObject addButtonFlash;

        protected bool _isSelected;

        protected bool _isFlashing = false;
        protected Coroutine _flashingRoutine = null;

        public virtual void Select()
        {
            _isSelected = true;
        }

        public virtual void DeSelect()
        {
            _isSelected = false;
        }

        public virtual void AddShapeProperties(ShapeDP shapeDP)
        {
        }

        public virtual void ResetDefaultColor()
        {
        }

        public virtual void FlashAddButton()
        {
            _isFlashing = true;
            if (_flashingRoutine != null)
            {
                StopCoroutine(_flashingRoutine);
            }
            _flashingRoutine = StartCoroutine(FlashAddButtonRoutine());
        }

        public virtual void StopFlashingAddButton()
        {
            _isFlashing = false;
            if (_flashingRoutine != null)
            {
                StopCoroutine(_flashingRoutine);
            }
            addButtonFlash.SetActive(false);
        }

        /// <summary>
        /// Toggles the highlight every half second with no exit condition; it ends only through
        /// StopCoroutine or when the GameObject is deactivated.
        /// </summary>
        private IEnumerator FlashAddButtonRoutine()
        {
            Debug.Log($"Flashing add button");
            while (true)
            {
                addButtonFlash.SetActive(!addButtonFlash.activeSelf);
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
