namespace RentaRa.Mode2d.CustomAssets
{
    /// <summary>
    /// Home of the listeners shared by the DP2 custom assets (compass, pool footprint), which import
    /// it with `using static`. None of them calls a member of it at present, so it holds none.
    /// </summary>
    public static class CustomAssetListenersHandler
    {
    }
}
