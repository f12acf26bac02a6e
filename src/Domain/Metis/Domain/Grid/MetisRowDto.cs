namespace Metis.Domain.Grid;

/// <summary>A row of a grid: one cell per column.</summary>
public class MetisRowDto
{
    public int Oid { get; set; }
    public List<CeldValue> Attributes { get; set; } = new();
    public List<string> Messages { get; set; } = new();
    public bool AddedAsNew { get; set; }
    public bool IsDirty { get; set; }

    public void Undirty() => IsDirty = false;
}
