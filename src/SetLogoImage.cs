/*
 * Shows the logo texture and size supplied by LaodPhoto on a RawImage, at Start or whenever
 * LoadLogo is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetLogoImage : MonoBehaviour
{
    [SerializeField]
    private RawImage logo;
    private RectTransform logoRectTransform;

    private void Awake()
    {
        if (logo == null)
        {
            logo = GetComponent<RawImage>();
        }
        logoRectTransform = logo.GetComponent<RectTransform>();
    }

    private void Start()
    {
        LoadLogo();
    }

    public void LoadLogo()
    {
        // Repeats the fallback from Awake to the RawImage on this GameObject, so LoadLogo still
        // finds its targets if it runs before Awake.
        if (logo == null)
        {
            logo = GetComponent<RawImage>();
        }
        if (logoRectTransform == null)
        {
            logoRectTransform = logo.GetComponent<RectTransform>();
        }

        logoRectTransform.sizeDelta = LaodPhoto.GetLogoSize();
        logo.texture = LaodPhoto.GetLogoTexture();
    }

    private void ChangeLogo(Vector2 newSize, Texture2D texture2D)
    {

        logoRectTransform.sizeDelta = newSize;
        logo.texture = texture2D;
    }

    private void OnDestroy()
    {
    }


}
