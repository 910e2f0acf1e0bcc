namespace RentaRa.Managers
{
    /// <summary>
    /// Icon shown on a menu button (library root categories, configuration buttons). A library's top
    /// category names its icon in the "@icon" attribute of its catalogue node.
    /// </summary>
    public enum LibIconLabel
    {
        Default,
        Designer,
        Function,
        Replacer,
        Lamp,
        Settings,
        Client,
        Paint,
        Pool,
        Pergola,
        Shelter,
        Equipment,
        HardScape
    }
}
