using System;
using UnityEngine;

/// <summary>
/// Application-wide events: day/night mode, object scale, window resizing, GUI lock around dialog
/// boxes, and one-shot callbacks on the next object cloned, swapped or deleted. A Launch... call
/// returns true when a subscriber was there to take the object.
/// </summary>
public static class UsefullEvents
{
    public static event Action<DayNightModeEnum> NightMode;
    public static event Action ScaleChange;
    public static event Action OnResizingWindow;
    public static event Action OnResizeWindowEnd;
    public static event Action<bool> LockGuiDialogBox;

    public static event Action<GameObject> OnCloneObjectCB;
    public static event Action<GameObject> OnSwapObjectCB;
    public static event Action<bool> OnDeleteObjectCB;

    public static void FireNightMode(DayNightModeEnum mode)
    {
        NightMode?.Invoke(mode);
    }

    public static void FireNightMode(bool night)
    {
        FireNightMode(night ? DayNightModeEnum.Night : DayNightModeEnum.Day);
    }

    public static void FireScaleChange()
    {
        ScaleChange?.Invoke();
    }

    /// <summary>Raised while the window is being resized (for the source of resize notifications).</summary>
    public static void FireResizingWindow()
    {
        OnResizingWindow?.Invoke();
    }

    /// <summary>Raised once a window resize is over (for the source of resize notifications).</summary>
    public static void FireResizeWindowEnd()
    {
        OnResizeWindowEnd?.Invoke();
    }

    public static void FireLockGuiDialogBox(bool locked)
    {
        LockGuiDialogBox?.Invoke(locked);
    }

    public static bool IsOnCloneObjectCB()
    {
        return OnCloneObjectCB != null;
    }

    public static bool LaunchOnCloneObjectCB(GameObject clone)
    {
        Action<GameObject> callback = OnCloneObjectCB;
        if (callback == null)
            return false;

        callback(clone);
        return true;
    }

    public static bool IsOnSwapObjectCB()
    {
        return OnSwapObjectCB != null;
    }

    public static bool LaunchOnSwapObjectCB(GameObject newObject)
    {
        Action<GameObject> callback = OnSwapObjectCB;
        if (callback == null)
            return false;

        callback(newObject);
        return true;
    }

    /// <summary>Raised by the object deletion once the selected object is gone.</summary>
    public static bool LaunchOnDeleteObjectCB(bool deleted)
    {
        Action<bool> callback = OnDeleteObjectCB;
        if (callback == null)
            return false;

        callback(deleted);
        return true;
    }
}
