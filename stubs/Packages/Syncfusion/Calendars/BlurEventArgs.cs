// Stand-in for Syncfusion.Blazor.Calendars (date picker): the blur event's arguments.
namespace Syncfusion.Blazor.Calendars;

public class BlurEventArgs
{
}
