/*
 * Turns horizontal mouse drags into a handle position along an underline and reports it as a
 * degree value. AllowRotation starts a drag by recording the mouse X. While the object is marked
 * activated, Update calls HandleDragging each frame, which moves the handle by the scaled mouse
 * delta until the left button is released.
 */
using UnityEngine;

public class Slider_2D : MonoBehaviour
{
    [SerializeField] private Transform handleTr;
    [SerializeField] private RectTransform underlineRt;

    private float sliderLength;
    private float degreesOnSlider;
    private float sliderValue;
    private float startMouseXpos;
    private bool rotationIsPossible;
    private bool objectActivated;

    private float maxDegree = 370f;

    [HideInInspector]
    public float Value
    {
        get { return sliderValue; }
    }

    private void Start()
    {
        sliderLength = underlineRt.rect.width;
        // This is underline units per degree: a 740-wide underline gives 2 units per degree, so a
        // handle at x = 100 reads 50.
        degreesOnSlider = sliderLength / maxDegree;
    }

    private float GlobalToLocal(float _value)
    {
        // Scales a screen-pixel distance to reference-resolution units by height: with
        // Screen.height 540 and a reference height of 1080, 10 pixels become 20 units.
        return _value / Screen.height * Zalnorel.Global.PC.objMode2d.referenceResolution.y;
    }

    public float GetMaxDegree()
    {
        return maxDegree;
    }

    public void MarkObjectAsActivated(bool _activated)
    {
        objectActivated = _activated;
    }

    public void HandleDragging()
    {
        if (Input.GetMouseButtonUp(0) && rotationIsPossible)
        {
            rotationIsPossible = false;
        }

        if (!rotationIsPossible)
        {
            return;
        }

        float currentX = handleTr.localPosition.x;
        float deltaX = GlobalToLocal(Input.mousePosition.x - startMouseXpos);
        float targetX = currentX + deltaX;

        // A move that would reach either end is dropped and startMouseXpos is kept, so the delta
        // grows from the last accepted point. Value therefore stays strictly between -185 and 185.
        if (targetX > -sliderLength / 2f && targetX < sliderLength / 2f)
        {
            handleTr.localPosition += new Vector3(deltaX, 0f);
            sliderValue = targetX / degreesOnSlider;
            startMouseXpos = Input.mousePosition.x;
        }
    }

    public void AllowRotation(bool _allow = true)
    {
        // Taking the current mouse X here makes the first dragged frame start from a zero delta.
        startMouseXpos = Input.mousePosition.x;
        rotationIsPossible = _allow;
    }

    private void Update()
    {
        if (objectActivated)
        {
            HandleDragging();
        }
    }
}
