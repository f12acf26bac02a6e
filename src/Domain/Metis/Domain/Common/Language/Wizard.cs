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
