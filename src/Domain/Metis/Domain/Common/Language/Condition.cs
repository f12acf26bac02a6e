namespace Metis.Domain.Common.Language;

public class Condition
{
    public string Name { get; set; } = "";
    public string Operator { get; set; } = "";
    public string Value { get; set; } = "";
}
