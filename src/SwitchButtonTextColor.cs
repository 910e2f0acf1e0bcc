/*
 * Gives a button hover colours for its text and background and restores them when the pointer
 * leaves. A clicked flag set through ChangeButtonStatus keeps the hover background after exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SwitchButtonTextColor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private Text buttonText;
    [SerializeField] private Button button;
    [SerializeField] private Color changedTextColor;
    [SerializeField] private Color changedButtonColor;
    [SerializeField] private Color defaultButtonColor;

    private bool wasClicked;

    private Color disabledColor = new Color(0.31764707f, 0.34117648f, 0.40392157f);

    public void ChangeText()
    {
        if (button.interactable)
        {
            buttonText.color = Color.white;
            return;
        }

        buttonText.color = disabledColor;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // A background that is exactly green is left untouched on hover.
        if (button.interactable && button.image.color != Color.green)
        {
            buttonText.color = changedTextColor;
            button.image.color = changedButtonColor;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Both colours are restored only when the text was changed and the button was not clicked.
        // A clicked button gets white text but keeps its background colour.
        if (button.interactable && buttonText.color != Color.white && !wasClicked)
        {
            buttonText.color = Color.white;
            button.image.color = defaultButtonColor;
            return;
        }

        if (wasClicked)
        {
            buttonText.color = Color.white;
        }
    }

    public void ChangeButtonStatus(bool wasClicked)
    {
        this.wasClicked = wasClicked;
    }
}
