// Stand-in for Syncfusion.Blazor.Calendars: the events of the enclosing SfDatePicker.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.Calendars;

public class DatePickerEvents<TValue> : ComponentBase
{
    [CascadingParameter] public SfDatePicker<TValue> Parent { get; set; } = default!;
    /// <summary>
    /// Only five events exist in this stub; Syncfusion's DatePickerEvents also has others, such as
    /// Focus, Selected and Navigated.
    /// </summary>
    [Parameter] public EventCallback<ChangedEventArgs<TValue>> ValueChange { get; set; }
    [Parameter] public EventCallback<object> Created { get; set; }
    [Parameter] public EventCallback<PopupObjectArgs> OnOpen { get; set; }
    [Parameter] public EventCallback<PopupObjectArgs> OnClose { get; set; }
    [Parameter] public EventCallback<BlurEventArgs> Blur { get; set; }

    protected override void OnInitialized() => Parent.Events = this;
}
