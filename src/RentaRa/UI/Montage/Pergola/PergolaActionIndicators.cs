/*
 * Keeps a reusable pool of add and remove marker images placed at world positions, shown under a
 * canvas group that fades in. Markers are made from the prefab under this transform when first
 * needed and are never destroyed. Hiding only deactivates them, so later calls by index reuse the
 * same objects.
 */
using System.Collections.Generic;
using DG.Tweening;
using RentaRa.Scriptables;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage.Pergola
{
    public class PergolaActionIndicators : MonoBehaviour
    {
        [SerializeField] private Image objectPrefab = null;
        [SerializeField] private CanvasGroup canvasGroup = null;
        
        [SerializeField] private UISettings uISettings = null;

        [Space] 
        [SerializeField] private Sprite addSprite = null;
        [SerializeField] private Sprite removeSprite = null;

        /// <summary>
        /// Pool of spawned markers. Items are only ever appended, so an index keeps referring to
        /// the same image.
        /// </summary>
        private List<Image> _spawnedItems = new List<Image>();

        /// <summary>
        /// Showing fades the group in only when it is not already fully opaque. Hiding sets alpha
        /// to zero at once and deactivates every marker.
        /// </summary>
        public void SetVisibility(bool value)
        {
            if (value && canvasGroup.alpha != 1f)
            {
                canvasGroup.DOFade(1.0f, uISettings.AnimeTime);
                return;
            }

            if (!value)
            {
                canvasGroup.alpha = 0.0f;
                RemoveIndicators();
            }
        }

        /// <summary>
        /// An index outside the pool, negative included, spawns a new marker appended at the end.
        /// With 3 markers, a request for index 7 returns the item that is now at index 3.
        /// </summary>
        public Image GetIndicatorItemWithIndex(int index)
        {
            if (index >= 0 && index < _spawnedItems.Count)
            {
                return _spawnedItems[index];
            }

            var newItem = Instantiate(objectPrefab, transform);
            newItem.gameObject.SetActive(true);
            
            _spawnedItems.Add(newItem);
            return newItem;
        }
        
        /// <summary>
        /// Uses the same out-of-range rule as GetIndicatorItemWithIndex. An existing marker is
        /// moved, given the add or remove sprite, and reactivated if it was hidden.
        /// </summary>
        public void SetImageWithIndexState(int index, bool isAdd, Vector3 position)
        {
            if (index >= 0 && index < _spawnedItems.Count)
            {
                _spawnedItems[index].transform.position = position;
                _spawnedItems[index].sprite = isAdd
                    ? addSprite
                    : removeSprite;
                if (!_spawnedItems[index].gameObject.activeInHierarchy)
                {
                    _spawnedItems[index].gameObject.SetActive(true);
                    return;
                }
            }
            else
            {
                var newItem = Instantiate(objectPrefab, transform);
                newItem.gameObject.SetActive(true);
                
                _spawnedItems.Add(newItem);
                newItem.transform.position = position;
                newItem.sprite = isAdd
                    ? addSprite
                    : removeSprite;
            }
        }

        /// <summary>
        /// Indexes outside the pool are ignored.
        /// </summary>
        public void HideIndex(int index)
        {
            if (index >= 0 && index < _spawnedItems.Count)
            {
                if (_spawnedItems[index].gameObject.activeInHierarchy)
                {
                    _spawnedItems[index].gameObject.SetActive(false);
                }
            }
        }

        public void RemoveIndicators()
        {
            foreach (var item in _spawnedItems)
            {
                item.gameObject.SetActive(false);
            }
        }
    }
}
