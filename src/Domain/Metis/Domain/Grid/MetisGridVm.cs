namespace Metis.Domain.Grid;

/// <summary>The rows and columns of a grid field.</summary>
public class MetisGridVm
{
    public List<MetisColumn> Columns { get; set; } = new();
    public List<MetisRowDto> Rows { get; set; } = new();
    public List<OrderByColumn> OrderByColumns { get; set; } = new();
    public List<ActionButton> GlobalActions { get; set; } = new();
    public bool IsRecoveryGrid { get; set; }

    /// <summary>Fills each row's Messages with the checks its cells break.</summary>
    public void ValidateRows()
    {
        foreach (var row in Rows)
        {
            row.Messages = new List<string>();
            foreach (var column in Columns.Where(c => c.Required))
            {
                var cell = row.Attributes.FirstOrDefault(a => a.Key == column.Key);
                if (string.IsNullOrWhiteSpace(cell?.EditedValue?.ToString() ?? cell?.Value))
                    row.Messages.Add($"{column.Name} is required.");
            }
        }
    }
}
