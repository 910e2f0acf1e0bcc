/*
 * Placement behaviour of a placed object: its height above the ground (RealHeight), the lock that
 * keeps it from moving, the lock of the surface designer, and the see-through state the surface
 * designer gives the other objects. CalculateBoundingBox gives the world bounds of a hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjBehav : MonoBehaviour
{
    /// <summary>Height step the height snaps to (metres).</summary>
    public const float HeightSnapStep = 0.05f;

    /// <summary>True while the object cannot be moved, rotated or scaled.</summary>
    public bool Lock;
    /// <summary>Lock set from the surface designer panel.</summary>
    public bool LockInDesignerMode;
    /// <summary>True for the object whose configuration menu is open.</summary>
    public bool _isActive;

    private float _realHeight;
    private readonly Dictionary<Renderer, Material[]> _savedMaterials = new Dictionary<Renderer, Material[]>();
    private readonly Dictionary<Transform, int> _savedLayers = new Dictionary<Transform, int>();

    /// <summary>Height of the object's base above the ground.</summary>
    public float RealHeight
    {
        get => _realHeight;
        set => _realHeight = value;
    }

    /// <summary>Position of the object on the ground plane (y = 0).</summary>
    public Vector3 CurrentPosition => new Vector3(transform.position.x, 0f, transform.position.z);

    public bool IsTransparent { get; private set; }

    /// <summary>Takes the current position as the object's height.</summary>
    public void Init()
    {
        _realHeight = transform.position.y;
        _isActive = false;
    }

    /// <summary>Places the object at height h; snap rounds h to the 5 cm step first.</summary>
    public void SetCurrentHeightAbsolute(float h, bool snap = false)
    {
        if (snap) h = Mathf.Round(h / HeightSnapStep) * HeightSnapStep;
        _realHeight = h;
        Vector3 p = transform.position;
        transform.position = new Vector3(p.x, h, p.z);
    }

    /// <summary>Rounds the current height to the 5 cm step.</summary>
    public void SnapCurrentHeight()
    {
        float snapped = Mathf.Round(_realHeight / HeightSnapStep) * HeightSnapStep;
        if (!snapped.Equals(_realHeight)) SetCurrentHeightAbsolute(snapped);
    }

    /// <summary>
    /// Makes the object see-through (materials at 30 % alpha) and moves it to the given raycast
    /// layer, so the surface designer can work under it; with None it keeps its layers, where the
    /// designer still picks it. UnsetTransparent restores both.
    /// </summary>
    public void SetTransparent(RaycastLayer layer)
    {
        if (IsTransparent) return;
        IsTransparent = true;
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            Material[] original = r.materials;
            _savedMaterials[r] = original;
            var faded = new Material[original.Length];
            for (int i = 0; i < original.Length; i++)
            {
                faded[i] = new Material(original[i]);
                if (faded[i].HasProperty("_Color"))
                {
                    Color c = faded[i].GetColor("_Color");
                    c.a = 0.3f;
                    faded[i].SetColor("_Color", c);
                }
            }
            r.materials = faded;
        }
        if (layer == RaycastLayer.None) return;
        foreach (Transform t in GetComponentsInChildren<Transform>())
        {
            _savedLayers[t] = t.gameObject.layer;
            t.gameObject.layer = (int)layer;
        }
    }

    public void UnsetTransparent()
    {
        if (!IsTransparent) return;
        IsTransparent = false;
        foreach (KeyValuePair<Renderer, Material[]> pair in _savedMaterials)
        {
            if (pair.Key != null) pair.Key.materials = pair.Value;
        }
        foreach (KeyValuePair<Transform, int> pair in _savedLayers)
        {
            if (pair.Key != null) pair.Key.gameObject.layer = pair.Value;
        }
        _savedMaterials.Clear();
        _savedLayers.Clear();
    }

    /// <summary>
    /// World bounds of go and its children, from the renderers (and the colliders when
    /// withColliders). includeInactive also counts the inactive children. An empty hierarchy
    /// gives zero-size bounds at go's position.
    /// </summary>
    public static Bounds CalculateBoundingBox(GameObject go, bool includeInactive = false, bool withColliders = false)
    {
        if (go == null) return new Bounds(Vector3.zero, Vector3.zero);
        bool any = false;
        Bounds bounds = new Bounds(go.transform.position, Vector3.zero);
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(includeInactive))
        {
            if (!any) { bounds = r.bounds; any = true; }
            else bounds.Encapsulate(r.bounds);
        }
        if (withColliders)
        {
            foreach (Collider c in go.GetComponentsInChildren<Collider>(includeInactive))
            {
                if (!any) { bounds = c.bounds; any = true; }
                else bounds.Encapsulate(c.bounds);
            }
        }
        return bounds;
    }
}
