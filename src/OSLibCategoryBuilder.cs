/*
 * Builds a category and, recursively, its sub-categories ("categorie") and objects ("objet"):
 * "@id", "@brand_id", "@primary" and "@icon" (menu icon of a top category).
 */
using OSLibStandards;

public class OSLibCategoryBuilder : BaseLibBuilder<OSLibCategory>
{
    /// <summary>
    /// Category one level up, or null for a top category; each object's brand check walks up
    /// through these parents.
    /// </summary>
    protected OSLibCategory _parent;
    /// <summary>
    /// Handed down to every object builder, whose empty modules copy entries from this library's
    /// standard module sets.
    /// </summary>
    protected OSLib _library;

    public OSLibCategoryBuilder(XMLNode node, OSLibCategory parent, OSLib library) : base(node)
    {
        _parent = parent;
        _library = library;
    }

    public override OSLibCategory GetLibModel()
    {
        // A missing or unreadable "@id" or "@brand_id" becomes 0; a brand id of 0 leaves the brand
        // decision to a category further up.
        OSLibCategory category = new OSLibCategory(
            OSLibBuilderUtils.GetInt(_node, "@id", 0),
            _parent,
            OSLibBuilderUtils.GetBool(_node, "@primary"),
            OSLibBuilderUtils.GetInt(_node, "@brand_id", 0),
            _node.GetValue("@icon"));

        OSLibBuilderUtils.FillLanguages(category, _node);

        foreach (XMLNode childNode in _node.GetNodeList("categorie"))
        {
            // The category being built becomes the parent of its children, so each recursive call
            // links its subtree back to it.
            category.AddChildCategory(new OSLibCategoryBuilder(childNode, category, _library).GetLibModel());
        }

        foreach (XMLNode objectNode in _node.GetNodeList("objet"))
        {
            category.AddObject(new OSLibObjectBuilder(objectNode, _library, category).GetLibModel());
        }

        return category;
    }
}
