namespace Metis.Domain.Common.Controls;

/// <summary>A tree of items to tick; its value is the keys of the ticked items, comma-separated.</summary>
public class TreeControl : InputControlBase
{
    /// <summary>How many levels the tree opens to (0: no limit).</summary>
    public int MaxLevel { get; set; }
}
