// Stand-in for Syncfusion.Blazor.DropDowns.ComboBoxFieldSettings (Syncfusion.Blazor package): names the item properties a combo box shows and returns.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.DropDowns;

public class ComboBoxFieldSettings : ComponentBase
{
    [CascadingParameter] internal IComboBoxFields? Parent { get; set; }

    /// <summary>The name of the item property shown in the list.</summary>
    [Parameter] public string Text { get; set; } = "";

    /// <summary>The name of the item property that becomes the value.</summary>
    [Parameter] public string Value { get; set; } = "";

    protected override void OnParametersSet() => Parent?.SetFields(Text, Value);
}

/// <summary>The combo box side of ComboBoxFieldSettings.</summary>
internal interface IComboBoxFields
{
    void SetFields(string text, string value);
}
