/*
 * Drives the surface designer panel. Each button and the rotation slider forward an ItemAction to
 * PC.ObjSurfaceDesignerUI, which does the actual work. Open activates the object, moves the panel
 * from an offset equal to its height back to 0 while fading it in, sets the rotation slider up for
 * 0 to 180 degrees and shows the help tips again. Close slides and fades the panel out but leaves
 * the object active. Undo, redo and delete availability and the lock icon are refreshed from
 * outside through UpdateButtonStats and SetLock.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using DG.Tweening;
using RentaRa.Scriptables;
using Zalnorel.Global;
using static RentaRa.UI.Extensions;

namespace RentaRa.UI.Montage
{
    /// <summary>
    /// Script that holds the Surface designer panel logic.
    /// </summary>
    public class SurfaceDesignerPanel : MonoBehaviour
    {
        [SerializeField]
        private UISettings uISettings;

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private RectTransform rectTransform;

        [Header("Left side control")]
        [SerializeField]
        private SliderController sliderControllerRotation;

        [SerializeField]
        private Button confirmButton;

        [SerializeField]
        private CanvasGroup helpPanelHolder;

        [Header("Right side buttons")]
        [SerializeField]
        private Button undoButton;

        [SerializeField]
        private Button redoButton;

        [Space]
        [SerializeField]
        private Button newButton;

        [SerializeField]
        private Button lockUnlockButton;

        [SerializeField]
        private Button materialButton;

        [SerializeField]
        private Button deleteButton;

        [Header("Lock unlock settings")]
        [SerializeField]
        private Image lockUnlockImage;

        [SerializeField]
        private Sprite lockedSprite;

        [SerializeField]
        private Sprite unlockedSprite;

        [SerializeField]
        private GameObject lockBgIndicator;

        public SliderController SliderControllerRotation
        {
            get
            {
                return sliderControllerRotation;
            }
        }

        public Button MaterialButton
        {
            get
            {
                return materialButton;
            }
        }

        public Button ConfirmButton
        {
            get
            {
                return confirmButton;
            }
        }

        private readonly LocalizedStringTable _stringMontageTable = new LocalizedStringTable("Montage");

        private bool _helpTipsActive = true;
        private bool _isOpened;
        private bool _isLocked;

        private void Start()
        {
            confirmButton.onClick.AddListener(() => PC.ObjSurfaceDesignerUI.ExecuteUiActions(ItemAction.GMD_Validate));
            undoButton.onClick.AddListener(()   => PC.ObjSurfaceDesignerUI.ExecuteUiActions(ItemAction.SD_Undo));
            redoButton.onClick.AddListener(()   => PC.ObjSurfaceDesignerUI.ExecuteUiActions(ItemAction.SD_Redo));
            newButton.onClick.AddListener(()    => PC.ObjSurfaceDesignerUI.ExecuteUiActions(ItemAction.SD_NewSurface));
            lockUnlockButton.onClick.AddListener(() => PC.ObjSurfaceDesignerUI.ExecuteUiActions(ItemAction.SD_Lock));
            deleteButton.onClick.AddListener(() => PC.ObjSurfaceDesignerUI.ExecuteUiActions(ItemAction.SD_Delete));
        }

        /// <summary>
        /// Slider events are hooked while the object is enabled. Open activates the object first,
        /// so they are in place before the slider is set up.
        /// </summary>
        private void OnEnable()
        {
            sliderControllerRotation.OnDragEnded += OnSliderDragEnded;
            sliderControllerRotation.OnValueChanged += OnSliderValueChanged;
        }

        private void OnDisable()
        {
            sliderControllerRotation.OnDragEnded -= OnSliderDragEnded;
            sliderControllerRotation.OnValueChanged -= OnSliderValueChanged;
        }

        public bool IsOpened()
        {
            return _isOpened;
        }

        public void SetVisibility(bool value)
        {
            if (value)
            {
                Open();
                return;
            }
            Close();
        }

        public void Open()
        {
            gameObject.SetActive(true);
            // The panel becomes interactable only when the fade-in completes, so clicks during the
            // opening animation are not accepted.
            canvasGroup.alpha = 0;
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.sizeDelta.y);

            _isOpened = true;

            rectTransform.DOAnchorPosY(0, uISettings.AnimeTime);
            canvasGroup.DOFade(1f, uISettings.AnimeTime).OnComplete(()=> 
            {
                canvasGroup.interactable = true;
            });

            // Initialize all the values
            sliderControllerRotation.SetUp(_stringMontageTable.TryGetLocalizedValue(StaticStrings.Rotation), new Vector2(0f, 180f), StaticStrings.Units.degreeUnit, 0f, "F2");

            // Needed to have the information needed to open or close this button
            _helpTipsActive = true;
            // Help tips are reset to visible on every open.
            helpPanelHolder.DOFade(_helpTipsActive ? 1f : 0f, uISettings.AnimeTime);

            UpdateButtonStats();
        }

        public void Close()
        {
            _isOpened = false;
            // Interaction is cut at once rather than after the tween, and the object stays active,
            // so IsOpened rather than activeSelf tells whether the panel is open.
            canvasGroup.interactable = false;
            rectTransform.DOAnchorPosY(rectTransform.sizeDelta.y, uISettings.AnimeTime);
            canvasGroup.DOFade(0f, uISettings.AnimeTime);
        }

        public bool IsCursorOnUI()
        {
            // Tests the current mouse position against the panel rect.
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
        }

        public void SetIntractableState(bool isIntractable)
        {
            canvasGroup.blocksRaycasts = isIntractable;
            canvasGroup.interactable = isIntractable;
        }

        public void HideHelpTips()
        {
            // Only the first call after an Open fades the tips out, and later calls do nothing.
            if (_helpTipsActive)
            {
                _helpTipsActive = false;
                helpPanelHolder.DOFade(_helpTipsActive ? 1f : 0f, uISettings.AnimeTime);
            }
        }

        #region Event listeners

        private void OnSliderDragEnded(float value)
        {
            // A finished drag is validated once, while every intermediate value requests a UV
            // rotation update.
            PC.ObjSurfaceDesignerUI.ExecuteUiActions(ItemAction.GMD_ValidateSlider);
        }

        private void OnSliderValueChanged(float value)
        {
            PC.ObjSurfaceDesignerUI.ExecuteUiActions(ItemAction.SD_UVRotation);
        }

        #endregion

        public bool GetLockState()
        {
            return _isLocked;
        }

        public void SetLock(bool value)
        {
            // Keeps the flag, the icon and the background indicator in step.
            _isLocked = value;
            lockUnlockImage.sprite = _isLocked ? lockedSprite : unlockedSprite;
            lockBgIndicator.SetActive(value);
        }

        public void UpdateButtonStats()
        {
            // Reflects the undo/redo history at the moment of the call, so callers must call again
            // after the history changes.
            undoButton.interactable = PC.objUndoRedo.HasUndoable();
            redoButton.interactable = PC.objUndoRedo.HasDoable();

            // Delete is possible for a flag being configured, or for a surface when the current
            // level has more than one stack function. A count of 1 disables it.
            deleteButton.interactable = PC.ObjSurfaceDesignerUI.FlagToConfigure != null ||
                (PC.ObjSurfaceDesignerUI.SurfaceToConfigure != null && PC.ObjSurfaceDesignerUI.CurrentLevel.StackFunctions.Count > 1);

        }
    }
}
