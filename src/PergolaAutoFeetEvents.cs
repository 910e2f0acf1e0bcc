using System;

/// <summary>
/// Events shared by the pergola designer and every pergola and its options.
/// </summary>
public static class PergolaAutoFeetEvents
{
    public static event Action<bool> bladesDirChange;

    public static event Action<DayNightModeEnum> nightModeChange;

    public static event Action<bool> rebuild;

    public static void FireBladesDirChange(bool b)
    {
        if (bladesDirChange != null)
            bladesDirChange(b);
    }

    public static void FireNightModeChange(bool night)
    {
        if (nightModeChange != null)
            nightModeChange(night ? DayNightModeEnum.Night : DayNightModeEnum.Day);
    }

    public static void FireRebuild(bool reset)
    {
        if (rebuild != null)
            rebuild(reset);
    }
}
