namespace Metis.Domain.Common.Language;

/// <summary>
/// An attribute of a display definition element: a plain XML attribute (Key="Version" Value="1.0"),
/// or an &lt;Attribute Key=".." Value=".."&gt; element with &lt;Condition&gt; children.
/// </summary>
public class Attribute
{
    public string Key { get; set; }
    public string Value { get; set; }
    public List<Condition> Conditions { get; set; } = new();
}
