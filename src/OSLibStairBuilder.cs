/*
 * Builds one stair from its catalogue node. It reads the id, type, brand and thumbnail file as
 * attributes and fills the multilingual names before returning the stair.
 */
using OSLibStandards;
using UnityEngine;

/// <summary>
/// Class <c>OSLibStairBuilder</c> that build OSLibStair of the Standard document.
/// </summary>
public class OSLibStairBuilder : BaseLibBuilder<OSLibStair>
{
    public OSLibStairBuilder(XMLNode node) : base(node)
    {

    }

    /// <summary>
    /// Build stair model
    /// </summary>
    public override OSLibStair GetLibModel()
    {
        // The TryParse result is ignored, so a missing or non-numeric id becomes 0 without error.
        int.TryParse(_node.GetValue("@id"), out int id);
        string type = _node.GetValue("@type");
        string marque = _node.GetValue("@marque");
        string thumbnailPath = _node.GetValue("thumbnail>0>@fichier");

        OSLibStair osStair = new OSLibStair(id, type, marque, thumbnailPath);

        OSLibBuilderUtils.FillLanguages(osStair, _node);

        return osStair;
    }
}
