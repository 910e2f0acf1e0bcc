/*
 * Builds a whole library from the root element of its catalogue document: "@id", "@nom",
 * "@version" (bundle version), "@versionOneShot", then the standard module sets
 * ("modules", one per brand), the top categories ("objets") and the stair accessories
 * ("accessoires>0>categorie"). The asset bundle path is where the catalogue was found.
 */
using OSLibStandards;

public class OSLibBuilder : BaseLibBuilder<OSLib>
{
    protected string _assetBundlePath;

    public OSLibBuilder(XMLNode node, string assetBundlePath) : base(node)
    {
        _assetBundlePath = assetBundlePath;
    }

    public override OSLib GetLibModel()
    {
        OSLib library = new OSLib(
            OSLibBuilderUtils.GetInt(_node, "@id", 0),
            _node.GetValue("@version"),
            _node.GetValue("@versionOneShot"),
            _node.GetValue("@nom"),
            _assetBundlePath);

        // Modules first: the objects take their entries from these standard sets.
        foreach (XMLNode modulesNode in _node.GetNodeList("modules"))
        {
            library.AddModule(new OSLibModulesBuilder(modulesNode).GetLibModel());
        }

        foreach (XMLNode categoryNode in _node.GetNodeList("objets"))
        {
            library.AddCategory(new OSLibCategoryBuilder(categoryNode, null, library).GetLibModel());
        }

        foreach (XMLNode stairsNode in _node.GetNodeList("accessoires>0>categorie"))
        {
            library.AddStairs(new OSLibStairsBuilder(stairsNode).GetLibModel());
        }

        return library;
    }
}
