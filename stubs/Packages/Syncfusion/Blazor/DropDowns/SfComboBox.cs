// Stand-in for Syncfusion.Blazor.DropDowns.SfComboBox<TValue, TItem> (Syncfusion.Blazor package): a plain <select>
// listing the DataSource items by their Text field; picking an item sets Value to the item's Value field.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.DropDowns;

public class SfComboBox<TValue, TItem> : ComponentBase, IComboBoxFields
{
    [Parameter] public IEnumerable<TItem>? DataSource { get; set; }
    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public string Placeholder { get; set; } = "";
    /// <summary>
    /// PopupHeight is accepted but never read here, since a native select has no popup to size,
    /// whereas Syncfusion's SfComboBox uses it as the height of its drop-down popup.
    /// </summary>
    [Parameter] public string PopupHeight { get; set; } = "";
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? HtmlAttributes { get; set; }

    internal ComboBoxEvents<TValue, TItem>? Events { get; set; }
    private string textField = "";
    private string valueField = "";

    void IComboBoxFields.SetFields(string text, string value)
    {
        if (text == textField && value == valueField)
            return;
        textField = text;
        valueField = value;
        StateHasChanged();
    }

    private static object? Field(TItem item, string name) =>
        item == null || name == "" ? item : typeof(TItem).GetProperty(name)?.GetValue(item);

    private List<TItem> Items => DataSource?.ToList() ?? new();

    private async Task OnChange(ChangeEventArgs e)
    {
        var index = int.TryParse(e.Value?.ToString(), out var i) ? i : -1;
        var item = index >= 0 && index < Items.Count ? Items[index] : default;
        var value = item == null ? default! : (TValue)Field(item, valueField)!;
        Value = value;
        await ValueChanged.InvokeAsync(value);
        if (Events != null)
            await Events.ValueChange.InvokeAsync(new ChangeEventArgs<TValue, TItem> { Value = value, ItemData = item });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<SfComboBox<TValue, TItem>>>(0);
        builder.AddAttribute(1, "Value", this);
        builder.AddAttribute(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", ChildContent);
        builder.CloseComponent();

        var items = Items;
        var selected = items.FindIndex(item => Equals(Field(item, valueField), Value));
        // The list is a native select, so the user can only pick a listed item, unlike
        // Syncfusion's SfComboBox, whose editable input also takes text typed into it.
        builder.OpenElement(4, "select");
        builder.AddAttribute(5, "class", "form-control e-combobox");
        builder.AddMultipleAttributes(6, HtmlAttributes);
        builder.AddAttribute(7, "aria-label", Placeholder);
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        builder.OpenElement(9, "option");
        builder.AddAttribute(10, "value", "");
        builder.AddAttribute(11, "selected", selected < 0 && IsEmpty(Value));
        builder.AddContent(12, Placeholder);
        builder.CloseElement();
        if (selected < 0 && !IsEmpty(Value))
        {
            // A value that matches no item shows as its own text.
            builder.OpenElement(13, "option");
            builder.AddAttribute(14, "value", "custom");
            builder.AddAttribute(15, "selected", true);
            builder.AddContent(16, Value?.ToString());
            builder.CloseElement();
        }
        for (var i = 0; i < items.Count; i++)
        {
            builder.OpenElement(17, "option");
            builder.AddAttribute(18, "value", i.ToString());
            builder.AddAttribute(19, "selected", i == selected);
            builder.AddContent(20, Field(items[i], textField)?.ToString());
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private static bool IsEmpty(TValue value) => value == null || Equals(value, default(TValue)) || value is string { Length: 0 };
}
