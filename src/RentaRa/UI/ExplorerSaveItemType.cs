namespace RentaRa.UI
{
    /// <summary>
    /// Mode of the project browser: load a montage, save one, or save a custom pool.
    /// </summary>
    public enum ExplorerSaveItemType
    {
        Load,
        Save,
        CustomPoolSave
    }
}
