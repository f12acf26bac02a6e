namespace Metis.Domain.Common.Language;

/// <summary>A step of a wizard: its method (Key), its attributes and its saved values.</summary>
public class Step : Parameter
{
    public string Name { get; set; } = "";
    public Metadata Metadata { get; set; } = new();
    public List<Attribute> Attributes { get; set; } = new();

    public void SetMetadataValue(string key, object value) => (Metadata ??= new()).GetOrAddControl(key).Value = value?.ToString();

    public string GetAttributeValue(string key, string defaultValue = null) => Attributes.FirstOrDefault(a => a.Key == key)?.Value ?? defaultValue;
}
