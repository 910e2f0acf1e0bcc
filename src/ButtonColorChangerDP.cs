/*
 * Gives each Display Panel tab button its hover colours and, for selectable buttons, a selected
 * state that keeps it highlighted. A click on a selectable button raises OnClickButton with its
 * buttonIndex. ButtonControllerDP receives that index and broadcasts it through its static
 * OnOneButtonActivate event. Every instance hears the broadcast, and in TurnOnButton each one
 * selects itself only if the index matches its own.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Controls the button highlighting and revert to the default color
/// </summary>
[RequireComponent(typeof(Button))]
public class ButtonColorChangerDP : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    #region --Attributes
    [SerializeField]
    private Color changedTextColor;
    [SerializeField]
    private Color changedButtonColor;
    [SerializeField]
    private bool isSelectable;
    /// <summary>
    /// This index corresponds to gameObject index element in list of buttons in ButtonControllerDP class. If
    /// buttonIndex == List[index] then list is checked in order to know wether Turn On, or Turn Off the button. 
    /// </summary>
    [SerializeField]
    private int buttonIndex;

    private Button button;
    private Text text;

    // References to the default button and text colors
    private Color defaultTextColor;
    private Color defaultButtonColor;

    // Indicates whether this is selected button
    private bool isSelected;


    /// <summary>
    /// The state of various texts are saved into a List of titles. Since this is a button group with one active button 
    /// at the time, depending on what you want to do, the current button index is save or used when needed
    /// </summary>
    public event Action<int> OnClickButton;
    #endregion

    #region --Unity Methods--
    /// <summary>
    /// Non-selectable buttons always highlight on hover. Selectable ones highlight only when not
    /// selected, because a selected button already shows the changed colours.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isSelectable)
        {
            // Highlight the button and the text
            text.color = changedTextColor;
            button.image.color = changedButtonColor;
        }
        else if (!isSelected)
        {
            // Highlight the button and the text
            text.color = changedTextColor;
            button.image.color = changedButtonColor;
        }
    }

    /// <summary>
    /// A selected button keeps its highlight when the pointer leaves. This is how the active tab
    /// stays marked.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isSelectable)
        {
            // Revert its default color
            text.color = defaultTextColor;
            button.image.color = defaultButtonColor;
        }
        else if (!isSelected)
        {
            // Revert its default color
            text.color = defaultTextColor;
            button.image.color = defaultButtonColor;
        }
    }

    private void Awake()
    {
        // The event is static, so every instance of this class hears every activation whichever
        // controller raised it. OnDestroy removes the handler so a destroyed button is not called.
        ButtonControllerDP.OnOneButtonActivate += TurnOnButton;

        button = GetComponent<Button>();
        text = GetComponentInChildren<Text>();
        // Only selectable buttons report clicks. Non-selectable ones just change colour on hover.
        if (isSelectable) button.onClick.AddListener(() => { ChangeSelectedState(); });
        // Default colours are read from the values set in the editor here, before any highlight
        // can change them. The exit and deselect paths restore these values.
        defaultTextColor = text.color;
        defaultButtonColor = button.image.color;
    }
    #endregion

    #region --Methods--
    /// <summary>
    /// In case this a selectable button, ti is  used to keep in mind the this button is clicked. 
    /// It is required for keeping button highlighted when moving mouse over it.
    /// </summary>
    private void ChangeSelectedState()
    {
        // The selected flag is not set here. It comes back through TurnOnButton once the
        // controller rebroadcasts this index, so a button with no controller listening never
        // becomes selected.
        OnClickButton?.Invoke(buttonIndex);
    }

    /// <summary>
    /// Turn on button, and turns off other buttons. If called with parameter "index" that is not this
    /// script's button index, then it reverts button to it's default state.
    /// If buttonIndex is the same as parameter, then this is the button that we want to Turn On.
    /// </summary>
    /// <param name="index">Index we want to turn on</param>
    private void TurnOnButton(int index)
    {
        // If index 3 is broadcast, button 3 is selected and highlighted and every other selectable
        // button is cleared and reset. Non-selectable buttons ignore the broadcast entirely.
        if (isSelectable && index != buttonIndex)
        {
            isSelected = false;
            // Revert its default color
            text.color = defaultTextColor;
            button.image.color = defaultButtonColor;
        }

        if (isSelectable && index == buttonIndex)
        {
            isSelected = true;
            text.color = changedTextColor;
            button.image.color = changedButtonColor;
        }
    }

    /// <summary>
    /// This is called when program is closed. If object is destroyed during runtime, because of some reason
    /// it prevents errors.
    /// </summary>
    private void OnDestroy()
    {
        ButtonControllerDP.OnOneButtonActivate -= TurnOnButton;
        if (isSelectable)
        {
            // Only selectable buttons had a listener added in Awake, so only they clear the
            // listeners that were added at runtime.
            button.onClick.RemoveAllListeners();
        }
    }
    #endregion
}
