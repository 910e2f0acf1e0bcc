/*
 * Holds one replaceable photo whose loads go through loadPhoto and, on a true result, press
 * viewPage1. Saved state is PNG bytes, and defaultTexture stands in when there are none.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tab_DP8 : MonoBehaviour
{
    [SerializeField] private LaodPhoto loadPhoto;
    [Space, SerializeField] private Button changeImageButton;

    [Space, SerializeField] private RawImage rawImage;


    [Space, SerializeField] private Texture defaultTexture;
    [SerializeField] private RectTransform sizeRefrenceRect;

    [Space, SerializeField] private Button viewPage1;


    private void Start()
    {
        changeImageButton.onClick.AddListener(() =>
        {
            loadPhoto.ChangeImage(rawImage, value =>
            {
                if (value)
                {
                    viewPage1.onClick?.Invoke();
                }
            }, sizeRefrenceRect);
        });


        // The lookup happens after wiring, which works because the button lambda reads the field
        // only when clicked.
        if (loadPhoto == null)
        {
            loadPhoto = GetComponentInParent<LaodPhoto>();
        }
    }

    public void Clear()
    {
        rawImage.texture = defaultTexture;
    }

    public byte[] GetImageData()
    {
        // Returns null with no texture; otherwise it casts the texture to Texture2D and encodes it
        // as PNG.
        return rawImage.texture != null ? ((Texture2D)rawImage.texture).EncodeToPNG() : null;
    }

    public void LoadSavedImage(byte[] bytes)
    {
        if (bytes != null)
        {
            Texture2D savedImage = new Texture2D(2, 2);
            savedImage.LoadImage(bytes);
            rawImage.texture = savedImage;


            // Passes the reference rect's current size as the width and height limits for the
            // resized image.
            loadPhoto.ResizeImageWithMaxConstraints(rawImage, savedImage, sizeRefrenceRect.sizeDelta.x, sizeRefrenceRect.sizeDelta.y);
        }
        else
        {
            rawImage.texture = defaultTexture;
        }
    }
}
