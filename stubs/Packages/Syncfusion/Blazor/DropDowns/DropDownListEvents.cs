// Stand-in for Syncfusion.Blazor.DropDowns.DropDownListEvents: hands its ValueChange to the
// enclosing SfDropDownList of the same <TValue, TItem> (any other parent does not see it).
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.DropDowns;

public class DropDownListEvents<TValue, TItem> : ComponentBase
{
    [CascadingParameter] private SfDropDownList<TValue, TItem> Parent { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }

    protected override void OnParametersSet()
    {
        if (Parent != null)
            Parent.ValueChange = ValueChange;
    }
}
