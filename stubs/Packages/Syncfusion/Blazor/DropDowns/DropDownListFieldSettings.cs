// Stand-in for Syncfusion.Blazor.DropDowns.DropDownListFieldSettings: names the item properties
// the enclosing drop-down shows (Text) and binds (Value).
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.DropDowns;

public class DropDownListFieldSettings : ComponentBase
{
    [CascadingParameter] private IDropDownFields Parent { get; set; }
    [Parameter] public string Text { get; set; }
    [Parameter] public string Value { get; set; }

    protected override void OnParametersSet() => Parent?.SetFields(Text, Value);
}

/// <summary>A drop-down that takes its field names from a DropDownListFieldSettings child.</summary>
public interface IDropDownFields
{
    void SetFields(string text, string value);
}
