/*
 * A collapsible menu. It animates a LayoutElement's preferred height between zero and a size
 * computed from its buttons, and fades its CanvasGroup at the same time. Open reads the cached
 * size, so RefreshSizes must run again after buttons are added or removed.
 */
using System.Linq;
using DG.Tweening;
using RentaRa.Managers;
using RentaRa.Scriptables;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class SideMenu : MonoBehaviour
    {
        [SerializeField] protected UISettings settings;
        [SerializeField] protected CanvasGroup canvasGroup;
        [SerializeField] protected LayoutElement layoutElement;

        protected float _size;
        protected bool _menuOpened;

        public bool MenuOpened => _menuOpened;
        public float Size => _size;

        /// <summary>
        /// The menu starts in the closed state and not interactable. Alpha and height keep whatever
        /// values the scene sets.
        /// </summary>
        protected virtual void Awake()
        {
            RefreshSizes();
            canvasGroup.interactable = false;
        }

        /// <summary>
        /// Counts only active Buttons whose direct parent is the CanvasGroup's transform, because
        /// GetComponentsInChildren skips inactive objects and nested buttons are filtered out. Four
        /// such buttons with a SideButtonSize of 40 give 160.
        /// </summary>
        public virtual void RefreshSizes()
        {
            var parent = canvasGroup.transform;
            var children = GetComponentsInChildren<Button>()
                .Where(child => child.transform.parent == parent);
            _size = (children.Count()) * settings.SideButtonSize;
        }

        public void ToggleMenu()
        {
            _menuOpened = !_menuOpened;
            if (_menuOpened)
            {
                Open();
            }
            else
            {
                Close();
            }
        }

        public virtual void Open()
        {
            _menuOpened = true;
            canvasGroup.DOFade(1, settings.AnimeTime);
            canvasGroup.interactable = true;
            DOTween.To(() => layoutElement.preferredHeight, x => layoutElement.preferredHeight = x, _size,
                settings.AnimeTime);
        }

        public virtual void Close()
        {
            _menuOpened = false;
            canvasGroup.interactable = false;
            // The fade-out takes half the animation time, so the content disappears before the
            // height finishes shrinking.
            canvasGroup.DOKill();
            canvasGroup.DOFade(0, settings.AnimeTime / 2f);
            DOTween.To(() => layoutElement.preferredHeight, x => layoutElement.preferredHeight = x, 0,
                settings.AnimeTime);
        }

        public virtual void ResetAction()
        {
        }
    }
}
