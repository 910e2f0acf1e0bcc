public partial class FunctionConf_PergolaAutoFeet
{
    /// <summary>
    /// The data of an option set on one side of a bay (blind, glass, fanlight, trellis...).
    /// </summary>
    public interface IPergolaData
    {
    }
}
