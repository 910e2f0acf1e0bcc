/*
 * Builds a colour entry: "@id", "@type", "@thumbnail", the colour in "@R/@G/@B/@A" (0-255), and
 * when "@type2" is given a second colour in "@R2/@G2/@B2/@A2" (the first colour when absent).
 */
using OSLibStandards;

public class OSLibColorBuilder : BaseLibBuilder<OSLibColor>
{
    public OSLibColorBuilder(XMLNode node) : base(node)
    {
    }

    public override OSLibColor GetLibModel()
    {
        int id = OSLibBuilderUtils.GetInt(_node, "@id", 0);
        string type = _node.GetValue("@type");
        string type2 = _node.GetValue("@type2");
        string thumbnail = _node.GetValue("@thumbnail");

        UnityEngine.Color color = OSLibBuilderUtils.GetColor(_node, "");
        UnityEngine.Color color2 = _node.GetValue("@R2").Length > 0 ? OSLibBuilderUtils.GetColor(_node, "2") : color;

        OSLibColor libColor = new OSLibColor(id, color, color2, type, type2, thumbnail);
        OSLibBuilderUtils.FillLanguages(libColor, _node);

        return libColor;
    }
}
