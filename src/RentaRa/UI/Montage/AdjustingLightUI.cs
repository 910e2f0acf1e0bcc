/*
 * Controls a panel for adjusting a selected light's power and color. Opening it disables
 * PC.objObjInteraction, tweens the panel from sizeDelta.y + 32 to Y 0 while fading it in, titles
 * it with the object's category path and raises OnPanelStateChanged. While open, LateUpdate closes
 * the panel on a PC.In.Click1Up away from it and its sliders, and adds PC.In.ScrollHV input to the
 * power value. The OK button and that outside click both end configuring, restore both menus and
 * call Close.
 */
using RentaRa.Managers;
using RentaRa.Scriptables;
using DG.Tweening;
using Zalnorel.Global;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zalnorel;
using UnityEngine.Localization;

namespace RentaRa.UI.Montage
{
    public class AdjustingLightUI : MonoBehaviour, IMenuUI
    {
        [SerializeField] private UISettings uISettings;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private RectTransform rectTransform;

        [Space]
        [SerializeField] private SliderController sliderControllerLightPower;

        [SerializeField] private ColorPickerSlider colorPickerSlider;

        [Space]
        [SerializeField] private Button okButton;

        [SerializeField] private TMP_Text titleNameText;
        /// <summary>
        /// The table named Montage, from which the light power label is read.
        /// </summary>
        private readonly LocalizedStringTable _stringTable = new LocalizedStringTable("Montage");

        public Action<bool> OnPanelStateChanged;

        /// <summary>
        /// Set one frame after opening and cleared at once by Close; LateUpdate acts only while it
        /// is true.
        /// </summary>
        private bool _isOpened;

        public SliderController SliderControllerLightPower { get => sliderControllerLightPower; }
        public ColorPickerSlider ColorPickerSlider { get => colorPickerSlider; }
        public RectTransform RectTransform { get => rectTransform; }

        private void Start()
        {
            okButton.onClick.AddListener(() => { OnOKButtonPressed(); });
        }

        float deltaMove;

        void LateUpdate()
        {
            if (_isOpened)
            {
                // Skipped while either slider is being dragged or the cursor is inside the panel's
                // rect, so using the panel does not close it.
                if (PC.In.Click1Up() && !IsCursorOnUI() && !colorPickerSlider.IsSliderInteracting() && !sliderControllerLightPower.IsSliderInteracting())
                {
                    PC.objObjInteraction.EndConfiguring(true);
                    MontageManager.Instance.CanvasMontage.InteractionMenu.SetVisibility(true, null);
                    MontageManager.Instance.CanvasMontage.ConfigurationMenu.SetVisibility(true);
                    Close();
                }

                if (PC.In.ScrollHV(out deltaMove))
                {
                    if (!deltaMove.Equals(0))
                    {
                        // Steps the remapped power by deltaMove times 4 within 0..254.9. Example:
                        // 100 with deltaMove 1 gives 104; 253 with deltaMove 1 gives 254.9.
                        sliderControllerLightPower.SetValueFromRange(Mathf.Clamp(sliderControllerLightPower.GetRemappedValue() + deltaMove * 4, 0, 254.9f));
                    }
                }
            }
        }

        #region Event
        public void OnOKButtonPressed()
        {
            PC.objObjInteraction.EndConfiguring(true);
            MontageManager.Instance.CanvasMontage.InteractionMenu.SetVisibility(true, null);
            MontageManager.Instance.CanvasMontage.ConfigurationMenu.SetVisibility(true);
            Close();
        }
        #endregion

        #region UI Animation & Controll
        public void SetTitleName(string name)
        {
            titleNameText.text = name;
        }

        public void SetTitleName(GameObject selectedObject)
        {
            // Stays empty when there is no object, no ObjData, no model or no text in the saved
            // language.
            string titleName = "";
            if (selectedObject != null)
            {
                // The language code is read from the PlayerPrefs key language and passed to every
                // GetText call.
                string lang = PlayerPrefs.GetString("language");
                ObjData objData = selectedObject.GetComponent<ObjData>();
                var objectModel = (objData ? objData.ObjectModel : null);
                string finalName = objectModel != null ? objectModel.GetText(lang) : "";
                if (!string.IsNullOrEmpty(finalName))
                {
                    titleName = finalName;
                    var currentCategory = objectModel.GetCategory();
                    // Prefixes each category name while walking up the tree, but stops at the
                    // category with no parent, so that top category is left out. Example: model
                    // Lamp in B, under A, under top category T gives A / B / Lamp.
                    while (currentCategory != null && currentCategory.GetParentCategory() != null)
                    {
                        titleName = currentCategory.GetText(lang) + " / " + titleName;
                        currentCategory = currentCategory.GetParentCategory();
                    }
                }

            }

            titleNameText.text = titleName;

        }

        public void Open()
        {
            PC.objObjInteraction.Active = false;
            OpenAnimation();
        }

        private void OpenAnimation()
        {
            gameObject.SetActive(true);
            // Starts sizeDelta.y + 32 from its resting Y, the same spot Close slides it back to.
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.sizeDelta.y + 32);
            canvasGroup.alpha = 0;
            rectTransform.DOAnchorPosY(0, uISettings.AnimeTime);
            // The panel takes input only once the fade-in has finished.
            canvasGroup.DOFade(1, uISettings.AnimeTime).OnComplete(() => { canvasGroup.interactable = true; });
            // Marking the panel open a frame later keeps LateUpdate's outside-click check from
            // running in the opening frame.
            StartCoroutine(WaitFrameToMarkOpen());
            if (PC.objObjInteraction.SelectedObject != null)
            {
                SetTitleName(PC.objObjInteraction.SelectedObject);
            }
            OnPanelStateChanged?.Invoke(true);
        }

        private IEnumerator WaitFrameToMarkOpen()
        {
            yield return null;
            _isOpened = true;
        }

        public void OpenColorPickerMode()
        {
            PC.objObjInteraction.Active = false;
            // Sets the power slider's label from the Montage table and its range to 0..254.9, the
            // same range the scroll step clamps to.
            sliderControllerLightPower.SetUp(Extensions.TryGetLocalizedValue(_stringTable, StaticStrings.LightPower), new Vector2(0, 254.9f), StaticStrings.Units.percentageUnit, 0, "0");
            OpenAnimation();
            MontageManager.Instance.CanvasMontage.InteractionMenu.SetVisibility(false, null);
            MontageManager.Instance.CanvasMontage.ConfigurationMenu.SetVisibility(false);
        }

        public void Close()
        {
            PC.objObjInteraction.Active = true;
            // Close leaves the object active; it only makes the panel non-interactable, fades it
            // out and slides it back.
            canvasGroup.DOKill();
            canvasGroup.interactable = false;
            canvasGroup.DOFade(0, uISettings.AnimeTime);
            rectTransform.DOAnchorPosY(rectTransform.sizeDelta.y + 32, uISettings.AnimeTime);
            _isOpened = false;
            Debug.Log("Adjust light ui close");
            OnPanelStateChanged?.Invoke(false);
        }

        public bool IsOpened()
        {
            return _isOpened;
        }

        public bool IsSubMenuOpened()
        {
            return false;
        }
        private bool IsCursorOnUI()
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
        }

        #endregion
    }
}
