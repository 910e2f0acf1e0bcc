/*
 * Keeps a Text label showing the dropdown's current caption, positioned at one of four anchors
 * chosen from the slider value. Both are applied once in Awake, then again on each dropdown or
 * slider change and on MovableObjectScript.OnChangeVueTextPosition.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class VueTextController : MonoBehaviour
{
    [SerializeField] private Dropdown dropdown;
    [SerializeField] private Slider slider;
    [SerializeField] private Transform[] anchors;

    private Text text;    

    private void Awake()
    {
        MovableObjectScript.OnChangeVueTextPosition += SetPosition;

        text = GetComponent<Text>();

        dropdown.onValueChanged.AddListener((a) => { SetText(); });
        slider.onValueChanged.AddListener((a) => { SetPosition(); });

        SetText();
        SetPosition();
    }

    void SetText()
    {
        text.text = dropdown.captionText.text;
    }

    void SetPosition()
    {
        // The value range [-180, -90) and exactly 180 map to anchor 0, [-90, 0) to anchor 1, and
        // [0, 90) to anchor 2. Anything else, including values outside the range, maps to anchor
        // 3; for example, 45 selects anchor 2. The anchors array needs at least four entries.
        if (slider.value >= -180 && slider.value < -90 || slider.value == 180)
        {
            transform.position = anchors[0].position;// haut gauche
        }
        else if (slider.value >= -90 && slider.value < 0)
        {
            transform.position = anchors[1].position;// bas gauche
        }
        else if (slider.value >= 0 && slider.value < 90)
        {
            transform.position = anchors[2].position;// bas droite
        }
        else
        {
            transform.position = anchors[3].position;// haut droite
        }
    }

    private void OnDestroy()
    {
        MovableObjectScript.OnChangeVueTextPosition -= SetPosition;
    }

}
