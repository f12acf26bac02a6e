// Stand-in for Syncfusion.Blazor.DropDowns.SfDropDownList (package not available here): a native
// <select> over DataSource, with an optional Contains filter box, that binds Value and raises the
// ValueChange of a DropDownListEvents child of the same <TValue, TItem>.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.DropDowns;

public class SfDropDownList<TValue, TItem> : ComponentBase, IDropDownFields
{
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public FilterType FilterType { get; set; }
    [Parameter] public Dictionary<string, object> HtmlAttributes { get; set; }
    /// <summary>
    /// Ignored in this stub, which has no popup; Syncfusion sizes its popup by it.
    /// </summary>
    [Parameter] public string PopupHeight { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public IEnumerable<TItem> DataSource { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string CssClass { get; set; }
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    internal EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }
    internal string TextField { get; set; } = "Text";
    internal string ValueField { get; set; } = "Value";
    /// <summary>
    /// Never rendered here, so options show the TextField value as plain text, whereas Syncfusion
    /// renders each item through its ItemTemplate.
    /// </summary>
    internal RenderFragment<TItem> ItemTemplate { get; set; }
    private string filter = "";

    public void SetFields(string text, string value)
    {
        TextField = text ?? TextField;
        ValueField = value ?? ValueField;
    }

    private string Field(TItem item, string name) => Convert.ToString(item?.GetType().GetProperty(name)?.GetValue(item), CultureInfo.InvariantCulture);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<SfDropDownList<TValue, TItem>>>(0);
        builder.AddAttribute(1, "Value", this);
        builder.AddAttribute(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", ChildContent);
        builder.CloseComponent();

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", ("e-ddl e-input-group " + CssClass).Trim());
        if (AllowFiltering && Enabled)
        {
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "type", "search");
            builder.AddAttribute(8, "class", "e-ddl-filter");
            builder.AddAttribute(9, "aria-label", "Filter");
            builder.AddAttribute(10, "placeholder", "Filter");
            builder.AddAttribute(11, "value", filter);
            builder.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => filter = e.Value?.ToString() ?? ""));
            builder.CloseElement();
        }
        builder.OpenElement(13, "select");
        builder.AddMultipleAttributes(14, HtmlAttributes);
        if (!Enabled)
            builder.AddAttribute(15, "disabled", true);
        builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPick));
        var current = Convert.ToString(Value, CultureInfo.InvariantCulture) ?? "";
        builder.OpenElement(17, "option");
        builder.AddAttribute(18, "value", "");
        builder.AddContent(19, Placeholder);
        builder.CloseElement();
        foreach (var item in DataSource ?? Enumerable.Empty<TItem>())
        {
            var text = Field(item, TextField) ?? "";
            var value = Field(item, ValueField) ?? "";
            var selected = string.Equals(value, current, StringComparison.OrdinalIgnoreCase);
            // While the filter box has text, any FilterType other than Contains hides every
            // unselected item; Syncfusion also matches by StartsWith and EndsWith.
            if (!selected && filter != "" && (FilterType != FilterType.Contains || !text.Contains(filter, StringComparison.OrdinalIgnoreCase)))
                continue;
            builder.OpenElement(20, "option");
            builder.AddAttribute(21, "value", value);
            builder.AddAttribute(22, "selected", selected);
            builder.AddContent(23, text);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task OnPick(ChangeEventArgs e)
    {
        var picked = e.Value?.ToString() ?? "";
        var item = (DataSource ?? Enumerable.Empty<TItem>()).FirstOrDefault(i => Field(i, ValueField) == picked);
        TValue value = default;
        if (item != null)
        {
            var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
            value = (TValue)Convert.ChangeType(picked, type, CultureInfo.InvariantCulture);
        }
        Value = value;
        await ValueChanged.InvokeAsync(value);
        await ValueChange.InvokeAsync(new ChangeEventArgs<TValue, TItem> { Value = value, ItemData = item });
    }
}
