namespace Metis.Domain.Grid;

/// <summary>A sort of the grid's rows: the column key and "asc"/"a" or "desc"/"d".</summary>
public class OrderByColumn
{
    public string Key { get; set; }
    public string Direction { get; set; }
}
