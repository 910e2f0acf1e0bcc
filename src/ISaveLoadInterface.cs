/// <summary>
/// A part of the 2D mode whose state goes into the DP project file. SaveLoadDataController collects
/// every implementer under it: Save copies the state into DataContainer before the file is written,
/// Load applies DataContainer's values after the file was read, Clear resets to a new project.
/// </summary>
public interface ISaveLoadInterface
{
    void Save();
    void Load();
    void Clear();
}
