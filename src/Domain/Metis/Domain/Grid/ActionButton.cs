namespace Metis.Domain.Grid;

/// <summary>A button of a grid (global or per row); with a DisplayKey it opens that method.</summary>
public class ActionButton
{
    public int Oid { get; set; }
    public string Identity { get; set; } = "";
    public string XPath { get; set; } = "";
    public string DisplayKey { get; set; }
    public string Name { get; set; } = "";
}
