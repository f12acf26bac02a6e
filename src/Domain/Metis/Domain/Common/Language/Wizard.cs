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
    }
}
