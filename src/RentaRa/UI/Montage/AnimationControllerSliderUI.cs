/*
 * Slides a panel holding a SliderController into view and back out with DOTween, and uses it to
 * adjust an opening percentage. OpenOpeningSlider sets up the slider, opens the panel, starts
 * configuring on the object interaction and hides the montage interaction and configuration menus.
 * The OK button undoes this in reverse: it ends configuring, shows both menus again and closes the
 * panel. The open flag lags Open by one frame, and Close cancels both the tweens and that pending
 * flag.
 */
using System.Collections;
using DG.Tweening;
using RentaRa.Managers;
using RentaRa.Scriptables;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class AnimationControllerSliderUI : MonoBehaviour
    {
        [SerializeField]
        private UISettings uISettings;

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private RectTransform rectTransform;

        [Space]
        [SerializeField]
        private SliderController sliderController;

        public SliderController SliderController => sliderController;

        [SerializeField]
        private Button okButton;

        private readonly LocalizedStringTable _stringTable = new ("Montage");

        private bool _isOpened;

        private void Start()
        {
            okButton.onClick.AddListener(() =>
            {
                // Ends configuring with true before the menus come back, pairing with
                // StartConfiguring in OpenOpeningSlider.
                Zalnorel.Global.PC.objObjInteraction.EndConfiguring(true);

                CanvasMontage canvasMontage = MontageManager.Instance.CanvasMontage;
                canvasMontage.InteractionMenu.SetVisibility(true, null);
                canvasMontage.ConfigurationMenu.SetVisibility(true);
                this.Close();
            });
        }

        public void SetVisibility(bool value)
        {
            if (value)
            {
                Open();
            }
            else
            {
                Close();
            }
        }

        public void Open()
        {
            gameObject.SetActive(true);
            // The panel starts above its resting spot by its own height plus 32 units, so a
            // 200-high panel starts at 232, then slides to 0 while fading in.
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.sizeDelta.y + 32.0f);
            canvasGroup.alpha = 0;

            rectTransform.DOAnchorPosY(0, uISettings.AnimeTime);
            // Input is enabled only once the fade finishes. Close kills this tween first, so a
            // half-finished open cannot turn input back on.
            canvasGroup.DOFade(1, uISettings.AnimeTime).OnComplete(() =>
            {
                canvasGroup.interactable = true;
            });
            
            // IsOpened stays false during the frame Open runs in and becomes true on the next
            // frame.
            StartCoroutine(WaitFrameToMarkOpen());
        }

        private IEnumerator WaitFrameToMarkOpen()
        {
            yield return null;
            _isOpened = true;
        }
        
        public void OpenOpeningSlider()
        {
            sliderController.SetUp(_stringTable.TryGetLocalizedValue(StaticStrings.HeaderOpening), new Vector2(0,254.9f),
                StaticStrings.Units.percentageUnit, 0, "F2",-1);
           
            Open();
            Zalnorel.Global.PC.objObjInteraction.StartConfiguring();

            CanvasMontage canvasMontage = MontageManager.Instance.CanvasMontage;
            canvasMontage.InteractionMenu.SetVisibility(false, null);
            canvasMontage.ConfigurationMenu.SetVisibility(false);
        }

        public void Close()
        {
            // Stopping coroutines cancels a pending WaitFrameToMarkOpen, and DOKill drops the
            // running open tweens, so an Open followed quickly by Close still ends closed. The
            // GameObject stays active; the panel only fades out and slides back up.
            StopAllCoroutines();
            canvasGroup.DOKill();
            rectTransform.DOKill();
            canvasGroup.interactable = false;
            canvasGroup.DOFade(0, uISettings.AnimeTime);
            rectTransform.DOAnchorPosY(rectTransform.sizeDelta.y + 32.0f, uISettings.AnimeTime);
            
            _isOpened = false;
            Debug.Log("Animation controller ui close");
        }

        public bool IsOpened()
        {
            return _isOpened;
        }

        public bool IsSubMenuOpened()
        {
            return false;
        }

        public bool IsCursorOnUI()
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
        }
    }
}
