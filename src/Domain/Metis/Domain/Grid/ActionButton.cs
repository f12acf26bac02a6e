namespace Metis.Domain.Grid;

/// <summary>
/// A grid action: a global action (an action with a DisplayKey opens that method for the node
/// Oid/Identity/XPath) or a row action (Key: edit, save, delete, up, down, ...).
/// </summary>
public class ActionButton
{
    public string Key { get; set; }
    public string Name { get; set; }
    public string Icon { get; set; }
    public int RowIndex { get; set; }
    public string DisplayKey { get; set; }
    public int Oid { get; set; }
    public string Identity { get; set; }
    public string XPath { get; set; }
}
