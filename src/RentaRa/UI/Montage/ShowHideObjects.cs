/*
 * Runs the montage show/hide switch. A click sweeps a background image fill and a moving effect
 * strip across the panel, then toggles whether the montage objects are covered, and the switch
 * pulses while they are. objectsHidden changes only when the fill tween completes. That flag
 * drives the blocker's raycast target, the fill origin of the next sweep and whether the buttons
 * holder comes back. Static events for texture loading, light changes and object selection update
 * the background and the switch position while the component is enabled.
 */
using DG.Tweening;
using RentaRa.Managers;
using Zalnorel.Global;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    [RequireComponent(typeof(RectTransform))]
    public class ShowHideObjects : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private Button buttonShowHide;
        [SerializeField] private Image imageBackground;
        [SerializeField] private AspectRatioFitter bgAspectRatioFitter;
        [SerializeField] private Image imageBlokcer;
        [SerializeField] private RectTransform rectEffect;

        [Header("Settings")]
        [SerializeField][Range(0.5f, 2.5f)] private float effectAnimationDuration = 1f;
        [SerializeField] private Ease effectAnimationEase = Ease.Linear;

        private bool objectsHidden = false;
        private RectTransform mRectTransform;
        private RectTransform rectTransformButton;

        private void OnEnable()
        {
            SceneModel.OnLoadedTexture += UpdateBackground;
            LightConfiguration.OnLightChange += UpdateLightSetting;
            ObjInteraction.OnObjectSelect += UpdateSwitchButton;
        }

        private void OnDisable()
        {
            SceneModel.OnLoadedTexture -= UpdateBackground;
            LightConfiguration.OnLightChange -= UpdateLightSetting;
            ObjInteraction.OnObjectSelect -= UpdateSwitchButton;
        }

        void Awake()
        {
            mRectTransform = GetComponent<RectTransform>();
            rectTransformButton = buttonShowHide.transform as RectTransform;
            buttonShowHide.onClick.AddListener(() =>
            {
                MontageManager.Instance.CanvasMontage.HideButtonsHolder();

                // The fill origin is picked from the state before the toggle, so hiding and
                // showing sweep from opposite origins.
                imageBackground.fillOrigin = objectsHidden ? 1 : 0;

                rectTransformButton.DOAnchorPosY(rectTransformButton.rect.height, 0.125f).SetEase(Ease.InFlash);

                // The strip is reset to minus its own height before every run, so each click
                // replays the whole sweep up to the panel height.
                rectEffect.anchoredPosition = new Vector2(rectEffect.anchoredPosition.x, -rectEffect.rect.height);
                rectEffect.DOAnchorPosY(mRectTransform.rect.height, effectAnimationDuration).SetEase(effectAnimationEase);
                // The fill goes to 1 when hiding and to 0 when showing. A click during the sweep
                // still reads the old objectsHidden, because the flag flips only in OnComplete.
                imageBackground.DOFillAmount(objectsHidden ? 0 : 1, effectAnimationDuration).SetEase(effectAnimationEase).
                OnComplete(()=> {
                    objectsHidden = !objectsHidden;
                    imageBlokcer.raycastTarget = objectsHidden;

                    if (!objectsHidden)
                    {
                        MontageManager.Instance.CanvasMontage.ShowButtonsHolder();
                    }

                    rectTransformButton.DOAnchorPosY(0, 0.125f).SetEase(Ease.OutFlash).OnComplete(() =>
                    {
                        if (objectsHidden)
                        {
                            rectTransformButton.localScale = Vector3.one;
                            // Scale is reset to 1 so the endless yoyo to 1.1 always starts from
                            // normal size. The id lets the tween be killed by target and id.
                            rectTransformButton.DOScale(1.1f, 0.25f).SetEase(Ease.InOutBounce)
                                               .SetId("show_hide_switch_scaling")
                                               .SetLoops(-1, LoopType.Yoyo)
                                               .OnStepComplete(() =>
                                               {
                                                   // At each step end the loop checks the flag, and it
                                                   // kills itself (with complete set to true) once the
                                                   // objects are shown again.
                                                   if (!objectsHidden)
                                                       DOTween.Kill(rectTransformButton, "show_hide_switch_scaling", true);
                                               });
                        }
                    });

                });
            });
        }

        IEnumerator Start()
        {
            yield return new WaitForSeconds(1);

            UpdateSwitchButton();
        }

        public Button GetShowHideButton()
        {
            return buttonShowHide;
        }

        private void UpdateBackground(Texture2D texture)
        {
            // Builds a sprite over the whole texture with a centred pivot. The aspect ratio is
            // width over height, so 1920 by 1080 gives about 1.78.
            imageBackground.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            imageBackground.color = Color.white;
            bgAspectRatioFitter.aspectRatio = (float)texture.width / (float)texture.height;
        }

        private void UpdateLightSetting(Color color)
        {
            imageBackground.color = color;
            imageBackground.color = Color.white;
        }

        private void UpdateSwitchButton()
        {
            // With nothing selected, the switch may be shown, subject to ShowSwitcher's own
            // checks. With a selection, it is always slid away.
            if (PC.objObjInteraction.SelectedObject == null)
            {
                ShowSwitcher();
            }
            else
            {
                HideSwitcher();
            }
        }

        public void HideSwitcher()
        {
            rectTransformButton.DOAnchorPosY(rectTransformButton.rect.height, 0.125f).SetEase(Ease.InFlash);
        }

        public void ShowSwitcher()
        {
            // The switch stays where it is when there are no instantiated objects, an object is
            // selected, a surface is being configured or a pool is being designed.
            if (PC.objObjInstanciation.GetInstantiatedObjects().Count == 0 ||
                PC.objObjInteraction.SelectedObject != null ||
                PC.ObjSurfaceDesignerUI.SurfaceToConfigure != null || 
                PC.DesigningPool)
            {
                return;
            }

            rectTransformButton.DOAnchorPosY(0, 0.125f).SetEase(Ease.OutFlash);
        }
    }
}
