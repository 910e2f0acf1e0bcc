/*
 * Holds one simulated touch as plain mutable fields for desktop input.
 */
using UnityEngine;

public class PcTouch
{
    public TouchPhase phase;
    public int id;
    public Vector2 position = new Vector2(0, 0);
    public Vector2 deltaPosition = new Vector2(0, 0);
}
