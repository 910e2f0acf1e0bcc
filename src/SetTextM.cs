/*
 * Appends " m" once, at Start, to the Text cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class SetTextM : MonoBehaviour
{



    private Text text;

    private void Awake()
    {
        text = GetComponent<Text>();
    }

    private void Start()
    {
        text.text += " m";
    }
}
