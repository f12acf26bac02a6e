namespace Metis.Domain.Grid;

/// <summary>A cell: the stored value and the value being edited.</summary>
public class CeldValue
{
    public string Key { get; set; } = "";
    public string Value { get; set; }
    public object EditedValue { get; set; }
}
