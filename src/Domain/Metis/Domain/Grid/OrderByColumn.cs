namespace Metis.Domain.Grid;

public class OrderByColumn
{
    public string Key { get; set; } = "";
    /// <summary>asc/a or desc/d.</summary>
    public string Direction { get; set; } = "asc";
}
