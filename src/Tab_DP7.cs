/*
 * Manages one replaceable photo (rawImage) beside an original image, with an optional toggle that
 * chooses which of the two GameObjects is active. Loading a new photo through loadPhoto activates
 * rawImage, turns the toggle off and presses viewPage1. Saved state is a toggle value plus PNG
 * bytes, restored by LoadSavedImage, with defaultTexture used when there are no bytes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tab_DP7 : MonoBehaviour
    {
    [SerializeField] private LaodPhoto loadPhoto;
    [Space, SerializeField] private Button changeImageButton;

    [SerializeField] private Toggle beforeSimulationToggle;

    [Space, SerializeField] private RawImage originalImage;
    [SerializeField] private RawImage rawImage;


    [Space, SerializeField] private Texture defaultTexture;
    [SerializeField] private RectTransform sizeRefrenceRect;

    [Space, SerializeField] private Button viewPage1;


    private void Start()
    {
        changeImageButton.onClick.AddListener(() =>
        {
            // On a true result rawImage is activated directly, because the toggle may be absent
            // and its listener would otherwise be the only thing switching it on.
            loadPhoto.ChangeImage(rawImage, value =>
            {
                if (value)
                {
                    rawImage.gameObject.SetActive(true);

                    if (beforeSimulationToggle != null)
                    {
                        beforeSimulationToggle.isOn = false;
                    }

                    viewPage1.onClick?.Invoke();
                }
            }, sizeRefrenceRect);
        });

        // beforeSimulationToggle is optional; without it only the change button is wired.
        if (beforeSimulationToggle != null)
        {
            beforeSimulationToggle.onValueChanged.AddListener(value =>
            {
                originalImage.gameObject.SetActive(value);
                rawImage.gameObject.SetActive(!value);

                if (value)
                {
                    viewPage1.onClick?.Invoke();
                }
            });
        }

        if (loadPhoto == null)
        {
            loadPhoto = GetComponentInParent<LaodPhoto>();
        }
    }

    public void Clear()
    {
        rawImage.texture = defaultTexture;
    }

    /// <summary>
    /// Returns false when the toggle is absent.
    /// </summary>
    public bool GetToggleValue()
    {
        return beforeSimulationToggle != null && beforeSimulationToggle.isOn;
    }
    public byte[] GetImageData()
    {
        // Returns null when no texture is set; otherwise it casts the texture to Texture2D and
        // encodes it as PNG.
        return rawImage.texture != null ? ((Texture2D)rawImage.texture).EncodeToPNG() : null;
    }

    public void LoadSavedImage(bool toggleValue,byte[] bytes)
    {
        if (bytes != null)
        {
            // The 2x2 size is a placeholder that LoadImage replaces with the decoded image's
            // dimensions.
            Texture2D savedImage = new Texture2D(2, 2);
            savedImage.LoadImage(bytes);
            rawImage.texture = savedImage;


            loadPhoto.ResizeImageWithMaxConstraints(rawImage, savedImage, sizeRefrenceRect.sizeDelta.x, sizeRefrenceRect.sizeDelta.y);

        }
        else
        {
            rawImage.texture = defaultTexture;
        }

        if (beforeSimulationToggle != null)
        {
            beforeSimulationToggle.isOn = toggleValue;
        }
        // Both image objects are set directly, so the visible state matches toggleValue even when
        // the toggle is missing or its value did not change.
        originalImage.gameObject.SetActive(toggleValue);
        rawImage.gameObject.SetActive(!toggleValue);
    }

}
