using System.Xml.Linq;
using System.Xml.XPath;

namespace Metis.Domain.Common.Language;

/// <summary>The wizard written as an XML document (definition plus metadata), on which step conditions are evaluated.</summary>
public class XmlManager
{
    private XDocument document;

    public string Xml { get; private set; } = "";

    public XmlManager() { }

    public XmlManager(XElement root)
    {
        document = new XDocument(root);
        Xml = root.ToString(SaveOptions.DisableFormatting);
    }

    public bool IsEmpty => document == null;

    /// <summary>The XPath boolean() of the expression on this document.</summary>
    public bool Evaluate(string xpath)
    {
        var result = document.CreateNavigator().Evaluate(xpath);
        return result switch
        {
            bool b => b,
            double d => d != 0 && !double.IsNaN(d),
            string s => s.Length > 0,
            XPathNodeIterator nodes => nodes.MoveNext(),
            _ => false
        };
    }
}
