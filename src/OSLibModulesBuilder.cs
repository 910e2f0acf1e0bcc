/*
 * Turns a catalogue node into one brand's module collection. It reads the brand attribute once,
 * builds each module child with OSLibModuleBuilder and appends the results in document order.
 */
using OSLibStandards;
using UnityEngine;

/// <summary>
/// Class <c>OSLibModulesBuilder</c> that build all OSModules from the Standard document.
/// </summary>
public class OSLibModulesBuilder : BaseLibBuilder<OSLibModules> {

    public OSLibModulesBuilder(XMLNode node) : base(node) {

    }

    /// <summary>
    /// Build all modules
    /// </summary>
    public override OSLibModules GetLibModel()
    {
        string marque = _node.GetValue("@marque");

        OSLibModules osModules = new OSLibModules(marque);

        //Module by standard
        foreach (var item in _node.GetNodeList("module"))
        {
            // Every module is given the brand read above, so all modules in the collection share
            // it.
            OSLibModule osModule = new OSLibModuleBuilder((XMLNode)item, marque).GetLibModel();
            osModules.AddStandard(osModule);
        }

        return osModules;
    }
}
