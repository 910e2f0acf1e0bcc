/*
 * Turns a click on its Button into the static OnQuitMode2D event, which lets any subscriber leave
 * 2D mode without holding a reference to the button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The script that controls Quit button's functionality
/// </summary>
[RequireComponent(typeof(Button))]
public class QuitButtonController : MonoBehaviour
{
    #region --Attributes
    private Button quitButton;

    /// <summary>
    /// Event is invoked when quit button is clicked. All classes that are going to quit 2D mode,
    /// are subscribed to this event.
    /// </summary>
    public static event Action OnQuitMode2D;
    #endregion

    #region --Unity Methods
    void Awake()
    {
        quitButton = GetComponent<Button>();
        // The listener is added in Awake, so it is wired before the first frame.
        quitButton.onClick.AddListener(() => { TurnOffMode2D(); });
    }
    #endregion

    /// <summary>
    /// Method that invokes OnQuitMode2D event
    /// </summary>
    void TurnOffMode2D()
    {
        // If there are no subscribers, the click does nothing.
        OnQuitMode2D?.Invoke();
    }
}
