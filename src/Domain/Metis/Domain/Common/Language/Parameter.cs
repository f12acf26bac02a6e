namespace Metis.Domain.Common.Language;

/// <summary>A named value of the display definition.</summary>
public class Parameter
{
    public string Key { get; set; } = "";
    public string Value { get; set; }
    public string XmlConfig { get; set; }
}
