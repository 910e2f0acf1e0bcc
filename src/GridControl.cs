/*
 * The ground grid shown while the scene is calibrated (3D side menu): ChangeGridVisibility shows
 * or hides it, and the grid follows the scene scale while shown.
 */
using UnityEngine;
using Zalnorel.Global;

public class GridControl : MonoBehaviour
{
    [SerializeField] private GameObject grid;

    private Vector3 _baseScale = Vector3.one;

    public bool IsVisible => grid != null && grid.activeSelf;

    private void Awake()
    {
        if (grid == null) grid = gameObject;
        _baseScale = grid.transform.localScale;
    }

    public void ChangeGridVisibility(bool visible)
    {
        if (grid == null) return;
        if (grid == gameObject)
        {
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) r.enabled = visible;
            _visible = visible;
        }
        else
        {
            grid.SetActive(visible);
        }
        if (visible) FitToScene();
    }

    private bool _visible;

    private void LateUpdate()
    {
        if ((grid == gameObject && _visible) || (grid != gameObject && IsVisible)) FitToScene();
    }

    private void FitToScene()
    {
        float scale = PC.objSceneControl != null ? PC.objSceneControl.CurrentScale : 1f;
        grid.transform.localScale = _baseScale * scale;
    }
}
