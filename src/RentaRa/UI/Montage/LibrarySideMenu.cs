/*
 * Builds a nested, collapsible library menu from a tree of items. Category items with
 * sub-categories spawn child category menus, which build themselves recursively. Items with
 * objects spawn object menus, whose buttons send object lists to the montage objects menu. Each
 * menu carries the path of button positions that leads to it. Open and Close fade the canvas group
 * and tween the layout height between zero and the size found by RefreshSizes. Only one child menu
 * stays open at a time, because opening another closes the previous one first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;
using RentaRa.Managers;
using RentaRa.Montage;
using RentaRa.Scriptables;
using Debug = UnityEngine.Debug;

namespace RentaRa.UI.Montage
{
    public class LibrarySideMenu : SideMenu
    {
        /// <summary>
        /// Path of button positions from the root down to this menu, built by copying the parent's
        /// path.
        /// </summary>
        private List<int> _index = new List<int>();
        [Space]
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private ButtonInfo buttonPrefab;
        [SerializeField] private Transform holder;
        
        [Header("Prefabs")]
        [SerializeField] private Transform spawnParent;
        [SerializeField] private ButtonInfo categoryButtonPrefab;
        [SerializeField] private LibrarySideMenu libraryCategorySideMenuPrefab;   
        [SerializeField] private LibrarySideMenu libraryObjectsSideMenuPrefab;   
        
        [SerializeField] private bool animateRect;
        
        [Space]
        [SerializeField] private IconsData iconsData;

        private SideMenu _openedSideMenu;
        private ButtonInfo _openedButton;
        
        public void SetupButtons(List<LibRootItem> SubItems, List<int> indexesList)
        {
            _index.AddRange(indexesList);
            // The parent path takes slots 0 to Count-1, so indexIndex is the new last slot. For
            // example, parent path [2] gives [2,0] with indexIndex 1.
            var indexIndex = _index.Count;
            var buttonIndex = 0;
            _index.Add(buttonIndex);
            
            foreach (var subItem in SubItems)
            {
                // This must be set before the child's SetupButtons copies _index, so the child's
                // path ends with this button's position. The third button gives [2,2].
                _index[indexIndex] = buttonIndex;
                
                //Generar botones
                var button = Instantiate(buttonPrefab, holder);
                button.SetInfo(subItem.Name);
                
                
                // Sub-categories take precedence over objects, and an item with neither gets a
                // button with no listener.
                if (subItem.SubItems.Count > 0)
                {
                    var sideMenu = Instantiate(libraryCategorySideMenuPrefab, spawnParent);
                    
                    sideMenu.SetupButtons(subItem.SubItems, _index);
                    
                    button.Button.onClick.AddListener(() => OpenSideMenu(sideMenu));
                }
                else if (subItem.ObjItems.Count > 0)
                {
                    var sideMenu = Instantiate(libraryObjectsSideMenuPrefab, spawnParent);
                    sideMenu.SetupButtons(subItem.ObjItems, _index);
                    
                    button.Button.onClick.AddListener(() =>
                    {
                        if (_openedSideMenu != sideMenu)
                        {
                            // The height only grows when a different menu is about to open, so the
                            // expanded objects list fits inside this menu.
                            DOTween.To(() => layoutElement.preferredHeight, x=> layoutElement.preferredHeight = x, _size + sideMenu.Size, settings.AnimeTime);
                        }
                        OpenSideMenu(sideMenu);
                        
                        // OpenSideMenu sets _openedSideMenu to null when it toggles the same menu
                        // shut, so this check tells whether the click opened or closed the menu.
                        if (_openedSideMenu != sideMenu)
                        {
                            button.RotateIcon(false);
                            _openedButton = null;
                        }
                        else
                        {
                            button.RotateIcon(true);
                            _openedButton = button;
                        }
                    });
                }

                buttonIndex++;
            }
            
            RefreshSizes();
        }
        
        public void SetupButtons(List<LibObjectItem> libObjectItems, List<int> indexesList)
        {
            _index.AddRange(indexesList);
            // No slot is appended to _index here. Each button builds its own path from the parent
            // path plus its position, and the click closure captures that list.
            var buttonIndex = 0;
            
            
            foreach (var item in libObjectItems)
            {
                //Generar botones
                var newIndexes = new List<int>();
                newIndexes.AddRange(indexesList);
                newIndexes.Add(buttonIndex);
                var button = Instantiate(buttonPrefab, holder);
                button.SetInfo(item.Name, newIndexes);
                button.Button.onClick.AddListener(() => { 
                     // Passes the item's objects and their full index path to the montage canvas's
                     // objects menu.
                     MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.SetUp(item.ListObjects, newIndexes);
                 });

                buttonIndex++;
            }
            
            RefreshSizes();
        }


        public override void RefreshSizes()
        {
            Transform parent = canvasGroup.transform;
            // Only buttons directly under the canvas group count, so buttons inside nested menus
            // don't inflate the height.
            var buttons = GetComponentsInChildren<Button>().Where(child => child.transform.parent == parent);
            // For example, 4 direct buttons give 4 × SideMontageButtonSize.
            _size = buttons.Count() * settings.SideMontageButtonSize;
        }
        

        public override void Open()
        {
            _menuOpened = true;

            canvasGroup.DOFade(1, settings.AnimeTime);
            canvasGroup.interactable = true;
            
            // With animateRect the RectTransform height is tweened as well; the layout preferred
            // height is tweened either way.
            if(animateRect)
            {
                rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, _size), settings.AnimeTime);
                DOTween.To(() => layoutElement.preferredHeight, x => layoutElement.preferredHeight = x, _size, settings.AnimeTime);
            }
            else
            {
                DOTween.To(() => layoutElement.preferredHeight, 
                    x => layoutElement.preferredHeight = x, _size, settings.AnimeTime);
            }
        }

        
        public override void Close()
        {
            _menuOpened = false;
            
            // Stops a running fade-in so it can't fight the shorter, half-duration fade-out.
            canvasGroup.DOKill();
            canvasGroup.DOFade(0, settings.AnimeTime/2);
            canvasGroup.interactable = false;
            
            if(animateRect)
            {
                rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 0), settings.AnimeTime);
                DOTween.To(() => layoutElement.preferredHeight, 
                    x => layoutElement.preferredHeight = x, 0, settings.AnimeTime);
            }
            else
            {
                DOTween.To(() => layoutElement.preferredHeight, 
                    x => layoutElement.preferredHeight = x, 0, settings.AnimeTime);
            }
            
            // Closing also collapses any open child menu, and that child's Close does the same for
            // its own children.
            CloseOpenedSideMenu();
        }


        private void OpenSideMenu(SideMenu sideMenu)
        {
            // A second click on the open menu's button toggles it shut and shrinks this menu back
            // to the height of its own buttons.
            if (_openedSideMenu == sideMenu)
            {
                CloseOpenedSideMenu();
                RefreshSizes();
                DOTween.To(() => layoutElement.preferredHeight, x=> layoutElement.preferredHeight = x, _size, settings.AnimeTime);
                return;
            }
            
            CloseOpenedSideMenu();
            
            sideMenu.Open();
            _openedSideMenu = sideMenu;
        }

        private void CloseOpenedSideMenu()
        {
            if (_openedSideMenu != null)
            {
                _openedSideMenu.Close();
                _openedSideMenu = null;
            }

            if (_openedButton != null)
            {
                // _openedButton is not cleared here, so the click handler that called OpenSideMenu
                // resets it.
                _openedButton.RotateIcon(false);
            }
        }

        
    }
}
