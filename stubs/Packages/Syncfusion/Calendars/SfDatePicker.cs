// Stand-in for Syncfusion.Blazor.Calendars.SfDatePicker: a text box that reads and shows the date
// in Format, with a month popup of day buttons. The extra attributes go on the input.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Calendars;

public class SfDatePicker<TValue> : ComponentBase
{
    [Parameter] public string Format { get; set; } = "yyyy-MM-dd";
    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public System.Linq.Expressions.Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; } = new();

    internal DatePickerEvents<TValue>? Events { get; set; }

    private bool popupOpen;
    private DateOnly month = DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// Always "Month" in this stub, which has only a month grid; Syncfusion's picker reports the
    /// view it shows, such as Year or Decade.
    /// </summary>
    public string CurrentView() => "Month";

    public async Task ShowPopupAsync(EventArgs? args = null)
    {
        if (popupOpen)
            return;
        var popup = new PopupObjectArgs();
        if (Events != null)
            await Events.OnOpen.InvokeAsync(popup);
        if (!popup.Cancel)
        {
            popupOpen = true;
            month = AsDate(Value) ?? DateOnly.FromDateTime(DateTime.Today);
            StateHasChanged();
        }
    }

    public async Task HidePopupAsync(EventArgs? args = null)
    {
        if (!popupOpen)
            return;
        var popup = new PopupObjectArgs();
        if (Events != null)
            await Events.OnClose.InvokeAsync(popup);
        if (!popup.Cancel)
        {
            popupOpen = false;
            StateHasChanged();
        }
    }

    public Task FocusAsync() => input.FocusAsync().AsTask();

    private ElementReference input;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && Events != null)
            await Events.Created.InvokeAsync(null);
    }

    private static DateOnly? AsDate(TValue value) => value switch
    {
        DateOnly d => d,
        DateTime t => DateOnly.FromDateTime(t),
        _ => null
    };

    private static TValue FromDate(DateOnly? date)
    {
        if (date == null)
            return default!;
        var target = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        return target == typeof(DateTime) ? (TValue)(object)date.Value.ToDateTime(TimeOnly.MinValue) : (TValue)(object)date.Value;
    }

    /// <summary>The bound value first, then the ValueChange event, as the picker raises them.</summary>
    private async Task SetValue(DateOnly? date)
    {
        var previous = Value;
        Value = FromDate(date);
        await ValueChanged.InvokeAsync(Value);
        if (Events != null)
            await Events.ValueChange.InvokeAsync(new ChangedEventArgs<TValue> { Value = Value, PreviousValue = previous });
    }

    private async Task OnChange(ChangeEventArgs e)
    {
        var text = e.Value?.ToString() ?? "";
        if (text.Trim() == "")
            await SetValue(null);
        else if (DateOnly.TryParseExact(text.Trim(), Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) || DateOnly.TryParse(text, out d))
            await SetValue(d);
    }

    private async Task OnBlur(FocusEventArgs e)
    {
        if (Attributes.TryGetValue("onblur", out var handler) && handler is EventCallback<FocusEventArgs> callback)
            await callback.InvokeAsync(e);
        if (Events != null)
            await Events.Blur.InvokeAsync(new BlurEventArgs());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<SfDatePicker<TValue>>>(0);
        builder.AddAttribute(1, "Value", this);
        builder.AddAttribute(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", ChildContent);
        builder.CloseComponent();

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "e-input-group e-date-wrapper d-flex");
        builder.OpenElement(6, "input");
        builder.AddMultipleAttributes(7, Attributes.Where(a => a.Key != "onblur"));
        builder.AddAttribute(8, "type", "text");
        builder.AddAttribute(9, "value", AsDate(Value)?.ToString(Format, CultureInfo.InvariantCulture) ?? "");
        builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        builder.AddAttribute(11, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddElementReferenceCapture(12, r => input = r);
        builder.CloseElement();
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "btn btn-outline-secondary e-date-icon");
        builder.AddAttribute(16, "aria-label", "Open the calendar");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create(this, () => popupOpen ? HidePopupAsync() : ShowPopupAsync()));
        builder.AddMarkupContent(18, "<i class=\"fa-regular fa-calendar\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        if (popupOpen)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "e-datepicker e-popup card p-2");
            builder.AddAttribute(21, "role", "dialog");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "d-flex justify-content-between");
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "class", "btn btn-sm e-prev");
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create(this, () => month = month.AddMonths(-1)));
            builder.AddContent(28, "‹");
            builder.CloseElement();
            builder.AddContent(29, month.ToString("MMMM yyyy", CultureInfo.CurrentCulture));
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "button");
            builder.AddAttribute(32, "class", "btn btn-sm e-next");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create(this, () => month = month.AddMonths(1)));
            builder.AddContent(34, "›");
            builder.CloseElement();
            builder.CloseElement();
            // Every day of the month gets a button, with no Min or Max limit; Syncfusion's picker
            // disables days outside its Min and Max.
            var first = new DateOnly(month.Year, month.Month, 1);
            for (var day = first; day.Month == month.Month; day = day.AddDays(1))
            {
                var picked = day;
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "class", "btn btn-sm e-day" + (AsDate(Value) == picked ? " btn-primary" : ""));
                // Picking a day sets the value but leaves the popup open; Syncfusion's picker
                // closes its popup on a selection.
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create(this, () => SetValue(picked)));
                builder.AddContent(39, picked.Day);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
