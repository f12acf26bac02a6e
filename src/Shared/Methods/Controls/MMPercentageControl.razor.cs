/*
 * Shows a percentage in a spin box from 0 to 100 while the stored and saved value is a fraction,
 * so a stored 0.25 is shown and edited as 25. The Value property holds the percent shown in the
 * box; stored items, default values and values from ControlValueChanged arrive as fractions and
 * pass through ToPercent, and ControlChange divides by 100 on a clone before autosaving. Edits
 * flow from the box's two-way binding into Value, then ValueChangeHandler copies it into
 * ValueString and calls ControlChange. After the first render the component registers with
 * JavaScript for GetVal and SetVal.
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
using System;
using AnyClone;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMPercentageControl : MMBaseControl , IDisposable
    {
        /// <summary>
        /// Id of the error element that describes the box when the control has no hint text.
        /// </summary>
        private string _ariaDescribedBy = string.Empty;
        /// <summary>
        /// Percent bound to the numeric box, which limits entry to 0 through 100; null until
        /// something sets it.
        /// </summary>
        private double? Value { get; set; }
        /// <summary>
        /// Accessible label for the box, built in OnInitializedAsync.
        /// </summary>
        private string label = string.Empty;
        private string instructions = string.Empty;
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null!;
        private PercentageControl? Control { get; set; }
        
        protected string MinValue { get; set; }
        /// <summary>
        /// Created on first render and handed to JavaScript so script can call GetVal and SetVal;
        /// released in Dispose.
        /// </summary>
        public DotNetObjectReference<MMPercentageControl> RefControl = null!;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            Control = (PercentageControl)BControl;
            _ariaDescribedBy = $"{Control?.DisplayName}-error";
            instructions = (string)Localizer[" Up arrow - Increments the value with a predefined step. Down arrow - Decrements the value with a predefined step."];
            // The label joins the display name, a localized required marker only for required
            // controls, and the keyboard instructions, with nothing placed between them.
            label = $"{Control?.DisplayName}{(Control?.Required ?? false ? (string)Localizer["(required)"] : "")}{instructions}";
            // A default value (a fraction, shown in percent) takes precedence over an existing
            // ValueString as the starting numeric value. LoadContextValue runs next and may
            // overwrite both.
            if (Control?.DefaultValue != null && double.TryParse(Control.DefaultValue.ToString(), out double defaultValue)) Value = ToPercent(defaultValue);
            else if (Control?.ValueString != null && double.TryParse(Control.ValueString.ToString(), out double value)) Value = value;
            // LoadContextValue runs after the default and ValueString above, so a stored value
            // wins over both.
            LoadContextValue();
            // A control that observes another control starts as not loaded; LoadControlValueAsync
            // marks it loaded once its value has been fetched.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }

        protected override Task LoadContextValue()
        {
            if (Control?.ControlValue?.item != null)
            {
                if (Control?.ControlValue.item != null)
                {
                    if (string.IsNullOrEmpty(Control?.ControlValue.item.value))
                    {
                        // An empty stored value shows "0" in ValueString but leaves Value, and so
                        // the box, as it was.
                        Control.ValueString = "0";
                    }
                    else
                    {
                        // Text that does not parse as a double leaves Value and ValueString
                        // unchanged.
                        if (double.TryParse(Control?.ControlValue.item.value, out double val))
                        {
                            Value = ToPercent(val);
                            // For example, a stored "0.25" gives Value 25 and ValueString "25".
                            Control.ValueString = ToPercentageValueString(val);
                        }
                    }
                }
            }
            else
            {
                // No stored value: display default Value if provided
                if (Control != null && Control.DefaultValue.IsUseful())
                {
                    // Only a default that parses as a double is applied, converted from a fraction
                    // to percent as for a stored value.
                    if (double.TryParse(Control.DefaultValue.ToString(), out double defaultValue))
                    {
                        Value = ToPercent(defaultValue);
                        Control.ValueString = ToPercentageValueString(defaultValue);
                    }
                }
            }
            return Task.CompletedTask;
        }

        private string ToPercentageValueString(double number)
        {
            // Percent text in the current culture: 0.075 becomes decimal 7.500, then the double
            // 7.5, and so the text "7.5".
            return ToPercent(number).ToString();
        }

        /// <summary>A fraction in percent, taken in decimal, so 0.57 gives 57 and not the double's 56.99999999999999.</summary>
        private static double ToPercent(double fraction) => (double)((decimal)fraction * 100);

        protected override async Task LoadValueAsync(int methodOid, int controlOid, string filter, string contextXPath, string contextIdentity)
        {
            if (Control != null)
            {
                // ValueString is reset to "0" before loading. The base call uses the control's own
                // method and control oids and the state's current context in place of the matching
                // arguments; only filter is passed through.
                Control.ValueString = "0";
                await base.LoadValueAsync(
                        BControl!.MethodOid,
                        BControl.Oid, filter,
                        State?.CurrentContext?.XPath,
                        State?.CurrentContext?.Identity
                    );
            }
        }

        private void ValueChangeHandler()
        {
            if (Control != null)
            {
                // Copies the box's current Value into ValueString as percent text, then saves
                // through ControlChange.
                Control.ValueString = Value.OrEmpty().ToString();
                ControlChange();
            }
        }

        protected override void ControlChange()
        {
            // Validation runs even for read-only controls; only saving is skipped.
            Control?.IsValid();
            if (!IsReadOnly())
            {
                // Saving works on a clone, so the control keeps showing percent while the saved
                // copy holds the fraction: "25" becomes "0.25", and text that does not parse
                // becomes an empty string.
                PercentageControl cloned = (PercentageControl)Cloner.Clone(Control);
                cloned.ValueString = double.TryParse(cloned.ValueString, out double percent) ? System.Convert.ToString(percent / 100) : "";
                MethodStorage?.AutoSaveHandler(State.AutoSavedMethodOid, Parameters?.MethodContext?.Identity, cloned);
            }
        }

        protected override Task ControlValueChanged(object sender, ControlValueEventArg e)
        {
            Value = ToPercent(System.Convert.ToDouble(e.Value));

            // While data is being recovered, the value (in percent) is also applied through SetVal
            // and the flag is cleared, so this happens only once per recovery.
            if (Control.IsRecoveringData)
            {
                SetVal(Value);
                Control.IsRecoveringData = false;
            }

            return Task.CompletedTask;
        }

        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);
                // Registers this component under the control's client id and prefix; it runs only
                // on the first render.
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                await InitValidation();
                base.OnAfterRenderAsync(firstRender);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Releases the reference that was handed to JavaScript.
            RefControl?.Dispose();
        }

        [JSInvokable("GetVal")]
        public override object GetVal()
        {
            if (Control != null)
            {
                return Control.GetStrongValueByType(0.0f);
            }
            else
            {
                // With no control the result is the float 0.0f.
                return 0.0f;
            }
        }

        [JSInvokable("SetVal")]
        public override async Task SetVal(object value)
        {
            await base.SetVal(value);
            // After the base stores the value, it is formatted, and StateHasChanged re-renders
            // because a call from script is not a UI event.
            Control?.SetFormattedValue();
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Base content renders first; with no control only a loading placeholder is shown.
            base.BuildRenderTree(builder);
            if (Control != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "b-c6pe148moa");

                builder.OpenElement(2, "div");
                // The editable box and the read-only view are both rendered and toggled with
                // d-none, so IsReadOnly decides which one is visible.
                builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
                builder.AddAttribute(4, "b-c6pe148moa");
                builder.OpenComponent<MMControlContainer>(5);
                builder.AddAttribute(6, "InputControl", (InputControlBase)Control);
                builder.AddAttribute(7, "IsLoading", Control.IsLoading);
                builder.AddAttribute(8, "MethodControl", new RenderFragment(sectionBuilder =>
                {
                    sectionBuilder.OpenElement(9, "div");
                    sectionBuilder.AddAttribute(10, "class", "control-section");
                    sectionBuilder.AddAttribute(11, "b-c6pe148moa");

                    sectionBuilder.OpenElement(12, "div");
                    sectionBuilder.AddAttribute(13, "class", "control-wrapper " + (Control.IsLoading ? "d-none" : ""));
                    sectionBuilder.AddAttribute(14, "b-c6pe148moa");

                    // The numeric box shows Value with a literal percent sign after the digits and
                    // keeps entry between 0 and 100.
                    sectionBuilder.OpenComponent<Syncfusion.Blazor.Inputs.SfNumericTextBox<double?>>(15);
                    sectionBuilder.AddAttribute(16, "Format", "### '%'");
                    sectionBuilder.AddAttribute(17, "Max", (double?)100);
                    sectionBuilder.AddAttribute(18, "Min", (double?)0);
                    // An invalid control gets the mm-is-invalid class here, and only a valid one
                    // gets the transparent border below.
                    sectionBuilder.AddAttribute(19, "class", Control.IsValidControl ? "form-control-lg" : "form-control-lg mm-is-invalid");
                    // Points at the hint element when there is one, otherwise at the error
                    // element.
                    sectionBuilder.AddAttribute(20, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : _ariaDescribedBy);
                    sectionBuilder.AddAttribute(21, "id", Control?.ClientId);
                    sectionBuilder.AddAttribute(22, "name", Control?.DisplayName);
                    sectionBuilder.AddAttribute(23, "required", Control?.Required);
                    sectionBuilder.AddAttribute(24, "readonly", Control?.ReadOnly);
                    sectionBuilder.AddAttribute(25, "style", Control.IsValidControl ? "border-color: transparent !important;" : "");
                    sectionBuilder.AddAttribute(26, "maxlength", Control?.MaxLength);
                    sectionBuilder.AddAttribute(27, "type", "numeric");
                    sectionBuilder.AddAttribute(28, "data-role", "numerictextbox");
                    sectionBuilder.AddAttribute(29, "role", "spinbutton");
                    sectionBuilder.AddAttribute(30, "aria-label", label);
                    sectionBuilder.AddAttribute(31, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                    // Value, ValueChanged and ValueExpression together form a two-way binding, so
                    // each edit in the box is written straight into Value.
                    sectionBuilder.AddAttribute(32, "Value", Value);
                    sectionBuilder.AddAttribute(33, "ValueChanged", EventCallback.Factory.Create<double?>(this, newValue => Value = newValue));
                    sectionBuilder.AddAttribute(34, "ValueExpression", (System.Linq.Expressions.Expression<Func<double?>>)(() => Value));
                    sectionBuilder.AddAttribute(35, "ChildContent", new RenderFragment(eventsBuilder =>
                    {
                        eventsBuilder.OpenComponent<Syncfusion.Blazor.Inputs.NumericTextBoxEvents<double?>>(36);
                        // The box's ValueChange event runs ValueChangeHandler, which copies the
                        // value and saves it.
                        eventsBuilder.AddAttribute(37, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.ChangeEventArgs<double?>>(this, ValueChangeHandler));
                        eventsBuilder.CloseComponent();
                    }));
                    sectionBuilder.CloseComponent();

                    sectionBuilder.CloseElement();
                    sectionBuilder.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.AddMarkupContent(38, "\r\n\r\n        ");

                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "id", Control.ClientId + "-m-readonly");
                // The read-only view is visible only when the control is read-only, the reverse of
                // the box's wrapper above.
                builder.AddAttribute(41, "class", IsReadOnly() ? "" : "d-none");
                builder.AddAttribute(42, "b-c6pe148moa");
                builder.OpenComponent<AttributeManagement>(43);
                builder.AddAttribute(44, "Control", (InputControlBase)Control);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<MMControlLoading>(45);
                builder.CloseComponent();
            }
        }
    }
}
