/*
 * Turns an XML document into the XMLNode tree read by XMLNode.GetNode/GetValue/GetNodeList. Each
 * element becomes an XMLNode holding its attributes under "@name", its own text under "_text" and
 * its tag under "_name"; child elements are stored under their tag in an XMLNodeList, in document
 * order. The returned root node holds the document element the same way, so "settings>0" reaches
 * a <settings> root.
 */
using System.IO;
using System.Text;
using System.Xml;

public class XMLParser
{
    public XMLNode Parse(string content)
    {
        XMLNode rootNode = new XMLNode();
        rootNode["_text"] = "";

        if (string.IsNullOrEmpty(content))
        {
            return rootNode;
        }

        XmlReaderSettings settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Ignore,
            IgnoreComments = true,
            IgnoreProcessingInstructions = true,
            XmlResolver = null
        };

        XmlDocument document = new XmlDocument();
        document.XmlResolver = null;
        // A byte-order mark left at the start of the string would stop the reader.
        using (XmlReader reader = XmlReader.Create(new StringReader(content.TrimStart('\uFEFF')), settings))
        {
            document.Load(reader);
        }

        if (document.DocumentElement != null)
        {
            AddChild(rootNode, ConvertElement(document.DocumentElement), document.DocumentElement.Name);
        }

        return rootNode;
    }

    private static XMLNode ConvertElement(XmlElement element)
    {
        XMLNode node = new XMLNode();
        node["_name"] = element.Name;

        foreach (XmlAttribute attribute in element.Attributes)
        {
            node["@" + attribute.Name] = attribute.Value;
        }

        StringBuilder text = new StringBuilder();
        foreach (XmlNode child in element.ChildNodes)
        {
            switch (child.NodeType)
            {
                case XmlNodeType.Element:
                    AddChild(node, ConvertElement((XmlElement)child), child.Name);
                    break;

                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                case XmlNodeType.SignificantWhitespace:
                    text.Append(child.Value);
                    break;
            }
        }

        node["_text"] = text.ToString().Trim();
        return node;
    }

    private static void AddChild(XMLNode parent, XMLNode child, string name)
    {
        XMLNodeList list = parent[name] as XMLNodeList;
        if (list == null)
        {
            list = new XMLNodeList();
            parent[name] = list;
        }

        list.Push(child);
    }
}
