namespace Metis.Domain.Grid;

/// <summary>
/// The rows of a multiple (grid) field with their columns, sort and actions. Local storage
/// reaches it as BrabeniaGridVm: one type.
/// </summary>
public class MetisGridVm
{
    public List<MetisColumn> Columns { get; set; } = new();
    public List<MetisRowDto> Rows { get; set; } = new();
    public List<OrderByColumn> OrderByColumns { get; set; } = new();
    public List<ActionButton> GlobalActions { get; set; } = new();
    public List<ActionButton> RowActions { get; set; } = new();
    /// <summary>Every row is editable at once, with no Edit button.</summary>
    public bool IsOnlineEdit { get; set; }
    /// <summary>Set on the copy kept in local storage: its cells resume from EditedValue.</summary>
    public bool IsRecoveryGrid { get; set; }

    /// <summary>Fills each row's Messages with its cells' validation messages.</summary>
    public void ValidateRows()
    {
        foreach (var row in Rows ?? new())
        {
            row.Messages = row.Attributes?.Where(a => !a.Valid && !string.IsNullOrEmpty(a.ValidationMessage))
                .Select(a => $"{Columns?.FirstOrDefault(c => c.Key == a.Key)?.Name ?? a.Key}: {a.ValidationMessage}").ToList() ?? new();
        }
    }
}
