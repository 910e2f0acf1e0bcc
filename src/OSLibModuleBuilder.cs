/*
 * Builds one module from its catalogue node: type, part name ("@nom"), material slot
 * ("@subindex", -1 when absent), lightmap ("@lightmap"), then its colours, textures and materials
 * in document order.
 */
using OSLibStandards;

/// <summary>
/// Class <c>OSLibModuleBuilder</c> that build one OSLibModule of the Standard document.
/// </summary>
public class OSLibModuleBuilder : BaseLibBuilder<OSLibModule>
{
    protected string _marque;

    public OSLibModuleBuilder(XMLNode node, string marque) : base(node)
    {
        _marque = marque;
    }

    public override OSLibModule GetLibModel()
    {
        string type = _node.GetValue("@type");
        string name = _node.GetValue("@nom");
        int subIndex = OSLibBuilderUtils.GetInt(_node, "@subindex", -1);
        string lightmap = _node.GetValue("@lightmap");

        OSLibModule module = new OSLibModule(type, _marque, name, subIndex, lightmap);

        foreach (XMLNode colorNode in _node.GetNodeList("couleurs>0>couleur"))
        {
            module.AddColor(new OSLibColorBuilder(colorNode).GetLibModel());
        }

        foreach (XMLNode textureNode in _node.GetNodeList("textures>0>texture"))
        {
            module.AddTexture(new OSLibTextureBuilder(textureNode).GetLibModel());
        }

        foreach (XMLNode materialNode in _node.GetNodeList("materials>0>material"))
        {
            module.AddMaterial(new OSLibMaterialBuilder(materialNode).GetLibModel());
        }

        return module;
    }
}
