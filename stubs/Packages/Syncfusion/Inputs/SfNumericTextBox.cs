// Stand-in for Syncfusion.Blazor.Inputs.SfNumericTextBox: a number box kept within Min and Max,
// stepped by the Up and Down arrows, with the literal suffix of Format (e.g. '%') after it.
// The extra attributes go on the input.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Inputs;

public class SfNumericTextBox<TValue> : ComponentBase
{
    [Parameter] public string Format { get; set; } = "";
    [Parameter] public TValue Max { get; set; } = default!;
    [Parameter] public TValue Min { get; set; } = default!;
    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public System.Linq.Expressions.Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; } = new();

    internal NumericTextBoxEvents<TValue>? Events { get; set; }

    private static double? AsDouble(TValue value) => value == null ? null : Convert.ToDouble(value, CultureInfo.InvariantCulture);

    private static TValue FromDouble(double? value)
    {
        if (value == null)
            return default!;
        var target = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        return (TValue)Convert.ChangeType(value.Value, target, CultureInfo.InvariantCulture);
    }

    /// <summary>The bound value first, then the ValueChange event, as the box raises them.</summary>
    private async Task SetValue(double? number)
    {
        if (number != null)
        {
            if (AsDouble(Min) is double min && number < min) number = min;
            if (AsDouble(Max) is double max && number > max) number = max;
        }
        var previous = Value;
        Value = FromDouble(number);
        await ValueChanged.InvokeAsync(Value);
        if (Events != null)
            await Events.ValueChange.InvokeAsync(new ChangeEventArgs<TValue> { Value = Value, PreviousValue = previous });
    }

    private async Task OnChange(ChangeEventArgs e)
    {
        var text = e.Value?.ToString()?.Trim() ?? "";
        if (text == "")
            await SetValue(null);
        else if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var d))
            await SetValue(d);
        else
            StateHasChanged();
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "ArrowUp" || e.Key == "ArrowDown")
            await SetValue((AsDouble(Value) ?? 0) + (e.Key == "ArrowUp" ? 1 : -1));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<SfNumericTextBox<TValue>>>(0);
        builder.AddAttribute(1, "Value", this);
        builder.AddAttribute(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", ChildContent);
        builder.CloseComponent();

        var suffix = Format.Contains('\'') ? Format[(Format.IndexOf('\'') + 1)..].TrimEnd('\'') : "";
        // No spin buttons are drawn; Syncfusion's box shows them unless ShowSpinButton is false.
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "e-input-group e-numeric d-flex align-items-center");
        builder.OpenElement(6, "input");
        builder.AddMultipleAttributes(7, Attributes);
        builder.AddAttribute(8, "type", "text");
        builder.AddAttribute(9, "inputmode", "decimal");
        builder.AddAttribute(10, "aria-valuemin", AsDouble(Min));
        builder.AddAttribute(11, "aria-valuemax", AsDouble(Max));
        builder.AddAttribute(12, "aria-valuenow", AsDouble(Value));
        // The number is shown in plain current-culture form, and Format supplies only the suffix;
        // Syncfusion formats the shown value by Format while the box is not focused.
        builder.AddAttribute(13, "value", AsDouble(Value)?.ToString(CultureInfo.CurrentCulture) ?? "");
        builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        builder.AddAttribute(15, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.CloseElement();
        if (suffix != "")
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "e-numeric-suffix ml-1");
            builder.AddContent(18, suffix);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
