namespace Metis.Domain.Common.Language;

/// <summary>One condition of a display attribute, e.g. Name="ContextExists" Operator="Contains" Value="A,B".</summary>
public class Condition
{
    public string Name { get; set; }
    public string Operator { get; set; }
    public string Value { get; set; }
}
