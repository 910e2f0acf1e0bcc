/*
 * Keeps a RawImage in step with the mini logo from LaodPhoto: Start applies the current size and
 * texture, and later changes arrive through OnChangeLogoMiniTexture, subscribed in Awake and
 * removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class SetMiniLogoImage : MonoBehaviour
{

    /// <summary>
    /// A value of -1 means the incoming size is used as it is.
    /// </summary>
    [SerializeField]
    private float defaultHeight = -1;

    [SerializeField]
    private float maxWidth = 72;
    private RawImage logo;
    private RectTransform logoRectTransform;

    private void Awake()
    {
        LaodPhoto.OnChangeLogoMiniTexture += ChangeLogo;
        logo = GetComponent<RawImage>();
        logoRectTransform = logo.GetComponent<RectTransform>();
    }

    private void Start()
    {
        logoRectTransform.sizeDelta = LaodPhoto.GetLogoMiniSize();
        logo.texture = LaodPhoto.GetLogoMiniTexture();
    }

    private void ChangeLogo(Vector2 newSize, Texture2D texture2D)
    {
        if(defaultHeight != -1)
        {
            // Keeps the aspect ratio at defaultHeight, capped at maxWidth: 200x100 at height 36
            // gives 72, and 300x100 gives 108, cut to 72.
            var width = Mathf.Min(newSize.x * defaultHeight / newSize.y, maxWidth);
            logoRectTransform.sizeDelta = new Vector2(width, defaultHeight);
        }
        else
        {
            logoRectTransform.sizeDelta = newSize;
        }

        logo.texture = texture2D; 
    }

    private void OnDestroy()
    {
        LaodPhoto.OnChangeLogoMiniTexture -= ChangeLogo;
    }


}
