/*
 * Tweens a button's graphics between normal and hover colors as the pointer enters and leaves, and
 * starts an optional ripple on click. Each ButtonStateData groups graphics that share one color
 * pair, so one button can tint its background and icon differently. Every tween lasts
 * uISettings.AnimeTime, and enabling the component tweens all graphics back to their normal
 * colors.
 */
using RentaRa.Scriptables;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using System;

namespace RentaRa.UI
{
    [Serializable]
    public class ButtonStateData
    {
        [SerializeField] private Graphic[] buttonGraphics;
        [SerializeField] private Color normalColor;
        [SerializeField] private Color hoverColor;

        public Graphic[] ButtonGraphics => buttonGraphics;
        public Color NormalColor => normalColor;
        public Color HoverColor => hoverColor;
    }

    public class ButtonHoverSwitch : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private UISettings uISettings;
        [SerializeField] private Ripple ripple;
        [SerializeField] private ButtonStateData[] buttonStates;
        /// <summary>
        /// Only read in this class; while false, enter and exit leave the colors untouched.
        /// </summary>
        private bool canHover = true;

        /// <summary>
        /// First setting of the button state
        /// </summary>
        private void OnEnable()
        {
            foreach (ButtonStateData state in buttonStates)
            {
                foreach (Graphic graphic in state.ButtonGraphics)
                    graphic.DOColor(state.NormalColor, uISettings.AnimeTime);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!canHover)
                return;

            foreach (ButtonStateData state in buttonStates)
            {
                foreach (Graphic graphic in state.ButtonGraphics)
                    graphic.DOColor(state.HoverColor, uISettings.AnimeTime);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Exit also fires when the pointer moves onto a child of this object; fullyExited is
            // false then, so the hover color stays until the pointer leaves the whole hierarchy.
            if (!eventData.fullyExited)
                return;
            if (!canHover)
                return;

            foreach (ButtonStateData state in buttonStates)
            {
                foreach (Graphic graphic in state.ButtonGraphics)
                    graphic.DOColor(state.NormalColor, uISettings.AnimeTime);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Uses Input.mousePosition, the mouse's screen position, rather than
            // eventData.position; a button with no Ripple assigned skips this.
            if (ripple != null)
                ripple.ActivateRipple(Input.mousePosition);
        }
    }
}
