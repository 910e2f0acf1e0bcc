using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Short messages shown over the 2D mode for a few seconds. Show writes the message to the log
/// (a warning for "alert") and, when the scene has a toast panel, shows it there tinted by kind
/// ("alert", "info", "success"); a new message replaces the one on screen.
/// </summary>
public class ToastNotification : MonoBehaviour
{
    private static ToastNotification _instance;

    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private Image background;
    [SerializeField] private Color alertColor = new Color(0.85f, 0.25f, 0.2f);
    [SerializeField] private Color infoColor = new Color(0.2f, 0.45f, 0.8f);
    [SerializeField] private Color successColor = new Color(0.2f, 0.65f, 0.3f);

    private Coroutine _hideRoutine;

    private void Awake()
    {
        _instance = this;
        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;
    }

    private void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }

    public static void Show(string message, float seconds, string kind)
    {
        if (kind == "alert")
            Debug.LogWarning("[Toast] " + message);
        else
            Debug.Log("[Toast " + kind + "] " + message);

        if (_instance != null)
            _instance.Display(message, seconds, kind);
    }

    private void Display(string message, float seconds, string kind)
    {
        messageText.text = message;
        background.color = kind == "alert" ? alertColor : kind == "success" ? successColor : infoColor;
        canvasGroup.alpha = 1f;

        if (_hideRoutine != null)
            StopCoroutine(_hideRoutine);
        _hideRoutine = StartCoroutine(HideAfter(seconds));
    }

    private IEnumerator HideAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        canvasGroup.alpha = 0f;
        _hideRoutine = null;
    }
}
