/*
 * Renders a text input for a decimal number and keeps two forms of its value on the NumericControl
 * taken from BControl: ValueDecimalStr, the raw text being edited, and ValueString, the text
 * shown. Typing writes the raw text into both, focus swaps the shown text back to the raw form,
 * and change or blur reformats the shown text, validates, notifies and passes on to the base
 * change handling. A private copy of the last handled raw text lets a repeat of the previous
 * change, such as a blur right after a change, stop early. After the first render the component
 * registers itself with JavaScript, which can then read and write the value through GetVal and
 * SetVal.
 */
using Blazored.LocalStorage;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Common.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMNumericControl : MMBaseControl
    {
        [Inject]
        private IJSRuntime js { get; set; } = null!;
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null!;
        private NumericControl? Control { get; set; }

        /// <summary>
        /// Created on first render and handed to JavaScript so script can call GetVal and SetVal;
        /// released in Dispose.
        /// </summary>
        public DotNetObjectReference<MMNumericControl>? RefControl;
        /// <summary>
        /// Raw text of the value last passed through ControlChange; it starts as the initial
        /// ValueDecimalStr, and ControlChange compares against it to skip a repeat.
        /// </summary>
        private string? _handledValue;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            Control = (NumericControl)BControl;
            _handledValue = Control.ValueDecimalStr;
            // A missing or non-positive digit count falls back to the system setting, or to 2 when
            // that is also not positive.
            if (!(Control.DecimalDigits > 0)) Control.DecimalDigits = State.SystemInfo.DecimalDigits > 0 ? State.SystemInfo.DecimalDigits : 2;
            // A control that observes another control starts as not loaded; LoadControlValueAsync
            // marks it loaded once its value has been fetched.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }

        protected override Task LoadContextValue()
        {
            base.LoadContextValue();
            if (Control?.ControlValue != null)
            {
                if (Control?.ControlValue.item != null)
                {
                    // The stored item value becomes both the shown and the raw text before
                    // formatting, so later editing starts from the stored text.
                    Control.ValueString = Control?.ControlValue.item.value;
                    Control.ValueDecimalStr = Control.ValueString;
                    Control.SetFormattedValue();
                }
            }
            return Task.CompletedTask;
        }

        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }

        protected override void ControlChange()
        {
            if (Control == null) return;
            // Formatted form of the raw text, compared with the shown text below.
            var strValue = StrToValidNumeric();
            // Nothing happens when the shown text already matches the normalized form of the value
            // last handled, so a value that is already formatted is not notified or saved again.
            if (Control.ValueString == strValue && Control.ValueDecimalStr == _handledValue)
            {
                return;
            }
            else
            {
                // The shown text becomes the raw value and the handled value before ValueString is
                // replaced by its formatted form, so these assignments must stay in this order.
                Control.ValueDecimalStr = Control.ValueString;
                _handledValue = Control.ValueDecimalStr;
                Control.IsValid();
                Control.ValueString = Control.GetFormattedStringValue();
                Control.NotifyValueChanged();
                base.ControlChange();
            }
        }

        protected override void OnBlur(FocusEventArgs args)
        {
            if (Control == null) return;
            // A bare "0.0" is turned into plain zero in all three value fields.
            if (Control.ValueString != null) if (Control.ValueString.Equals("0.0"))
                {
                    Control.ValueString = "0";
                    Control.ValueDecimalStr = "0";
                    Control.ValueDecimal = 0;
                }
            // Text that is not a decimal resets the value to zero without calling ControlChange,
            // so no validation or notification runs; parsable text goes through ControlChange,
            // which stops early if onchange already handled the same value.
            if (!decimal.TryParse(Control?.ValueString.OrEmpty(), out _))
            {
                Control.ValueString = "0";
                Control.ValueDecimalStr = "0";
                Control.ValueDecimal = 0;
            }
            else ControlChange();
        }

        /// <summary>
        /// Builds the formatted form of the editing value to compare against the displayed text.
        /// Unparsable input counts as 0. The value is rounded to the control's decimal digits, as
        /// the shown text rounds it, before formatting, so 12.345 with 2 digits gives "12.35".
        /// </summary>
        private string StrToValidNumeric()
        {
            if (Control == null) return "0";
            decimal digitDecimal;
            try
            {
                // Convert.ToDecimal parses with the current culture; a null string gives 0, and
                // text it cannot parse throws and is caught below as 0.
                digitDecimal = Convert.ToDecimal(Control.ValueDecimalStr);
            }
            catch
            {
                digitDecimal = 0;
            }
            digitDecimal = Math.Round(digitDecimal, Control.DecimalDigits, MidpointRounding.AwayFromZero);
            // The N format adds the current culture's group separators, so 1234.5 with 2 digits
            // gives "1,234.50" under an English culture.
            string validNumeric = digitDecimal.ToString("N" + Control.DecimalDigits);
            return validNumeric;
        }

        private void OnInput(ChangeEventArgs e)
        {
            if (Control == null) return;
            // Each keystroke sets both the shown and the raw text to what was typed, so nothing is
            // formatted while typing.
            Control.ValueString = e.Value.ToString();
            Control.ValueDecimalStr = Control.ValueString;
        }

        private void OnFocus()
        {
            if (Control == null) return;
            // On focus the shown text returns to the raw, unformatted text so the plain number is
            // edited.
            Control.ValueString = Control.ValueDecimalStr;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);
                // Registers this component under the control's client id and prefix; it runs only
                // on the first render.
                await JS.DotNetHelperAddControl(RefControl, Control.ClientId, Control.GetPrefix());
                await InitValidation();
                await base.OnAfterRenderAsync(firstRender);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Releases the reference that was handed to JavaScript.
            RefControl?.Dispose();
        }

        protected override async Task ControlValueChanged(object sender, ControlValueEventArg e)
        {
            await base.ControlValueChanged(sender, e);
        }

        [JSInvokable("GetVal")]
        public override object GetVal()
        {
            if (Control != null)
            {
                return Control.GetStrongValueByType(0M);
            }
            else
            {
                // With no control the result is the double 0.0.
                return 0.0;
            }
        }

        [JSInvokable("SetVal")]
        public override async Task SetVal(object value)
        {
            await base.SetVal(value);
            // The incoming value becomes the raw text and is then formatted for display;
            // StateHasChanged is needed because a call from script is not a UI event that Blazor
            // re-renders after.
            Control.ValueDecimalStr = value.OrEmpty();
            Control.SetFormattedValue();

            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Base content renders first; with no control only a loading placeholder is shown.
            base.BuildRenderTree(builder);
            if (Control != null)
            {
                builder.OpenElement(0, "div");

                builder.OpenElement(1, "div");
                // The editable input and the read-only view are both rendered and toggled with
                // d-none, so IsReadOnly decides which one is visible.
                builder.AddAttribute(2, "class", IsReadOnly() ? "d-none" : "");
                builder.OpenComponent<MMControlContainer>(3);
                builder.AddAttribute(4, "InputControl", (InputControlBase)Control);
                builder.AddAttribute(5, "IsLoading", Control.IsLoading);
                builder.AddAttribute(6, "MethodControl", new RenderFragment(inputBuilder =>
                {
                    inputBuilder.OpenElement(7, "input");
                    inputBuilder.AddAttribute(8, "id", Control.ClientId);
                    inputBuilder.AddAttribute(9, "value", Control.ValueString);
                    inputBuilder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
                    inputBuilder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ControlChange));
                    inputBuilder.AddAttribute(12, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocus));
                    inputBuilder.AddAttribute(13, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                    inputBuilder.AddAttribute(14, "class", "form-control form-control-lg mm-input " + (Control.IsLoading ? "d-none" : ""));
                    // A text input lets the formatted value, with group separators, be displayed.
                    inputBuilder.AddAttribute(15, "type", "text");
                    inputBuilder.AddAttribute(16, "min", Control?.MinValue);
                    inputBuilder.AddAttribute(17, "max", Control?.MaxValue);
                    // Points at the hint element only when the control has hint text.
                    inputBuilder.AddAttribute(18, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
                    inputBuilder.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(19, "\r\n\r\n        ");

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "id", Control.ClientId + "-m-readonly");
                builder.AddAttribute(22, "class", IsReadOnly() ? "" : "d-none");
                builder.OpenComponent<AttributeManagement>(23);
                builder.AddAttribute(24, "Control", (InputControlBase)Control);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<MMControlLoading>(25);
                builder.CloseComponent();
            }
        }
    }
}
