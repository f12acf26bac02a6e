// Stand-in for Syncfusion.Blazor.Inputs (numeric box): the value-change event's arguments.
namespace Syncfusion.Blazor.Inputs;

public class ChangeEventArgs<TValue>
{
    public TValue Value { get; set; } = default!;
    public TValue PreviousValue { get; set; } = default!;
}
