/*
 * A context menu for the objects currently selected in the montage scene. Its buttons, plus the
 * Delete and Escape keys, forward each action (new, replace, clone, unselect, lock, reset, delete)
 * to PC.objObjInteraction. Memory-limited actions check PC.objMemoryController first, and Reset
 * and Delete can be routed through a confirmation modal. SetVisibility animates the menu and also
 * decides whether the configuration menu opens. That decision reads the flags set by
 * SetCustomizability and SetIsMultiSelection, so those should be called before SetVisibility, as
 * LeftMenuHolderMontage does for select-all. Clicking empty space with nothing selected hides the
 * menu in LateUpdate.
 */
using DG.Tweening;
using RentaRa.Managers;
using RentaRa.Scriptables;
using Zalnorel.Global;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class InteractionMenu : MonoBehaviour
    {
        /// <summary>
        /// The "Montage" table supplies the lock/unlock button labels and the titles and messages
        /// of the modals opened here.
        /// </summary>
        private readonly LocalizedStringTable _stringMontageTable = new("Montage");

        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private RectTransform rectTransform;

        [SerializeField] private UISettings uISettings;

        [Space]
        [SerializeField] private Button newButton;

        [SerializeField] private Button replaceButton;
        [SerializeField] private Button cloneButton;
        [SerializeField] private Button unSelectButton;
        [SerializeField] private Button lockUnlockButton;
        [SerializeField] private TMP_Text lockUnlockText;
        [SerializeField] private Button resetButton;
        [SerializeField] private Button deleteButton;
        /// <summary>
        /// When true, Reset and Delete first open a confirm/cancel modal and only act in its
        /// confirm callback; when false they act immediately. isTutorial turns off the Delete and
        /// Escape shortcuts in Update.
        /// </summary>
        [Space]
        [SerializeField] public bool requireConfirmation = true;
        [SerializeField] public bool isTutorial = false;

        private bool _isOpened;
        private bool _isMultipleSelection;
        /// <summary>
        /// Mirrors the lock state of the object last passed to SetVisibility; the lock button
        /// toggles it locally before applying it to the object.
        /// </summary>
        private bool _isObjectLocked;
        /// <summary>
        /// Forced to true by SetIsMultiSelection(true). openConfig in SetVisibility also requires a
        /// single selection, so the configuration menu still stays closed for multi-selections.
        /// </summary>
        private bool _isCustomizable;

        /// <summary>
        /// The ObjData of the selected object, read so that its SelTyp/SelFab1/SelFab2 (and SelObj)
        /// indices can reopen the matching library path in the left menu.
        /// </summary>
        private ObjData od;

        /// <summary>
        /// When false, SetVisibility only shows or hides this menu and never touches the
        /// configuration or objects menus.
        /// </summary>
        public bool MenuConfigurationLink = true;

        public RectTransform RectTransform => rectTransform;

        private void Start()
        {
            newButton.onClick.AddListener(() => OnNewButtonPressed());
            replaceButton.onClick.AddListener(() => OnReplaceButtonPressed());
            cloneButton.onClick.AddListener(() => OnCloneButtonPressed());
            unSelectButton.onClick.AddListener(() => OnUnSelectButtonPressed());
            lockUnlockButton.onClick.AddListener(() => OnLockButtonPressed());
            resetButton.onClick.AddListener(() => OnResetButtonPressed());
            deleteButton.onClick.AddListener(() => OnDeleteButtonPressed());
        }

        /// <summary>
        /// Shortcuts only work while the menu is open and outside the tutorial, and only if
        /// something is selected, either one SelectedObject or a non-empty ObjsSelection.
        /// </summary>
        private void Update()
        {
            if (_isOpened && !isTutorial)
            {
                if (Input.GetKeyDown(KeyCode.Delete))
                {
                    if (PC.objObjInteraction.SelectedObject != null || PC.objObjInteraction.ObjsSelection.Count > 0)
                    {
                        Debug.Log("On Delete key pressed");
                        OnDeleteButtonPressed();
                        // Returning here means an Escape pressed in the same frame as Delete is
                        // ignored.
                        return;
                    }
                }
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    if (PC.objObjInteraction.SelectedObject != null || PC.objObjInteraction.ObjsSelection.Count > 0)
                    {
                        Debug.Log("On Escape key pressed");
                        PC.objObjInteraction.RemoveSelectedObjects();
                    }
                }
            }
        }

        private void LateUpdate()
        {
            // Hides the menu on a click that happens while nothing is selected and the cursor is
            // outside this menu's rectangle, so clicks on the menu's own buttons do not close it.
            if (_isOpened && PC.In.Click1Down() && PC.objObjInteraction.SelectedObject == null &&
                PC.objObjInteraction.ObjsSelection.Count == 0 && !IsCursorOnUI())
            {
                HideMenu();
            }
        }

        public GameObject GetResetButton()
        {
            return resetButton.gameObject;
        }

        public GameObject GetCloneButton()
        {
            return cloneButton.gameObject;
        }

        public bool IsOpened()
        {
            return _isOpened;
        }

        public void ShowMenu()
        {
            // interactable is set only when the fade-in completes, so the buttons cannot be
            // clicked while the menu is still appearing; HideMenu kills this tween so the callback
            // cannot fire after a hide.
            canvasGroup.DOFade(1, uISettings.AnimeTime).OnComplete(() => { canvasGroup.interactable = true; });
            rectTransform.DOAnchorPosX(0, uISettings.AnimeTime);

            _isOpened = true;
            // The slide tween has only just been created, so this still reads the old position.
            // The scale pop from zero runs only when the menu was off its shown x = 0 position;
            // re-showing an already shown menu does not replay it.
            if (rectTransform.anchoredPosition.x != 0)
            {
                rectTransform.transform.localScale = Vector3.zero;
                rectTransform.DOScale(Vector3.one, uISettings.AnimeTime).SetEase(Ease.OutBack);
            }
        }

        public void HideMenu()
        {
            // Killing the canvas group tweens stops a pending fade-in from re-enabling interaction
            // after the menu has been hidden.
            canvasGroup.DOKill();
            canvasGroup.interactable = false;
            // Snapping x to 0 first makes the slide always start from the shown position and end
            // one menu-width to the left (x = -width), while the menu scales to zero.
            rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
            rectTransform.DOScale(Vector3.zero, uISettings.AnimeTime);

            rectTransform.DOAnchorPosX(-rectTransform.sizeDelta.x, uISettings.AnimeTime);
            canvasGroup.DOFade(0, uISettings.AnimeTime);

            _isOpened = false;
        }

        public void SetVisibility(bool visible, GameObject selectedObject = null)
        {
            if (visible)
            {
                ShowMenu();
            }
            else
            {
                HideMenu();
            }

            if (MenuConfigurationLink)
            {
                // Worked cases: visible, customizable and single selection opens the configuration
                // menu. Hidden but still swapping (as after Replace) keeps it open. Any
                // multi-selection closes it.
                var openConfig = (visible || PC.objObjInteraction.IsSwapping) && _isCustomizable && !_isMultipleSelection;
                MontageManager.Instance.CanvasMontage.ConfigurationMenu.SetVisibility(openConfig);
                // While the object is also being configured, the objects menu is opened alongside
                // the configuration menu.
                if (openConfig && PC.objObjInteraction.IsConfiguring)
                {
                    MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.Open();
                }
            }

            if (selectedObject != null)
            {
                // The selected object must carry an ObjBehav. The label names the opposite action:
                // a locked object shows the Unlock text, an unlocked one shows Lock.
                _isObjectLocked = selectedObject.GetComponent<ObjBehav>().Lock;
                lockUnlockText.text = _stringMontageTable.TryGetLocalizedValue(_isObjectLocked ? StaticStrings.ButtonUnlock : StaticStrings.ButtonLock);
            }
        }

        public void SetCustomizability(bool b)
        {
            _isCustomizable = b;
        }

        /// <summary>
        /// Multi-selection leaves only clone, unselect and delete visible; single selection shows
        /// all seven buttons. Turning multi-selection off does not reset _isCustomizable, which
        /// keeps the value it was last given.
        /// </summary>
        public void SetIsMultiSelection(bool isMultipleSelection)
        {
            if (isMultipleSelection)
            {
                _isCustomizable = true;
            }

            _isMultipleSelection = isMultipleSelection;
            if (_isMultipleSelection)
            {
                newButton.gameObject.SetActive(false);
                replaceButton.gameObject.SetActive(false);
                cloneButton.gameObject.SetActive(true);
                unSelectButton.gameObject.SetActive(true);
                lockUnlockButton.gameObject.SetActive(false);
                resetButton.gameObject.SetActive(false);
                deleteButton.gameObject.SetActive(true);
            }
            else
            {
                newButton.gameObject.SetActive(true);
                replaceButton.gameObject.SetActive(true);
                cloneButton.gameObject.SetActive(true);
                unSelectButton.gameObject.SetActive(true);
                lockUnlockButton.gameObject.SetActive(true);
                resetButton.gameObject.SetActive(true);
                deleteButton.gameObject.SetActive(true);
            }
        }

        private bool IsCursorOnUI()
        {
            // Only this menu's own rectangle is tested, at the current mouse position in screen
            // space.
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
        }

        /// <summary>
        /// Requires a non-null SelectedObject. ObjData is read before the selection is cleared at
        /// SetSelected(null, false), because after that the selected object is no longer available.
        /// The left menu is opened at the selected object's category path so a new item can be
        /// picked from there.
        /// </summary>
        private void OnNewButtonPressed()
        {
            if (PC.objMemoryController.MemoryLimitReached)
            {
                ModalsManager.Instance.ShowInfoModal(
                    _stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderMemoryLimitReached),
                    _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageMemoryLimitReached),
                    null);
                return;
            }
            HideMenu();
            MontageManager.Instance.CanvasMontage.LeftMenuHolderMontage.SetVisibility(true);
            PC.objObjInteraction.InitObjectFunctionsReferences(PC.objObjInteraction.SelectedObject);
            od = PC.objObjInteraction.SelectedObject.GetComponent<ObjData>();
            MontageManager.Instance.CanvasMontage.LeftMenuHolderMontage.SelectMenu(od.SelTyp, od.SelFab1, od.SelFab2);
            PC.objObjInteraction.SetSelected(null, false);
            MontageManager.Instance.CanvasMontage.DisableLeftMenuButton();
           
        }

        /// <summary>
        /// Unlike New, the selection is kept. Swapping mode is turned on before the references are
        /// initialised, and SelectMenu also receives SelObj. Keeping swapping active is what lets
        /// SetVisibility keep the configuration menu open while this menu is hidden.
        /// </summary>
        private void OnReplaceButtonPressed()
        {
            if (PC.objMemoryController.MemoryLimitReached)
            {
                ModalsManager.Instance.ShowInfoModal(
                    _stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderMemoryLimitReached),
                    _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageMemoryLimitReached),
                    null);
                return;
            }
            HideMenu();
            MontageManager.Instance.CanvasMontage.LeftMenuHolderMontage.SetVisibility(true);
            PC.objObjInteraction.SwappingMode(true);
            PC.objObjInteraction.InitObjectFunctionsReferences(PC.objObjInteraction.SelectedObject);
            od = PC.objObjInteraction.SelectedObject.GetComponent<ObjData>();
            MontageManager.Instance.CanvasMontage.LeftMenuHolderMontage.SelectMenu(od.SelTyp, od.SelFab1, od.SelFab2, od.SelObj);
            if (MontageManager.Instance.CanvasMontage.PergolaDesigner.IsOpened())
            {
                MontageManager.Instance.CanvasMontage.PergolaDesigner.SetVisibility(false);
            }
        }

        private void OnCloneButtonPressed()
        {
            if (PC.objMemoryController.MemoryLimitReached)
            {
                ModalsManager.Instance.ShowInfoModal(
                    _stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderMemoryLimitReached),
                    _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageMemoryLimitReached),
                    null);
                return;
            }
            // After the memory check passes, cloning is delegated entirely to copyObj; this menu's
            // visibility is left unchanged.
            PC.objObjInteraction.copyObj();
        }

        /// <summary>
        /// Multi-selection clears the whole selection set through RemoveSelectedObjects, while a
        /// single selection is cleared by setting the selected object to null.
        /// </summary>
        private void OnUnSelectButtonPressed()
        {
            if (_isMultipleSelection)
            {
                PC.objObjInteraction.RemoveSelectedObjects();
            }
            else
            {
                PC.objObjInteraction.SetSelected(null, false);
            }
        }

        private void OnLockButtonPressed()
        {
            _isObjectLocked = !_isObjectLocked;
            lockUnlockText.text = _stringMontageTable.TryGetLocalizedValue(_isObjectLocked ? StaticStrings.ButtonUnlock : StaticStrings.ButtonLock);
            PC.objObjInteraction.LockObject(_isObjectLocked);
        }

        /// <summary>
        /// Both branches run the same two steps in the same order: EndConfiguring(true), then
        /// ReInitObject.
        /// </summary>
        private void OnResetButtonPressed()
        {
            if (requireConfirmation)
            {
                ModalsManager.Instance.ShowConfirmCancelModal(_stringMontageTable.TryGetLocalizedValue(StaticStrings.ButtonReset),
                    _stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderResetWarning), () =>
                    {
                        PC.objObjInteraction.EndConfiguring(true);
                        PC.objObjInteraction.ReInitObject();
                    });
            }
            else
            {
                PC.objObjInteraction.EndConfiguring(true);
                PC.objObjInteraction.ReInitObject();
            }
        }

        /// <summary>
        /// Deletion plays the destroy particles, ends configuring with false, fires the delete, and
        /// then starts ClearMemory. The coroutine runs on this component, so it stops if this
        /// GameObject is disabled or destroyed.
        /// </summary>
        private void OnDeleteButtonPressed()
        {
            if (requireConfirmation)
            {
                ModalsManager.Instance.ShowConfirmCancelModal(_stringMontageTable.TryGetLocalizedValue(StaticStrings.ButtonDelete),
                    _stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderDeleteWarning), () =>
                    {
                        MontageManager.Instance.PlayDestroyParticles();
                        
                        PC.objObjInteraction.EndConfiguring(false);
                        PC.objObjInteraction.FireDeleteObject();
                        StartCoroutine(MemoryController.ClearMemory(true, true));
                    });
            }
            else
            {
                MontageManager.Instance.PlayDestroyParticles();
                
                PC.objObjInteraction.EndConfiguring(false);
                PC.objObjInteraction.FireDeleteObject();
                StartCoroutine(MemoryController.ClearMemory(true, true));
            }
        }
    }
}
