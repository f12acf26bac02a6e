/*
 * Binds a Syncfusion date picker to a DatePickerControl and stores the chosen date in ValueString
 * as invariant yyyy-MM-dd text. On init it takes the default or context value and builds an aria
 * label. After the first render it registers a .NET reference with JavaScript, so script can call
 * OpenCalendar and SetVal. IsFocusOut gates popup closing: CloseHandler cancels closes until a
 * blur or ValidateDateTime sets it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using Syncfusion.Blazor.Calendars;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;

namespace SharedUI.Shared.Methods.Controls;

public partial class MMDatePickerControl : MMBaseControl
{
    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; }

    private string _ariaLabel;
    private string _ariaDescribedBy;

    private string _format = "yyyy-MM-dd";

    private bool yearsViewVisited = false;
    private bool monthsViewVisited = false;

    private DateOnly? SelectedDate { get; set; }

    SfDatePicker<DateOnly?> DatePicker;
    private DatePickerControl Control { get; set; }

    public bool IsFocusOut;
    public bool IsPopupOpen = false;

    public DotNetObjectReference<MMDatePickerControl> RefControl;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // The direct cast throws InvalidCastException if BControl is another control type.
        Control = (DatePickerControl)BControl;
        _ariaDescribedBy = Control?.DisplayName + "-error";
        GetDateFormat();
        // The default value is used only when ValueString is not useful per IsUseful;
        // LoadContextValue, awaited below, can still overwrite SelectedDate with the context
        // item's value.
        if (Control != null && !Control.ValueString.IsUseful())
        {
            SelectedDate = GetValidNullableDateTime(Control?.DefaultValue);
        }

        // GetDateFormat has already run, so the label states the culture's display format, for
        // example ending ", date format: dd-MM-yyyy." under es-MX.
        _ariaLabel = $"{Control?.DisplayName} " +
                     $"{(Control?.Required ?? false ? Localizer["required"] : string.Empty)}" +
                     $", date format: {_format}.";
        await LoadContextValue();
        // A control the model reports as observing another control starts unloaded;
        // LoadControlValueAsync sets Loaded to true after the base load.
        Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
    }

    protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
    {
        await base.LoadControlValueAsync(triggerValue, isSearch);
        Control.Loaded = true;
    }

    protected override Task LoadContextValue()
    {
        if (Control?.ControlValue != null)
        {
            // A context item value replaces ValueString and is parsed into SelectedDate; text that
            // fails to parse leaves SelectedDate null.
            if (Control?.ControlValue.item != null)
            {
                Control.ValueString = Control.ControlValue.item.value;
                SelectedDate = GetValidNullableDateTime(Control?.ValueString);
            }
        }

        return Task.CompletedTask;
    }

    public async Task OnKeyPress(KeyboardEventArgs e)
    {
        // Tab with the popup open clears IsFocusOut so the popup stays open, and passes the
        // visited-view flags to the script that reorders tab indexes.
        if (e.Code == "Tab" && IsPopupOpen)
        {
            HandleViews();
            IsFocusOut = false;
            await JS.SortTabindexDatePicker(Control.ClientId, true, monthsViewVisited, yearsViewVisited);
        }
    }

    private void HandleViews()
    {
        string currentView = DatePicker.CurrentView();
        // Only Decade and Month views change the flags; any other view keeps the previous values.
        if (currentView == "Decade")
        {
            yearsViewVisited = true;
            monthsViewVisited = false;
        }
        
        if (currentView == "Month")
        {
            yearsViewVisited = false;
            monthsViewVisited = true;
        }
    }
    public async Task CreatedHandler(object args)
    {
        await JS.BuildDatePickerAccessibility(Control.ClientId);
    }

    public async Task OpenHandler(PopupObjectArgs args)
    {
        IsPopupOpen = true;
    }

    public void CloseHandler(PopupObjectArgs args)
    {
        // Closing is refused unless a blur or ValidateDateTime has set IsFocusOut; IsPopupOpen
        // drops to false only on an allowed close.
        if (!IsFocusOut)
        {
            args.Cancel = true;
        }
        else
        {
            IsPopupOpen = false;
        }
    }

    public void BlurHandler()
    {
        IsFocusOut = true;
    }

    private void ValidateDateTime()
    {
        // IsFocusOut is set before hiding so CloseHandler allows this close. The value is kept
        // as yyyy-MM-dd whatever the culture shows.
        Control.ValueString = SelectedDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        ControlChange();
        IsFocusOut = true;
        DatePicker.HidePopupAsync(null);
    }

    protected DateOnly? GetValidNullableDateTime(object value)
    {
        DateOnly? date = null;
        // A DateOnly is taken as is; anything else becomes text through OrEmpty and is parsed with
        // the current culture, and failed parsing returns null.
        if (value is DateOnly)
        {
            date = (DateOnly)value;
        }
        else if (DateOnly.TryParse(value.OrEmpty(), out var d))
        {
            date = d;
        }

        return date;
    }

    private string GetDateFormat()
    {
        _format = "yyyy-MM-dd";
        if (CultureInfo.CurrentUICulture.Name.Equals("es-MX", StringComparison.InvariantCultureIgnoreCase))
        {
            // Only es-MX switches the display format, for example 2024-03-05 becomes 05-03-2024.
            // The aria label states this format; the hint text still states yyyy-MM-dd.
            _format = "dd-MM-yyyy";
        }

        return _format;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Created once on the first render and disposed in Dispose; JavaScript uses it to call
            // OpenCalendar and SetVal.
            RefControl = DotNetObjectReference.Create<MMDatePickerControl>(this);

            await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
            await InitValidation();
            await base.OnAfterRenderAsync(firstRender);
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        RefControl?.Dispose();
    }
    
    [JSInvokable("OpenCalendar")]
    public async Task OpenCalendar()
    {
        await DatePicker.ShowPopupAsync(null);
        await DatePicker.FocusAsync();
    }

    [JSInvokable("SetVal")]
    public override async Task SetVal(object value)
    {
        // The picker's date is parsed before the base SetVal runs, so an unparseable value clears
        // the shown date.
        SelectedDate = GetValidNullableDateTime(value);
        await base.SetVal(value);
    }

}
