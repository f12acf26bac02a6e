using System.Globalization;

namespace Metis.Domain.Common.Language;

/// <summary>
/// An element of a display definition: its key, name and value, its other attributes, its child
/// parameters and its metadata. Step and Wizard derive from it.
/// </summary>
public class Parameter
{
    public string Key { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }

    /// <summary>The element as it was read from the definition.</summary>
    public string XmlConfig { get; set; }

    public List<Attribute> Attributes { get; set; } = new();
    public List<Parameter> Parameters { get; set; } = new();
    public Metadata Metadata { get; set; }

    public string GetAttributeValue(string name, string defaultValue = null)
    {
        var attribute = Attributes?.Find(a => string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase));
        return attribute?.Value ?? defaultValue;
    }

    /// <summary>The value of the child parameter with this key, or null when there is none.</summary>
    public string GetParameterValue(string name)
    {
        var parameter = Parameters?.Find(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
        return string.IsNullOrEmpty(parameter?.Value) ? null : parameter.Value;
    }

    /// <summary>Adds or updates the metadata control with this key; numbers are written invariantly.</summary>
    public void SetMetadataValue(string key, object value)
    {
        Metadata ??= new Metadata();
        Metadata.GetOrAddControl(key).Value = Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
