/*
 * Builds a material entry: "@id", "@id2" (-1 when absent), "@type", "@type2", the materials
 * "@fichier" and "@fichier2" in the asset bundle, "@thumbnail" and the tiling "@scale".
 */
using OSLibStandards;

public class OSLibMaterialBuilder : BaseLibBuilder<OSLibMaterial>
{
    public OSLibMaterialBuilder(XMLNode node) : base(node)
    {
    }

    public override OSLibMaterial GetLibModel()
    {
        OSLibMaterial material = new OSLibMaterial(
            OSLibBuilderUtils.GetInt(_node, "@id", 0),
            OSLibBuilderUtils.GetInt(_node, "@id2", -1),
            _node.GetValue("@type"),
            _node.GetValue("@type2"),
            _node.GetValue("@fichier"),
            _node.GetValue("@fichier2"),
            _node.GetValue("@thumbnail"));

        material.SetScale(OSLibBuilderUtils.GetFloat(_node, "@scale", 1f));
        OSLibBuilderUtils.FillLanguages(material, _node);

        return material;
    }
}
