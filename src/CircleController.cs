/*
 * Scales a circle uniformly from a slider and, when SaveLoadDP1 raises OnLoadedCircle, restores a
 * saved circle's parent position and radius before rescaling.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CircleController : MonoBehaviour
{
    [SerializeField] private Slider slider;

    [Space]
    [SerializeField] private Transform circleTransform;
    [SerializeField] private Transform parentTransform;

    private void Awake()
    {
        // Subscribed here and removed in OnDestroy, so the static event keeps no reference to a
        // destroyed controller.
        SaveLoadDP1.OnLoadedCircle += SetValue;

        slider.onValueChanged.AddListener(a =>
        {
            ChangeSize();
        });

        ChangeSize();
    }

    private void SetValue(Vector3 pos, float radius)
    {
        Debug.Log($"Setting value {pos} , {radius}");
        parentTransform.localPosition = pos;

        slider.value = radius;
        ChangeSize();
    }

    private void ChangeSize() => ChangeCircleSize();

    private void ChangeCircleSize()
    {
        // The slider value is divided by 25 on every axis: a value of 50 gives a scale of (2, 2,
        // 2), and 25 gives 1.
        Vector3 scale = Vector3.one * slider.value / 25f;
        circleTransform.localScale = scale;
    }

    private void OnDestroy()
    {
        SaveLoadDP1.OnLoadedCircle -= SetValue;
    }
}
