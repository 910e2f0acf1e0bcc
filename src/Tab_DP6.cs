/*
 * Drives two image panels, a simulation image and an original photo, each paired with a toggle
 * that hides the custom image while on and a button that loads a new photo through loadPhoto. A
 * successful load turns the matching toggle off so the image shows. Turning a toggle on and a
 * successful load both press viewPage1. Saved state round-trips as a toggle value plus PNG bytes
 * through the Get and Set methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tab_DP6 : MonoBehaviour
{
    [SerializeField] private LaodPhoto loadPhoto;

    [Header("Simulation"), SerializeField] private Toggle simulation3dToggle;
    [SerializeField] private Button changeSimulationButton;
    [SerializeField] private RawImage simulationImage;
    [Space, SerializeField] private RectTransform imageWithPoolRefrenceRect;
    [SerializeField] private RectTransform imageWithoutPoolRefrenceRect;
    [Space, SerializeField] private Button viewPage1;

    [Header("Original photo"), SerializeField] private Toggle beforeSimulationToggle;
    [SerializeField] private Button changeBeforeSimulationButton;
    [SerializeField] private RawImage beforeSimulationImage;
    [SerializeField] private RawImage beforeSimulationPreparedImage;



    private void Start()
    {
        // Turning the toggle on hides the custom image and presses viewPage1; turning it off only
        // shows the image again.
        simulation3dToggle.onValueChanged.AddListener(value =>
        {
            if (value)
            {
                viewPage1.onClick?.Invoke();
            }
            simulationImage.enabled = !value;
        });

        changeSimulationButton.onClick.AddListener(() =>
        {
            // When the callback reports true, the toggle is forced off, which through the listener
            // above re-enables simulationImage, and then viewPage1's click handlers run.
            loadPhoto.ChangeImage(simulationImage, value =>
            {
                if (value)
                {
                    simulation3dToggle.isOn = false;
                    viewPage1.onClick?.Invoke();
                }
            }, imageWithPoolRefrenceRect);

        });

        beforeSimulationToggle.onValueChanged.AddListener(value =>
        {
            if (value)
            {
                viewPage1.onClick?.Invoke();
            }
            beforeSimulationImage.enabled = !value;
        });

        changeBeforeSimulationButton.onClick.AddListener(() =>
        {
            loadPhoto.ChangeImage(beforeSimulationImage, value =>
            {
                if (value)
                {
                    beforeSimulationToggle.isOn = false;
                    viewPage1.onClick?.Invoke();
                }
            }, imageWithoutPoolRefrenceRect);
        });


        // The fallback lookup runs after the listeners are added, which still works because each
        // lambda reads the loadPhoto field when clicked, not when registered.
        if (loadPhoto == null)
        {
            loadPhoto = GetComponentInParent<LaodPhoto>();
        }
    }


    /// <summary>
    /// Setting isOn fires onValueChanged only when the value actually changes, so a toggle that is
    /// already on skips the hide and viewPage1 steps.
    /// </summary>
    public void Clear()
    {
        simulation3dToggle.isOn = true;
        beforeSimulationToggle.isOn = true;
    }


    public void SetSimulationSavedData(bool toggleValue, byte[] imageBytes)
    {
        // The explicit enabled assignment covers the case where isOn already equals toggleValue
        // and the listener does not fire. LoadImage resizes the 1x1 placeholder to the decoded
        // image's size.
        simulation3dToggle.isOn = toggleValue;
        simulationImage.enabled = !toggleValue;
        Texture2D customImageTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
        customImageTexture.LoadImage(imageBytes);
        customImageTexture.Apply();

        // The pool reference rect's current size is passed as the maximum width and height for the
        // image.
        loadPhoto.ResizeImageWithMaxConstraints(simulationImage, customImageTexture, imageWithPoolRefrenceRect.sizeDelta.x, imageWithPoolRefrenceRect.sizeDelta.y);
    }
    public void SetOriginalPhotoSavedData(bool toggleValue, byte[] imageBytes)
    {
        beforeSimulationToggle.isOn = toggleValue;
        beforeSimulationImage.enabled = !toggleValue;
        Texture2D customImageTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
        customImageTexture.LoadImage(imageBytes);
        customImageTexture.Apply();

        loadPhoto.ResizeImageWithMaxConstraints(beforeSimulationImage, customImageTexture, imageWithoutPoolRefrenceRect.sizeDelta.x, imageWithoutPoolRefrenceRect.sizeDelta.y);
    }


    public (bool toggleValue, byte[] imageBytes) GetSimulationSavedData()
    {
        return (simulation3dToggle.isOn, GetCustomImageBytes(simulationImage));
    }
    public (bool toggleValue, byte[] imageBytes) GetOriginalPhotoSavedData()
    {
        return (beforeSimulationToggle.isOn, GetCustomImageBytes(beforeSimulationImage));
    }

    /// <summary>
    /// Only a Texture2D is encoded. Any other texture, or none at all, yields a one-byte zero array
    /// rather than null, so callers always receive a non-empty array.
    /// </summary>
    private byte[] GetCustomImageBytes(RawImage rawImage)
    {
        if (rawImage.texture is Texture2D tex)
        {
            return tex.EncodeToPNG();
        }

        return new byte[1];
    }

}
