// Stand-in for Syncfusion.Blazor.Inputs: the events of the enclosing SfNumericTextBox.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.Inputs;

public class NumericTextBoxEvents<TValue> : ComponentBase
{
    [CascadingParameter] public SfNumericTextBox<TValue> Parent { get; set; } = default!;
    [Parameter] public EventCallback<ChangeEventArgs<TValue>> ValueChange { get; set; }

    protected override void OnInitialized() => Parent.Events = this;
}
