/*
 * Switches a view panel between an active and a passive look. The switch covers the panel sprite,
 * the linked button's colour and its label colour, and the flag passed to its MapObjectsCarrier's
 * MakeRelocatable. A request to activate is ignored while the object is inactive, and disabling
 * forces the passive state. CheckStatus infers activity by comparing the button colour with the
 * active green.
 */
using MapGrector;
using UnityEngine;
using UnityEngine.UI;

public class Vue : MonoBehaviour
{
    [SerializeField] private Sprite activeSprite;
    [SerializeField] private Sprite passiveSprite;
    [SerializeField] private GameObject button;

    private (Color activated, Color passive) buttonColor = (Color.green, new Color(0.38f, 0.38f, 0.48f));

    public void ActivateThisVue(bool _activate)
    {
        if (_activate && !gameObject.activeSelf)
        {
            return;
        }

        GetComponent<MapObjectsCarrier>().MakeRelocatable(_activate);
        GetComponent<Image>().sprite = _activate ? activeSprite : passiveSprite;
        button.GetComponent<Image>().color = _activate ? buttonColor.activated : buttonColor.passive;
        button.GetComponentInChildren<Text>().color = _activate ? Color.black : Color.white;
    }

    public bool CheckStatus()
    {
        return button.GetComponent<Image>().color ==  buttonColor.activated;
    }

    private void OnDisable()
    {
        ActivateThisVue(false);
    }
}
