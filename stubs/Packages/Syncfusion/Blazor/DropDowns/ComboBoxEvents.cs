// Stand-in for Syncfusion.Blazor.DropDowns.ComboBoxEvents<TValue, TItem> (Syncfusion.Blazor package): the event handlers of a combo box.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.DropDowns;

public class ComboBoxEvents<TValue, TItem> : ComponentBase
{
    [CascadingParameter] internal SfComboBox<TValue, TItem>? Parent { get; set; }

    /// <summary>Raised when the user picks an item or clears the box (not when Value changes from parameters).</summary>
    [Parameter] public EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }

    protected override void OnParametersSet()
    {
        if (Parent != null)
            Parent.Events = this;
    }
}
