/*
 * On "mainCam": keeps the viewport of the montage cameras (this camera, its child cameras and any
 * listed in linkedCameras) on the rectangle of the background photo, so the 3D scene renders over
 * the photo with the photo's ratio. Called when a background is set and when the window is resized.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainCamManager : MonoBehaviour
{
    [SerializeField] private Camera[] linkedCameras;

    private void OnEnable()
    {
        UsefullEvents.OnResizeWindowEnd += SetRectsOnResize;
    }

    private void OnDisable()
    {
        UsefullEvents.OnResizeWindowEnd -= SetRectsOnResize;
    }

    /// <summary>Gives every montage camera the viewport of the background photo (the full screen without one).</summary>
    public void SetRectsOnResize()
    {
        Rect viewport = new Rect(0f, 0f, 1f, 1f);
        BgImgManager bg = FindBackground();
        if (bg != null && bg.GetBackGroundTexture() != null && Screen.width > 0 && Screen.height > 0)
        {
            Rect r = bg.GetImageRectOnScreen();
            viewport = new Rect(r.x / Screen.width, r.y / Screen.height, r.width / Screen.width, r.height / Screen.height);
        }

        foreach (Camera cam in GetCameras())
        {
            cam.rect = viewport;
        }
    }

    private List<Camera> GetCameras()
    {
        var cameras = new List<Camera>(GetComponentsInChildren<Camera>(true));
        if (linkedCameras != null)
        {
            foreach (Camera cam in linkedCameras)
            {
                if (cam != null && !cameras.Contains(cam))
                {
                    cameras.Add(cam);
                }
            }
        }
        return cameras;
    }

    private static BgImgManager FindBackground()
    {
        GameObject go = GameObject.Find("backgroundImage");
        BgImgManager bg = go != null ? go.GetComponent<BgImgManager>() : null;
        return bg != null ? bg : FindObjectOfType<BgImgManager>();
    }
}
