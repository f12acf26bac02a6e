// Stand-in for Syncfusion.Blazor.DropDowns.ChangeEventArgs: the picked value and item.
namespace Syncfusion.Blazor.DropDowns;

public class ChangeEventArgs<TValue, TItem>
{
    public TValue Value { get; set; }
    public TItem ItemData { get; set; }
}
