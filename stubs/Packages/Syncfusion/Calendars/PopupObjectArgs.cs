// Stand-in for Syncfusion.Blazor.Calendars (date picker): the popup event's arguments.
namespace Syncfusion.Blazor.Calendars;

public class PopupObjectArgs
{
    /// <summary>Set to keep the popup in its state (open when it is closing).</summary>
    public bool Cancel { get; set; }
}
