namespace Metis.Domain.Common.Language;

/// <summary>An attribute of the display definition, with the conditions that decide it.</summary>
public class Attribute
{
    public string Key { get; set; } = "";
    public string Value { get; set; }
    public List<Condition> Conditions { get; set; } = new();
}
