/*
 * Each frame the mouse drags this collider, it broadcasts this end's side and measure number as a
 * static event.
 */
using System;
using UnityEngine;

public class DragDetectionScript : MonoBehaviour
{
    [SerializeField] private bool isLeft;
    [SerializeField] private int mesureNumber;

    public static event Action<bool, int> OnDraggedArrow;
    
    private void OnMouseDrag() 
    {
        OnDraggedArrow?.Invoke(isLeft, mesureNumber);
    }
}
