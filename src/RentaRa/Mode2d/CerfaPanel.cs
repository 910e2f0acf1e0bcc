/*
 * Shows a multi-page document panel with paging, zoom and a fading close. Start wires every
 * button. Left and right hide the current page object and show its neighbour, wrapping at both
 * ends. Zoom scales the RawImage size by a fixed fraction, kept between its starting size and 2.5
 * times that size. Closing fades the CanvasGroup out and then deactivates the object.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class CerfaPanel : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup canvasGroup;
        
        [Space]
        [SerializeField]
        private List<GameObject> pages;

        [Space]
        [SerializeField]
        private Button quitButton;
        
        [SerializeField]
        private RawImage pdf;

        [Space]
        [SerializeField]
        private Button leftButton;
        [SerializeField]
        private Button rightButton;

        [Space]
        [SerializeField]
        private float zoomStep = .05f;
        [SerializeField]
        private Button zoomInButton;
        [SerializeField]
        private Button zoomOutButton;

        /// <summary>
        /// Index into pages of the one page left visible. It starts at 0, so the first page is the
        /// one expected to be showing when the panel opens.
        /// </summary>
        private int _currentPage;

        private Vector2 _minSize;
        private Vector2 _maxSize;
        private Vector2 _originalSize;
        private Vector2 _currentSize;

        void Start()
        {
            quitButton.onClick.AddListener(() =>
            {
                canvasGroup.DOFade(0, .25f).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });
            });
            
            zoomInButton.onClick.AddListener(() =>
            {
                // Growth compounds on the current size: 400x300 with zoomStep 0.05 becomes
                // 420x315, and the clamp stops it at the 1000x750 maximum.
                _currentSize = Clamp(_currentSize + (_currentSize * zoomStep), _minSize, _maxSize);
                pdf.rectTransform.sizeDelta = _currentSize;
            });
            
            zoomOutButton.onClick.AddListener(() =>
            {
                // Shrinking by the same fraction does not undo a zoom in exactly: 420 times 0.95
                // is 399, which the clamp lifts back to the 400 minimum.
                _currentSize = Clamp(_currentSize - (_currentSize * zoomStep), _minSize, _maxSize);
                pdf.rectTransform.sizeDelta = _currentSize;
            });

            leftButton.onClick.AddListener(() =>
            {
                pages[_currentPage].SetActive(false);
                _currentPage--;
                if (_currentPage < 0)
                {
                    _currentPage = pages.Count - 1;
                }

                pages[_currentPage].SetActive(true);
            });

            rightButton.onClick.AddListener(() =>
            {
                pages[_currentPage].SetActive(false);
                _currentPage++;
                if (_currentPage >= pages.Count)
                {
                    _currentPage = 0;
                }
                
                pages[_currentPage].SetActive(true);
            });

            // The limits come from the size set in the scene when Start runs. The zoom handlers
            // above only read them later, on clicks.
            _originalSize = pdf.rectTransform.sizeDelta;
            _minSize = _originalSize;
            _currentSize = _originalSize;
            _maxSize = _originalSize * 2.5f;
        }

        private Vector2 Clamp(Vector2 value, Vector2 min, Vector2 max)
        {
            // Clamp x and y individually
            float clampedX = Mathf.Clamp(value.x, min.x, max.x);
            float clampedY = Mathf.Clamp(value.y, min.y, max.y);

            // Return the new Vector2 with clamped values
            return new Vector2(clampedX, clampedY);
        }
    }
}
