/*
 * Builds a texture entry: "@id", "@type", "@type2", the files "@fichier" and "@fichier2" in the
 * asset bundle, the tiling "@scale" (1 when absent) and "@thumbnail".
 */
using OSLibStandards;

public class OSLibTextureBuilder : BaseLibBuilder<OSLibTexture>
{
    public OSLibTextureBuilder(XMLNode node) : base(node)
    {
    }

    public override OSLibTexture GetLibModel()
    {
        OSLibTexture texture = new OSLibTexture(
            OSLibBuilderUtils.GetInt(_node, "@id", 0),
            _node.GetValue("@type"),
            _node.GetValue("@type2"),
            _node.GetValue("@fichier"),
            _node.GetValue("@fichier2"),
            OSLibBuilderUtils.GetFloat(_node, "@scale", 1f),
            _node.GetValue("@thumbnail"));

        OSLibBuilderUtils.FillLanguages(texture, _node);

        return texture;
    }
}
