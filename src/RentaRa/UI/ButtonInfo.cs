/*
 * Fills a button's label and optional icon, exposes the Button so callers can wire its clicks, and
 * turns the icon to show an opened or closed state. The index list passed to one SetInfo overload
 * is only stored.
 */
using System.Collections.Generic;
using DG.Tweening;
using RentaRa.Scriptables;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class ButtonInfo : MonoBehaviour
    {
        [SerializeField] private UISettings uISettings;
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private Image image;
        [SerializeField] private Button button;

        private List<int> _index = new List<int>();

        public Button Button => button;

        /// <summary>
        /// A null icon leaves the current sprite in place instead of clearing it.
        /// </summary>
        public void SetInfo(string text, Sprite icon)
        {
            nameText.text = text;
            if (icon != null)
            {
                image.sprite = icon;
            }
        }

        public void SetInfo(string text)
        {
            nameText.text = text;
        }

        public string GetText()
        {
            return nameText.text;
        }

        public void SetInfo(string text, List<int> indexesList)
        {
            nameText.text = text;
            _index = indexesList;
        }

        /// <summary>
        /// Opened turns the icon to -90 degrees about Z and closed turns it back to zero, both over
        /// the shared animation time.
        /// </summary>
        public void RotateIcon(bool opened)
        {
            image.rectTransform.DOLocalRotate(opened ? new Vector3(0, 0, -90) : Vector3.zero, uISettings.AnimeTime);
        }
    }
}
