using Metis.Domain.Common.Definitions;

namespace Metis.Domain.Grid;

/// <summary>A grid column: its attribute key, header, data type, checks and catalogue.</summary>
public class MetisColumn
{
    public string Key { get; set; }
    public string KeyAlias { get; set; }
    public string Name { get; set; }
    public DataType DataType { get; set; }
    public bool Required { get; set; }
    /// <summary>The lower limit of a number, or the minimum length of a text.</summary>
    public string MinValue { get; set; }
    public string MaxValue { get; set; }
    public string MaxLength { get; set; }
    public string SortByDirection { get; set; }
    /// <summary>The values a drop-down cell offers; null for a free cell.</summary>
    public List<CatItem> Catalog { get; set; }
}
