/*
 * A sliding panel that lists ObjectHolder buttons in two modes: a catalogue of objects to place
 * (SetUp) and the colors, textures and materials of the selected object's modules
 * (SetThumbnailsFromModule). Each mode destroys the previously spawned holders, refills _objects
 * in spawn order, opens the panel with a slide and fade, and sets its horizontal insets.
 * ChangeSelectedTo and GetObjectHolderWithIndex address holders by their position in _objects. A
 * lone "Free shape" pool entry also lists the custom pool files saved on disk, and
 * DeleteCustomPool removes them. The OK button closes the panel and either ends configuration or
 * hides the left menu, then raises OnOkButtonPressed.
 */
using System;
using System.Collections;
using RentaRa.Managers;
using RentaRa.Scriptables;
using Zalnorel.Global;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    /// <summary>
    /// Montage version of ObjectMenu. Allows to browse assets (gameObject), colors (PBR & Emissive) & materials (PBR, Unlit)
    /// </summary>
    public class ObjectsMenuMontage : MonoBehaviour, IMenuUI
    {
        [SerializeField] private UISettings uISettings;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private RectTransform rectTransform;
        [Space]
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private Button okButton;
        [SerializeField] private Transform objectsHolderParent;
        [SerializeField] private ObjectHolder objectHolderPrefab;
        [SerializeField] private CustomPoolObjectHolder customPoolObjectHolderPrefab;

        /// <summary>
        /// Raised last in the OK handler, after the panel has closed and configuration or the left
        /// menu has been dealt with.
        /// </summary>
        public Action OnOkButtonPressed;
    
        /// <summary>
        /// Holders in spawn order; the index into this list is the selection index used by
        /// ChangeSelectedTo.
        /// </summary>
        private List<ObjectHolder> _objects = new List<ObjectHolder>();
        private ObjectHolder selectedUiObject;

        /// <summary>
        /// x is the left inset and y the right inset, both applied by SetLeftRightRectValue.
        /// </summary>
        private readonly Vector2 leftMenuSize = new Vector2 (250, 140);
        private readonly Vector2 configurationMenuSize = new Vector2 (250, 250);

        private bool _isOpened;
        private bool _isSubMenuOpened;
        /// <summary>
        /// True while the list shows module colors, textures and materials, and false while it
        /// shows placeable objects.
        /// </summary>
        public bool ColorSelectionIsOpen { get; private set; }
    
        private void Start()
        {
            okButton.onClick.AddListener(() => {
                // Closing runs first, so the panel hides whichever branch follows.
                Close();

                if (PC.objObjInteraction.IsConfiguring)
                {
                    PC.objObjInteraction.EndConfiguring(true);
                }
                else
                {
                    MontageManager.Instance.CanvasMontage.HideLeftMenu();
                }

                OnOkButtonPressed?.Invoke();
            });
        }
        
        public RectTransform RectTransform => rectTransform;
    
        public Transform GetObjectsParent()
        {
            return objectsHolderParent;
        }

        public ObjectHolder GetObjectHolderWithIndex(int index)
        {
            // Uses the List indexer, so an out-of-range index throws instead of returning null.
            return _objects[index];
        }
    
        public bool IsOpened()
        {
            return _isOpened;
        }

        public bool IsSubMenuOpened()
        {
            return _isSubMenuOpened;
        }
    
        public void Open()
        {
            _isOpened = true;
            // Slides the panel back to anchored y 0, and it only becomes interactable once the
            // fade-in completes.
            rectTransform.DOAnchorPosY(0, uISettings.AnimeTime);
            canvasGroup.DOFade(1, uISettings.AnimeTime).OnComplete(()=>{
                canvasGroup.interactable = true;
            } );
        }

        public void Close()
        {
            _isOpened = false;
            // Killing the canvas group's tweens stops an unfinished fade-in, so its completion
            // callback cannot re-enable interaction after closing.
            canvasGroup.DOKill();
            canvasGroup.interactable = false;
            // Moves the panel up by its own height, out of view.
            rectTransform.DOAnchorPosY(rectTransform.sizeDelta.y, uISettings.AnimeTime);
            canvasGroup.DOFade(0, uISettings.AnimeTime);

            Debug.Log("Close object menu montage.");
        }
    
        private void SetLeftRightRectValue(Vector2 value)
        {
            // For (250, 140), the left edge sits 250 units inside the left anchor and the right
            // edge 140 units inside the right anchor.
            rectTransform.offsetMin = new Vector2(value.x, rectTransform.offsetMin.y);
            rectTransform.offsetMax = new Vector2(-value.y, rectTransform.offsetMax.y);
        }
    
        public bool IsCursorOnUI()
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
        }

        // When used as OBJ assets POD
        public void SetUp(List<OSLibObject> oSLibObjects, List<int> indexesList)
        {
            ClearMenu();
            ColorSelectionIsOpen = false;
            var lang =  PlayerPrefs.GetString(StaticStrings.languageSaveId, "en");

            foreach (var item in oSLibObjects)
            {
                var holder = Instantiate(objectHolderPrefab, objectsHolderParent);
                holder.SetUp(item, indexesList, lang);
                _objects.Add(holder);
            }

            // The match uses the English name and the object type, whatever the display language
            // is; the saved pools are appended after the single regular holder.
            if (oSLibObjects.Count == 1 && oSLibObjects[0].GetText("en").Equals("Free shape") && oSLibObjects[0].GetObjectType().Equals("pool"))
            {
                SpawnCustomPools(oSLibObjects[0], indexesList);
            }

            // Resets the scroll view to its start before the panel opens.
            scrollRect.normalizedPosition = Vector2.zero;
            Open();
            SetLeftRightRectValue(leftMenuSize);
        }

        private void ClearMenu()
        {
            foreach (var item in _objects)
            {
                Destroy(item.gameObject);
            }
            _objects.Clear();
        }

        private void SpawnCustomPools(OSLibObject item, List<int> indexesList)
        {
            Debug.Log($"Adding saved Custom pools");
            if (!Directory.Exists(StaticStrings.customPoolSaveFilePath))
            {
                Debug.Log($"No Custom Pools saves");
                return;
            }
            // Searches subfolders too and creates one holder per matching file.
            string[] filePaths = Directory.GetFiles(StaticStrings.customPoolSaveFilePath, StaticStrings.customPoolSaveFileSearchPattern, SearchOption.AllDirectories);
            for(int i = 0; i < filePaths.Length; i++)
            {
                var holder = Instantiate(customPoolObjectHolderPrefab, objectsHolderParent);
                // Passes this menu so the holder can call DeleteCustomPool; the language is fixed
                // to English here.
                holder.SetUp(item, indexesList, this, "en", filePaths[i]);
                _objects.Add(holder);
            }
        }

        public void DeleteCustomPool(CustomPoolObjectHolder item)
        {
            // The file is deleted before the holder is removed, which shifts the list index of
            // every later holder down by one.
            File.Delete(item.FilePath);
            Destroy(item.gameObject);
            _objects.Remove(item);
        }
    
        // When used as color/texture/material POD
        public void SetThumbnailsFromModule(string module, GameObject selectedObject, int selectedIndex = -1)
        {
            Debug.Log("Setting thumbnails from modules");

            // Check if the selectedObject is valid
            if (selectedObject == null)
            {
                Debug.LogError("Selected object is null");
                return;
            }
        
            // The manipulation panel is closed before the list is rebuilt.
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.Close();

            ClearMenu();
            ColorSelectionIsOpen = true;

            OSLibObject OSLibObject = selectedObject.GetComponent<ObjData>().ObjectModel;
            string lang = PlayerPrefs.GetString(StaticStrings.languageSaveId, "en");
            // A missing model or module list falls back to an empty list, which leaves the menu
            // empty.
            var modules = OSLibObject?.GetModules()?.GetStandardModuleList() ?? new List<OSLibModule>();

            Debug.Log("Setting up thumbnails objects");

            // Populate menu with thumbnails of corresponding module colors & materials
            foreach (var item in modules)
            {
                // For each module, matching colors come first, then textures, then materials, so
                // selection indexes follow that order.
                foreach (var color in item.GetColorsList())
                {
                    if (color.GetColorType().Equals(module))
                    {
                        var holder = Instantiate(objectHolderPrefab, objectsHolderParent);
                        holder.SetUp(color, lang);
                        _objects.Add(holder);
                    } 
                }

                foreach (var texture in item.GetTexturesList())
                {
                    if (texture.GetTextureType().Equals(module))
                    {
                        var holder = Instantiate(objectHolderPrefab, objectsHolderParent );
                        holder.SetUp(texture, lang);
                        _objects.Add(holder);
                    } 
                }

                foreach (var material in item.GetMaterialsList())
                {
                    if (material.GetMaterialType().Equals(module))
                    {
                        var holder = Instantiate(objectHolderPrefab, objectsHolderParent);
                        holder.SetUp(material, lang);
                        _objects.Add(holder);
                    } 
                }
            }
            
            if (selectedIndex != -1)
            {
                // ChangeSelectedTo ignores an out-of-range index, and the scroll below uses the
                // same bounds check.
                ChangeSelectedTo(selectedIndex);

                // Check if the selectedIndex is valid
                if (selectedIndex >= 0 && selectedIndex < _objects.Count)
                {
                    StartCoroutine(ScrollToTarget(_objects[selectedIndex].RectTransform));
                }
            }
            else
            {
                // Without a preselected entry, the list starts scrolled to its beginning.
                scrollRect.normalizedPosition = Vector2.zero;
            }

            Open();
            SetLeftRightRectValue(configurationMenuSize);
        }

         public void ChangeSelectedTo(int selectedIndex)
         {
            // Check if the selectedIndex is valid
            if (selectedIndex >= 0 && selectedIndex < _objects.Count)
            {
                // Unselect the previous selected object
                if (selectedUiObject != null)
                {
                    selectedUiObject.SetSelected(false);
                }

                // Select the new object
                selectedUiObject = _objects[selectedIndex];
                selectedUiObject.SetSelected(true);
            }
         }

        IEnumerator ScrollToTarget(RectTransform target)
        {
            // The one-frame wait and the forced canvas update give the new holders a computed
            // layout before their positions are read.
            yield return null; // wait 1 frame
            Canvas.ForceUpdateCanvases();

            RectTransform content = scrollRect.content;

            Vector2 targetLocalPosition = content.InverseTransformPoint(target.position);
            float contentWidth = content.rect.width;
            float viewportWidth = scrollRect.viewport.rect.width;
            float targetWidth = target.rect.width;

            // Centers the target in the viewport: with content width 1000, viewport width 400, a
            // target at local x 500 and width 100, (500 - 200 + 50) / 600 gives about 0.58, and
            // the result is clamped to between 0 and 1.
            float normalized = Mathf.Clamp01((targetLocalPosition.x - (viewportWidth / 2) + (targetWidth / 2)) / (contentWidth - viewportWidth));
            // Only the horizontal scroll changes; the vertical position is kept.
            scrollRect.normalizedPosition = new Vector2(normalized, scrollRect.normalizedPosition.y);
        }
    
    }
}
