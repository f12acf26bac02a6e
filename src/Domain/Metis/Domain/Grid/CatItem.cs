namespace Metis.Domain.Grid;

/// <summary>One entry of a column's catalogue.</summary>
public class CatItem
{
    public string Key { get; set; }
    public string Text { get; set; }
    public string Value { get; set; }
}
