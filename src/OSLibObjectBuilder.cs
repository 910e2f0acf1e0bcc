/*
 * Builds one object of a category: "@id", "@type", "@marque", "@mode2d", "thumbnail>0>@fichier",
 * the model ("model>0": "@fichier", optional "@position", "@orientation", "@scale") and its modules
 * ("modules>0>module"). A module that lists no colour, texture or material of its own takes them
 * from the library's standard modules of the object's brand: the standard module of the same type,
 * else the entries of the type in the standard module named after the object type.
 */
using System.Collections.Generic;
using OSLibStandards;

public class OSLibObjectBuilder : BaseLibBuilder<OSLibObject>
{
    protected OSLib _library;
    protected OSLibCategory _category;

    public OSLibObjectBuilder(XMLNode node, OSLib library, OSLibCategory category) : base(node)
    {
        _library = library;
        _category = category;
    }

    public override OSLibObject GetLibModel()
    {
        int id = OSLibBuilderUtils.GetInt(_node, "@id", -1);
        string type = _node.GetValue("@type");
        string marque = _node.GetValue("@marque");
        bool mode2d = OSLibBuilderUtils.GetBool(_node, "@mode2d");
        string thumbnail = _node.GetValue("thumbnail>0>@fichier");

        OSLibModel model = BuildModel(_node.GetNode("model>0"));

        OSLibModules modules = new OSLibModules(marque);
        foreach (XMLNode moduleNode in _node.GetNodeList("modules>0>module"))
        {
            OSLibModule module = new OSLibModuleBuilder(moduleNode, marque).GetLibModel();
            if (module.GetColorsList().Count == 0 && module.GetTexturesList().Count == 0 && module.GetMaterialsList().Count == 0)
            {
                FillFromStandard(module, type, marque);
            }

            modules.AddStandard(module);
        }

        OSLibObject obj = new OSLibObject(id, type, marque, thumbnail, _library, model, modules, _category, mode2d);
        OSLibBuilderUtils.FillLanguages(obj, _node);

        return obj;
    }

    protected OSLibModel BuildModel(XMLNode modelNode)
    {
        if (modelNode == null)
        {
            return new OSLibModel("");
        }

        OSLibModel model = new OSLibModel(modelNode.GetValue("@fichier"));

        string position = modelNode.GetValue("@position");
        if (position.Length > 0)
        {
            model.SetPosition(OSLibBuilderUtils.GetVector(position));
        }

        string orientation = modelNode.GetValue("@orientation");
        if (orientation.Length > 0)
        {
            model.SetOrientation(OSLibBuilderUtils.GetQuaternion(orientation));
        }

        string scale = modelNode.GetValue("@scale");
        if (scale.Length > 0)
        {
            model.SetScale(OSLibBuilderUtils.GetVector(scale));
        }

        return model;
    }

    protected void FillFromStandard(OSLibModule module, string objectType, string marque)
    {
        OSLibModules standards = _library != null ? _library.FindModules(marque) : null;
        if (standards == null)
        {
            return;
        }

        OSLibModule sameType = standards.FindModule(module.GetModuleType());
        if (sameType != null)
        {
            module.AddEntriesFrom(sameType, null);
            return;
        }

        OSLibModule ofObjectType = standards.FindModule(objectType);
        if (ofObjectType != null)
        {
            module.AddEntriesFrom(ofObjectType, new List<string> { module.GetModuleType() });
        }
    }
}
