// Stand-in for Syncfusion.Blazor.DropDowns.ChangeEventArgs<TValue, TItem> (Syncfusion.Blazor package): what a drop-down reports when its value changes.
namespace Syncfusion.Blazor.DropDowns;

public class ChangeEventArgs<TValue, TItem>
{
    /// <summary>The new value.</summary>
    public TValue Value { get; set; } = default!;

    /// <summary>The chosen item; null when the box was cleared.</summary>
    public TItem? ItemData { get; set; }
}
