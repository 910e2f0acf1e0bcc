/*
 * Shows UserInfo's text in a TMP_Text, set once in Awake and replaced on each OnChangedValue until
 * destroyed.
 */
using TMPro;
using UnityEngine;

public class SetUserInfoText : MonoBehaviour
{

    [SerializeField]
    private TMP_Text text;

    /// <summary>
    /// Reset runs in the editor when the component is added or reset, filling the field from this
    /// GameObject.
    /// </summary>
    private void Reset()
    {
        text = GetComponent<TMP_Text>();
    }

    private void Awake()
    {
        UserInfo.OnChangedValue += ChangeText;
        if (text == null)
        {
            text = GetComponent<TMP_Text>();
        }
        text.text = UserInfo.GetUserInfo(); ;
    
    }

    private void ChangeText(string s)
    {
        text.text = s;
    }

    private void OnDestroy()
    {
        UserInfo.OnChangedValue -= ChangeText;
    }



}
