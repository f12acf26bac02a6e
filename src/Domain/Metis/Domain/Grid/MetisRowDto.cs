namespace Metis.Domain.Grid;

/// <summary>A grid row: the node that holds it and one cell per column.</summary>
public class MetisRowDto
{
    public int Oid { get; set; }
    public string Identity { get; set; }
    /// <summary>The method that shows the row (grids of kind "Method").</summary>
    public string DisplayKey { get; set; }
    public List<CeldValue> Attributes { get; set; } = new();
    public List<string> Messages { get; set; } = new();
    public bool AddedAsNew { get; set; }
    public bool EditMode { get; set; }

    public bool Dirty => Attributes?.Any(a => a.Dirty) == true;
    public bool Valid => Attributes?.All(a => a.Valid) != false;

    /// <summary>Marks every cell clean: the row holds its stored values.</summary>
    public void Undirty() => Attributes?.ForEach(a => a.Dirty = false);
}
