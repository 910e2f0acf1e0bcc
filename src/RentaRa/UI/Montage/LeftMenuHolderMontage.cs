/*
 * Builds the montage library menu from GameManager.Instance.ObjLibManager.libRootItems: one
 * category button per root item, and for each root item that has sub-items or objects, a side menu
 * placed right after its button under spawnParent. Root buttons toggle their side menu through
 * OpenSideMenu, which keeps at most one open. SelectMenu replays a stored index path (category,
 * sub-item, object) by invoking the same button clicks a user would make. A click outside both
 * this panel and the objects menu closes everything and ends swapping. A select-all button, kept
 * last, is shown only when more than one object is instantiated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RentaRa.Managers;
using RentaRa.Scriptables;
using Zalnorel.Global;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace RentaRa.UI.Montage
{
    public class LeftMenuHolderMontage : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private RectTransform rectTransform;

        [SerializeField] private UISettings uISettings;
        
        [Header("Prefabs")]
        [SerializeField] private Transform spawnParent;
        [SerializeField] private ButtonInfo categoryButtonPrefab;
        [SerializeField] private LibrarySideMenu libraryCategorySideMenuPrefab;
        [SerializeField] private LibrarySideMenu libraryObjectsSideMenuPrefab;
        [SerializeField] private Button selectAllButton;
        
        [Space]
        [SerializeField] private IconsData iconsData;
        
        
        /// <summary>
        /// One entry per root item, in library order, so a root item's index is its button's index;
        /// SelectMenu and GetButtonWithText rely on this.
        /// </summary>
        private List<ButtonInfo> _rootButtons = new List<ButtonInfo>();

        private SideMenu _openedSideMenu;

        /// <summary>
        /// Index of the root whose side menu was last opened by its button, or -1. SelectMenu
        /// compares against it so it does not click an already open root, because that click would
        /// toggle the menu closed.
        /// </summary>
        private int _action1Opened = -1;

        private bool _isOpened;

        public RectTransform RectTransform => rectTransform;

        public Transform SpawnParent => spawnParent;

        private void Start()
        {
            SetUpLeftMenu();
            selectAllButton.onClick.AddListener(() => OnSellectAllButtonPressed());
            // Subscribes to instance-count changes; the subscription is removed in OnDestroy so a
            // destroyed menu is not called back.
            PC.objObjInstanciation.OnNumberOfInstantiatedObjectChange += OnNumberOgObjectsChanged;
        }

        private void OnDestroy()
        {
            PC.objObjInstanciation.OnNumberOfInstantiatedObjectChange -= OnNumberOgObjectsChanged;
        }

        private void LateUpdate()
        {
            // Closes only when the click lands outside both this panel and the objects menu.
            // EndSwapping(true) records that swapping was active before it is cleared.
            if (_isOpened && PC.In.Click1Down() && !RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition) &&
                !RectTransformUtility.RectangleContainsScreenPoint(MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.RectTransform, Input.mousePosition))
            {
                EndSwapping(true);
                MontageManager.Instance.CanvasMontage.HideLeftMenu();
                MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.Close();
            }
        }

        /// <summary>
        /// Returns the first root button whose text is exactly equal to the argument (ordinal,
        /// case-sensitive), or null if none matches.
        /// </summary>
        public ButtonInfo GetButtonWithText(string text)
        {
            foreach (var b in _rootButtons)
            {
                if (b.GetText().Equals(text))
                {
                    return b;
                }
            }
            return null;
        }

        private void OnNumberOgObjectsChanged(int count)
        {
            // Example: with 1 object the button is hidden; with 2 or more it is shown.
            selectAllButton.gameObject.SetActive(count > 1);
        }

        private void SetUpLeftMenu()
        {
            List<LibRootItem> libRootItems = GameManager.Instance.ObjLibManager.libRootItems;
            _rootButtons.Clear();

            // count is the index of the current root item. rootCount never changes, so
            // countParent[0] is overwritten with that index before each SetupButtons call, and the
            // same list instance is passed to every side menu.
            int count = 0;
            int rootCount = 0;
            List<int> countParent = new List<int>();
            countParent.Add(count);
            
            foreach (LibRootItem item in libRootItems)
            {
                // A per-iteration copy, so each click handler captures its own root index instead
                // of the final value of count.
                int integerValue = count;
                countParent[rootCount] = count;
                ButtonInfo btn = Instantiate(categoryButtonPrefab, spawnParent);
                btn.SetInfo(item.Name, iconsData.GetSpriteWithType(item.IconLabel));
                _rootButtons.Add(btn);
                if (item.SubItems.Count > 0)
                {
                    // The side menu is instantiated right after its button under spawnParent,
                    // which gives the button/side-menu ordering that SelectMenu walks. Sub-items
                    // take precedence over object items when a root has both.
                    LibrarySideMenu sideMenu = Instantiate(libraryCategorySideMenuPrefab,spawnParent);
                    sideMenu.SetupButtons(item.SubItems, countParent);
                    btn.Button.onClick.AddListener(() => 
                    { 
                        _action1Opened = integerValue;
                        OpenSideMenu(sideMenu);
                    });
                }else if (item.ObjItems.Count > 0)
                {
                    LibrarySideMenu sideMenu = Instantiate(libraryObjectsSideMenuPrefab,spawnParent);
                    sideMenu.SetupButtons(item.ObjItems, countParent);
                    btn.Button.onClick.AddListener(() => 
                    { 
                        _action1Opened = integerValue;
                        OpenSideMenu(sideMenu);
                    });
                }
                count++;
            }
            // Moves select-all after every generated button and side menu.
            selectAllButton.transform.SetAsLastSibling();
        }

        public void SetVisibility(bool visible)
        {
            if (visible)
            {
                Open();
            }
            else
            {
                Close();
                // Hiding also ends any swap with the default continueSwapping = true.
                EndSwapping();
            }
        }

        public void Open()
        {
            // Opening always restarts from one width to the left and scale zero, then slides to x
            // = 0 and scales to 1; buttons become interactable only once the fade-in completes.
            rectTransform.anchoredPosition = new Vector2(-rectTransform.sizeDelta.x, rectTransform.anchoredPosition.y);
            canvasGroup.DOFade(1, uISettings.AnimeTime).OnComplete(() => { canvasGroup.interactable = true; });
            rectTransform.DOAnchorPosX(0, uISettings.AnimeTime);
            transform.localScale = Vector3.zero;
            transform.DOScale(Vector3.one, uISettings.AnimeTime).SetEase(Ease.Linear);
            _isOpened = true;
        }

        public void Close()
        {
            // Killing the fade tweens stops a pending fade-in callback from making the panel
            // interactable again after it closes.
            canvasGroup.DOKill();
            canvasGroup.interactable = false;
            rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
            transform.DOScale(Vector3.zero, uISettings.AnimeTime).SetEase(Ease.Linear);
            rectTransform.DOAnchorPosX(-rectTransform.sizeDelta.x, uISettings.AnimeTime);
            canvasGroup.DOFade(0, uISettings.AnimeTime);
            _isOpened = false;
        }

        /// <summary>
        /// Acts only while swapping. isSwappingLastState becomes true when continueSwapping is true
        /// (IsSwapping is known to be true here) and false otherwise; swapping is then cleared and
        /// swapping mode is turned off.
        /// </summary>
        public void EndSwapping(bool continueSwapping = true)
        {
            if (PC.objObjInteraction.IsSwapping)
            {
                PC.objObjInteraction.isSwappingLastState = continueSwapping ? PC.objObjInteraction.IsSwapping : false;
                PC.objObjInteraction.IsSwapping = false;
                PC.objObjInteraction.SwappingMode(false);
            }
        }

        public void SelectMenu(int action1 = -1, int action2 = -1, int action3 = -1, int action4 = -1)
        {
            UnityEngine.UI.Button GetButtonAction(Transform parent, int actionIndex)
            {
                // Looks inside the first child of parent. If that child contains any
                // LibrarySideMenu, buttons alternate with side menus, so button i sits at child 2i
                // (actionIndex 2 → child 4); otherwise the index is used as is.
                var index = parent.GetChild(0).GetComponentsInChildren<LibrarySideMenu>().Count() > 0 ? actionIndex * 2 : actionIndex;
                
                
                var btnAction = parent.GetChild(0).GetChild(index).GetComponent<ButtonInfo>();
                var childCount = btnAction.transform.GetNextChild();
                if (childCount != null)
                {
                    if (childCount.GetComponent<LibrarySideMenu>() != null)
                    {
                        // A button whose following transform holds an already open LibrarySideMenu
                        // is not clicked again, since that click would close it; in every other
                        // case the button is clicked. The button is returned either way.
                        if(!childCount.GetComponent<LibrarySideMenu>().MenuOpened)
                        {
                            btnAction.Button.onClick.Invoke();
                            return btnAction.Button;
                        }
                        return btnAction.Button;
                    }
                    btnAction.Button.onClick.Invoke();
                    return btnAction.Button;
                }
                btnAction.Button.onClick.Invoke();
                return btnAction.Button;
            }

            // Any missing child or out-of-range index on the path throws; the exception is caught
            // and logged, so a stale path only leaves the menu partly opened.
            try
            {
                Debug.Log($"SelectMenu {action1} : {action2} : {action3} : {action4}");
                
                if (action1 != -1)
                {
                    // The root is clicked only when it is not already the open one, because
                    // OpenSideMenu toggles.
                    if (_action1Opened != action1)
                    {
                        _rootButtons[action1].Button.onClick.Invoke();
                    }
                    
                    if(action2 != -1)
                    {
                        // The levels are walked in order: the root's following transform holds the
                        // sub-item buttons, and the chosen sub-item's following transform holds
                        // the object buttons for action3.
                        var child2 = _rootButtons[action1].transform.GetNextChild();
                        if (child2 != null)
                        {
                            var btnAction2 = GetButtonAction(child2, action2);
                            
                            if (btnAction2 != null)
                            {
                                if (action3 != -1)
                                {
                                    var child3 = btnAction2.transform.GetNextChild();
                                    GetButtonAction(child3, action3);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Left menu history error: {e.Message}");
            }
            
        }
        
        private void OpenSideMenu(SideMenu sideMenu)
        {
            // Clicking the open menu's button again closes it and clears _action1Opened; any other
            // button closes the current menu first, so only one stays open.
            if (_openedSideMenu == sideMenu)
            {
                CloseOpenedSideMenu();
                _action1Opened = -1;
            }
            else
            {
                CloseOpenedSideMenu();
                sideMenu.Open();
                _openedSideMenu = sideMenu;
            }
        }

        public void CloseOpenedSideMenu()
        {
            if (_openedSideMenu != null)
            {
                _openedSideMenu.Close();
                _openedSideMenu = null;
            }
        }

        /// <summary>
        /// Swapping is ended before everything is selected. SetIsMultiSelection is called before
        /// SetVisibility because SetVisibility reads the multi-selection flag to keep the
        /// configuration menu closed.
        /// </summary>
        private void OnSellectAllButtonPressed()
        {
            if (PC.objObjInteraction.IsSwapping)
            {
                EndSwapping();
            }
            PC.objObjInteraction.SelectAll();
            MontageManager.Instance.CanvasMontage.HideLeftMenu();
            MontageManager.Instance.CanvasMontage.InteractionMenu.SetIsMultiSelection(true);
            MontageManager.Instance.CanvasMontage.InteractionMenu.SetVisibility(true);
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.CheckWhichModeToActivate();
            MontageManager.Instance.CanvasMontage.HideButtonsHolder();
        }
    }
}
