namespace Metis.Domain.Common.Controls;

/// <summary>A grid of rows ("Grid") or of method cards ("Method").</summary>
public class MultipleControl : InputControlBase
{
    public string GridKind { get; set; } = "Grid";
    public bool SilentReload { get; set; }
    public string Width { get; set; }
}
