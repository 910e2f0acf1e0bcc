/// <summary>
/// Lighting mode of the montage. The day/night button cycles through the first three; a "force" value
/// applies its plain mode whatever the current one (a library photo's configuration).
/// </summary>
public enum DayNightModeEnum
{
    /// <summary>Daylight: the objects' lights are off.</summary>
    Day,
    /// <summary>The photo stays in daylight, the objects' lights are on.</summary>
    ModelsNightOnly,
    /// <summary>Night: the sun is off and the objects' lights are on.</summary>
    Night,
    ForceDay,
    ForceNight
}
