namespace Metis.Domain.Common.Language;

/// <summary>A keyed element of a display definition (a view section, a wizard step, ...), with its value and its own XML.</summary>
public class Parameter
{
    public string Key { get; set; } = "";
    public string Value { get; set; } = "";
    public string XmlConfig { get; set; } = "";
}
