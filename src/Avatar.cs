/*
 * The reference figure ("_avatar") placed on the ground to judge the scene scale while it is
 * calibrated; it is moved like an object (ObjBehav) and sized with the scene scale.
 */
using UnityEngine;
using Zalnorel.Global;

public class Avatar : MonoBehaviour
{
    /// <summary>Height of the figure in metres at scene scale 1.</summary>
    public float heightInMeters = 1.75f;

    private Vector3 _baseScale = Vector3.one;

    private void Awake()
    {
        _baseScale = transform.localScale;
        if (GetComponent<ObjBehav>() == null) gameObject.AddComponent<ObjBehav>();
    }

    private void LateUpdate()
    {
        if (PC.objSceneControl != null)
        {
            transform.localScale = _baseScale * PC.objSceneControl.CurrentScale;
        }
    }
}
