namespace Metis.Domain.Common.Language;

/// <summary>
/// One step of a wizard. Its Key is the display key of the method that forms the step; its
/// "Condition" attribute, an XPath expression over the wizard document, decides whether it shows.
/// </summary>
public class Step : Parameter
{
    public const string ConditionAttribute = "Condition";
/// <summary>A step of a wizard: its method (Key), its attributes and its saved values.</summary>
public class Step : Parameter
{
    public string Name { get; set; } = "";
    public Metadata Metadata { get; set; } = new();
    public List<Attribute> Attributes { get; set; } = new();

    public void SetMetadataValue(string key, object value) => (Metadata ??= new()).GetOrAddControl(key).Value = value?.ToString();

    public string GetAttributeValue(string key, string defaultValue = null) => Attributes.FirstOrDefault(a => a.Key == key)?.Value ?? defaultValue;
}
