// Stand-in for Syncfusion.Blazor.Calendars (date picker): the value-change event's arguments.
namespace Syncfusion.Blazor.Calendars;

public class ChangedEventArgs<TValue>
{
    public TValue Value { get; set; } = default!;
    public TValue PreviousValue { get; set; } = default!;
}
