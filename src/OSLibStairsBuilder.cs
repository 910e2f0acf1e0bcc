/*
 * Builds a stair group from its catalogue node. It reads the group's id and dependance and fills
 * its names, then builds each objet child with OSLibStairBuilder and adds it in document order.
 */
using OSLibStandards;
using UnityEngine;

/// <summary>
/// Class <c>OSLibStairsBuilder</c> that build OSStairs of the Standard document.
/// </summary>
public class OSLibStairsBuilder : BaseLibBuilder<OSLibStairs>
{
    public OSLibStairsBuilder(XMLNode node) : base(node)
    {

    }

    /// <summary>
    /// Build stairs
    /// </summary>
    public override OSLibStairs GetLibModel()
    {
        int.TryParse(_node.GetValue("@id"), out int id);
        // As with id, an absent or unparsable dependance silently becomes 0.
        int.TryParse(_node.GetValue("@dependance"), out int dependance);

        OSLibStairs osStairs = new OSLibStairs(id, dependance);

        OSLibBuilderUtils.FillLanguages(osStairs, _node);

        foreach (var item in _node.GetNodeList("objet"))
        {
            OSLibStair osStair = new OSLibStairBuilder((XMLNode)item).GetLibModel();
            osStairs.AddStair(osStair);
        }

        return osStairs;
    }
}
