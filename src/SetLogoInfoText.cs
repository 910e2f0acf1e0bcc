/*
 * Copies each logo text announced by LogoInfo.OnChangedLogoText into the Text on this GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class SetLogoInfoText : MonoBehaviour
{
    private Text text;

    private void Awake()
    {
        text = GetComponent<Text>();
    }

    private void Start()
    {
        // Subscribing in Start means changes raised before Start are missed; OnDestroy removes the
        // handler.
        LogoInfo.OnChangedLogoText += ChangeText;
    }

    private void ChangeText(string s)
    {
        text.text = s; 
    }

    private void OnDestroy()
    {
        LogoInfo.OnChangedLogoText -= ChangeText;
    }
}
