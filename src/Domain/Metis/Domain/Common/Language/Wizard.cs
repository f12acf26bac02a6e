using System.Text.Json.Serialization;
using System.Xml.XPath;

namespace Metis.Domain.Common.Language;

/// <summary>
/// A multi-step method: its steps (each a method by display key), its parameters (e.g.
/// "description"), attributes (e.g. "Version") and metadata ("CurrentIndex", "stepKey").
/// </summary>
public class Wizard : Parameter
{
    public List<Step> Steps { get; set; } = new();

    /// <summary>The document the step conditions are evaluated on; rebuilt by ResetXmlManager.</summary>
    [JsonIgnore]
    public XmlManager XmlManager { get; set; } = new();

    /// <summary>Compiles every step condition; an invalid one throws InvalidOperationException.</summary>
    public void CheckXpathSyntax()
    {
        foreach (var step in Steps)
        {
            var condition = step.GetAttributeValue(Step.ConditionAttribute);
            if (string.IsNullOrWhiteSpace(condition))
                continue;
            try
            {
                XPathExpression.Compile(condition);
            }
            catch (XPathException e)
            {
                throw new InvalidOperationException($"The condition of the step '{step.Key}' is not a valid XPath expression: {condition}", e);
            }
        }
    }

    /// <summary>The steps, in order, whose condition holds on the current document.</summary>
    public IEnumerable<Step> GetVisibleSteps()
    {
        if (XmlManager == null || XmlManager.IsEmpty)
            ResetXmlManager();
        return Steps.Where(step =>
        {
            var condition = step.GetAttributeValue(Step.ConditionAttribute);
            return string.IsNullOrWhiteSpace(condition) || XmlManager.Evaluate(condition);
        }).ToList();
    }

    /// <summary>Rewrites the document from the wizard as it is now, metadata included.</summary>
    public void ResetXmlManager()
    {
        XmlManager = new XmlManager(DisplayInfoManager.Write(this, "Wizard"));
    }

    /// <summary>Gives the wizard and every step a metadata container.</summary>
    public void PreloadMetadata()
    {
        Metadata ??= new Metadata();
        foreach (var step in Steps)
            step.Metadata ??= new Metadata();
using System.Xml.Linq;

namespace Metis.Domain.Common.Language;

/// <summary>A multi-step method: its steps and the state kept while it runs.</summary>
public class Wizard : Parameter
{
    public List<Step> Steps { get; set; } = new();
    public Metadata Metadata { get; set; } = new();
    public XmlManager XmlManager { get; set; } = new();

    /// <summary>Makes sure the wizard and every step have metadata.</summary>
    public void PreloadMetadata()
    {
        Metadata ??= new();
        foreach (var step in Steps)
            step.Metadata ??= new();
    }

    public void SetMetadataValue(string key, object value) => (Metadata ??= new()).GetOrAddControl(key).Value = value?.ToString();

    public IEnumerable<Step> GetVisibleSteps() => Steps;

    /// <summary>Writes the wizard with its metadata into XmlManager.Xml.</summary>
    public void ResetXmlManager()
    {
        static XElement Meta(Metadata m) => new("Metadata", (m?.Controls ?? new()).Select(c => new XElement("Control", new XAttribute("Key", c.Key), c.Value ?? "")));
        var xml = new XElement("Wizard", new XAttribute("Key", Key ?? ""), Meta(Metadata),
            Steps.Select(s => new XElement("Step", new XAttribute("Key", s.Key ?? ""), new XAttribute("Name", s.Name ?? ""), Meta(s.Metadata))));
        (XmlManager ??= new()).Xml = xml.ToString(SaveOptions.DisableFormatting);
    }
}
