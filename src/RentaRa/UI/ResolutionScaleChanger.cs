/*
 * Drives the CanvasScaler's reference resolution from GameManager's GUI scale value, interpolating
 * between two resolutions derived from refrenceResolution and resolutionScaleRange. It subscribes
 * to the scale-changed event on enable and unsubscribes on disable. When GameManager is not there
 * yet, it waits a frame before subscribing.
 */
using System.Collections;
using RentaRa.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    [RequireComponent(typeof(CanvasScaler))]
    public class ResolutionScaleChanger : MonoBehaviour
    {
        [SerializeField] private CanvasScaler canvasScaler;
        [SerializeField] private Vector2 refrenceResolution = new Vector2(1920, 1080);

        [SerializeField] private Vector2 resolutionScaleRange = new Vector2(0.35f, 1.25f);

        private Vector2 resolutionRange1;
        private Vector2 resolutionRange2;

        private void OnEnable()
        {
            // With the defaults this is 1920x1080 times 1.65, giving 3168x1782; the next line
            // multiplies by 0.75, giving 1440x810.
            resolutionRange2 = refrenceResolution + refrenceResolution * (1 - resolutionScaleRange.x);

            resolutionRange1 = refrenceResolution + refrenceResolution * (1 - resolutionScaleRange.y);
            if (GameManager.Instance == null)
            {
                // On this path the subscription and the initial scale are applied after one frame.
                StartCoroutine(WaitFrame());
                return;
            }
            else
            {
                GameManager.Instance.OnResolutionScaleChanged.AddListener(OnResultionScaleChanged);
                OnResultionScaleChanged(GameManager.Instance.GetGuiScaleValue());
            }
        }

        private void OnDisable()
        {
            GameManager.Instance.OnResolutionScaleChanged.RemoveListener(OnResultionScaleChanged);
        }

        private IEnumerator WaitFrame()
        {
            yield return null;
            GameManager.Instance.OnResolutionScaleChanged.AddListener(OnResultionScaleChanged);
            OnResultionScaleChanged(GameManager.Instance.GetGuiScaleValue());
        }

        private void Reset()
        {
            canvasScaler = GetComponent<CanvasScaler>();
        }

        private void OnResultionScaleChanged(float value)
        {
            // Vector2.Lerp clamps value to 0..1; with the defaults, 0 gives 3168x1782, 1 gives
            // 1440x810 and 0.5 gives 2304x1296.
            canvasScaler.referenceResolution = Vector2.Lerp(resolutionRange2, resolutionRange1, value);
        }
    }
}
