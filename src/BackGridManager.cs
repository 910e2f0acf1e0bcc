/*
 * The grid drawn behind the start screen: shown in menu mode (no photo yet), hidden under the
 * photo in montage mode.
 */
using UnityEngine;

public class BackGridManager : MonoBehaviour
{
    [SerializeField] private GameObject grid;

    public bool IsMenuMode { get; private set; }

    public void SetMenuMode() => SetMode(true);

    public void SetMontageMode() => SetMode(false);

    private void SetMode(bool menu)
    {
        IsMenuMode = menu;
        if (grid != null) grid.SetActive(menu);
    }
}
