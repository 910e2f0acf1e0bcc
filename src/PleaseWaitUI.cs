/*
 * The "please wait" icon of the montage (on the MainScene object): shown while an object loads or
 * an export runs; it turns while shown.
 */
using UnityEngine;

public class PleaseWaitUI : MonoBehaviour
{
    [SerializeField] private GameObject icon;
    [SerializeField] private float degreesPerSecond = 180f;

    private int _requests;

    public bool IsDisplayed => icon != null ? icon.activeSelf : _requests > 0;

    /// <summary>Shows or hides the icon; nested shows need as many hides.</summary>
    public void SetDisplayIcon(bool display)
    {
        _requests = display ? _requests + 1 : Mathf.Max(0, _requests - 1);
        if (icon != null) icon.SetActive(_requests > 0);
    }

    private void Update()
    {
        if (icon != null && icon.activeSelf)
        {
            icon.transform.Rotate(new Vector3(0f, 0f, -degreesPerSecond * Time.deltaTime));
        }
    }
}
