/*
 * Converts between a method's display XML and the Wizard model. LoadXml parses the text, takes the
 * first Wizard element and passes it to Read, which fills one Parameter from an element and
 * recurses for Parameter and Step children. Write walks a model the opposite way, one element per
 * parameter, and Wizard.ResetXmlManager uses it to rebuild the document that step conditions run
 * on. A manager only wraps the wizard it read, and its Wizard property throws when the XML had
 * none.
 */
using System.Xml;
using System.Xml.Linq;

namespace Metis.Domain.Common.Language;

/// <summary>
/// Reads a method's display XML (its XmlConfig) into the language model, and writes the model back
/// as XML. Elements: &lt;Wizard&gt; (anywhere in the document) with &lt;Step&gt;, &lt;Parameter&gt;,
/// &lt;Attribute&gt; (with &lt;Condition&gt;) and &lt;Metadata&gt;&lt;Control Key Value/&gt;&lt;/Metadata&gt;.
/// The XML attributes Key, Name and Value fill those properties; any other XML attribute is an Attribute.
/// </summary>
public class DisplayInfoManager : IDisplayInfoManager
{
    private readonly Wizard wizard;

    private DisplayInfoManager(Wizard wizard) { this.wizard = wizard; }

    public Wizard Wizard => wizard ?? throw new InvalidOperationException("The display definition has no Wizard.");

    /// <summary>Parses the XML; malformed XML throws InvalidOperationException.</summary>
    public static DisplayInfoManager LoadXml(string xml)
    {
        XDocument document;
        try
        {
            // A null string parses as empty text, which throws XmlException and is reported as
            // malformed.
            document = XDocument.Parse(xml ?? "");
        }
        catch (XmlException e)
        {
            throw new InvalidOperationException("The display definition is not valid XML: " + e.Message, e);
        }
        // This matches the root itself or the first un-namespaced Wizard below it in document
        // order; without one, the manager holds null.
        var element = document.Root.DescendantsAndSelf("Wizard").FirstOrDefault();
        return new DisplayInfoManager(element == null ? null : Read(new Wizard(), element));
    }

    private static T Read<T>(T parameter, XElement element) where T : Parameter
    {
        // XmlConfig keeps the element's own XML, children included, on one line.
        parameter.XmlConfig = element.ToString(SaveOptions.DisableFormatting);
        foreach (var attribute in element.Attributes())
        {
            switch (attribute.Name.LocalName)
            {
                case "Key": parameter.Key = attribute.Value; break;
                case "Name": parameter.Name = attribute.Value; break;
                case "Value": parameter.Value = attribute.Value; break;
                // Any other XML attribute, for example Version="1.0", becomes an Attribute with
                // that key and value and no conditions.
                default: parameter.Attributes.Add(new Attribute { Key = attribute.Name.LocalName, Value = attribute.Value }); break;
            }
        }
        // Text becomes the value only when there is no Value attribute and no child elements:
        // <Parameter Key="description">Hi</Parameter> gets Value "Hi".
        if (parameter.Value == null && !element.HasElements && element.Value.Trim().Length > 0)
            parameter.Value = element.Value.Trim();

        // Child elements with any other name are skipped.
        foreach (var child in element.Elements())
        {
            switch (child.Name.LocalName)
            {
                case "Parameter":
                    parameter.Parameters.Add(Read(new Parameter(), child));
                    break;
                case "Attribute":
                    parameter.Attributes.Add(new Attribute
                    {
                        Key = (string)child.Attribute("Key"),
                        Value = (string)child.Attribute("Value"),
                        Conditions = child.Elements("Condition").Select(c => new Condition
                        {
                            Name = (string)c.Attribute("Name"),
                            Operator = (string)c.Attribute("Operator"),
                            Value = (string)c.Attribute("Value")
                        }).ToList()
                    });
                    break;
                case "Metadata":
                    // Several Metadata elements merge into one container, with their controls
                    // appended in order.
                    parameter.Metadata ??= new Metadata();
                    foreach (var control in child.Elements("Control"))
                        parameter.Metadata.Controls.Add(new Parameter { Key = (string)control.Attribute("Key"), Value = (string)control.Attribute("Value") });
                    break;
                // Step elements count only under a Wizard; elsewhere they are skipped like unknown
                // names.
                case "Step" when parameter is Wizard owner:
                    owner.Steps.Add(Read(new Step(), child));
                    break;
            }
        }
        return parameter;
    }

    /// <summary>The element for a parameter as it is now (the form LoadXml reads).</summary>
    public static XElement Write(Parameter parameter, string name)
    {
        var element = new XElement(name);
        // Null properties are left out, so reading the element back leaves them null.
        if (parameter.Key != null) element.SetAttributeValue("Key", parameter.Key);
        if (parameter.Name != null) element.SetAttributeValue("Name", parameter.Name);
        if (parameter.Value != null) element.SetAttributeValue("Value", parameter.Value);
        foreach (var attribute in parameter.Attributes ?? new())
        {
            // Conditioned attributes become Attribute elements. Others become XML attributes: a
            // null key is skipped, a null value is written as empty, and a repeated key keeps the
            // last value.
            if (attribute.Conditions?.Count > 0)
                element.Add(new XElement("Attribute", new XAttribute("Key", attribute.Key ?? ""), attribute.Value == null ? null : new XAttribute("Value", attribute.Value),
                    attribute.Conditions.Select(c => new XElement("Condition",
                        new XAttribute("Name", c.Name ?? ""), new XAttribute("Operator", c.Operator ?? ""), new XAttribute("Value", c.Value ?? "")))));
            else if (attribute.Key != null)
                element.SetAttributeValue(attribute.Key, attribute.Value ?? "");
        }
        foreach (var child in parameter.Parameters ?? new())
            element.Add(Write(child, "Parameter"));
        if (parameter.Metadata != null)
            element.Add(new XElement("Metadata", parameter.Metadata.Controls.Select(c =>
                new XElement("Control", new XAttribute("Key", c.Key ?? ""), c.Value == null ? null : new XAttribute("Value", c.Value)))));
        // Steps are written only for a Wizard, after its parameters and metadata; Read does not
        // depend on child order.
        if (parameter is Wizard wizard)
            foreach (var step in wizard.Steps ?? new())
                element.Add(Write(step, "Step"));
        return element;
    }
}
