// Stand-in for Syncfusion.Blazor.DropDowns.DropDownListTemplates: accepts the item template
// (a native <select> shows item text only).
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.DropDowns;

public class DropDownListTemplates<TItem> : ComponentBase
{
    [Parameter] public RenderFragment<TItem> ItemTemplate { get; set; }
}
