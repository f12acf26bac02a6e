/*
 * Renders a checkbox for a CheckboxControl, keeping a boolean mirror of its ValueString, which is
 * always written back as "true" or "false". After the base initialization it casts BControl,
 * normalizes the value and, if the control observes others, marks it not loaded until
 * LoadControlValueAsync delivers a value. On the first render it registers its own script
 * reference, runs InitValidation and then lets the base register the control key. A user toggle
 * flips the boolean, rewrites ValueString and autosaves. Values set from script pass through the
 * base SetVal and are then normalized again.
 */
using AnyClone;
using Metis.Domain.Common.Controls;
using Metis.Domain.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using System;
using System.Threading.Tasks;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMCheckboxControl : MMBaseControl
    {
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; }
        public CheckboxControl Control { get; set; }

        /// <summary>
        /// Drives the checked attribute. SetCheckValue keeps it in step with ValueString.
        /// </summary>
        private bool CheckValue;

        /// <summary>
        /// This field hides the base RefControl, so Dispose below disposes this reference.
        /// </summary>
        public DotNetObjectReference<MMCheckboxControl> RefControl;
        /// <summary>
        /// The base runs first so that BControl is assigned. The cast fails if the control passed
        /// in is not a CheckboxControl. Unlike the base, this code expects MethodStorage and its
        /// Model to be non-null.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            Control = (CheckboxControl)BControl;
            SetCheckValue();
            // A control that observes others starts as not loaded and waits for its first fetched
            // value.
            this.Control.Loaded = !this.MethodStorage.Model.IsObserverOfAnyControl(this.Control);
        }

        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            // Loaded is set to true even when the base returned early without fetching.
            Control.Loaded = true;
        }

        /// <summary>
        /// Revisa si el valor del string es true or false y asigna un valor uniforme 'true' or 'false'.
        /// </summary>
        private void SetCheckValue()
        {
            if(!string.IsNullOrEmpty(this.Control?.ValueString))
            {
                // For example, " TRUE " gives "true", while "yes" or "1" give "false".
                var valueToSet = this.Control.ValueString.ToLower().Trim();
                this.Control.ValueString = valueToSet.Equals("true") ? "true" : "false";
                this.CheckValue = this.Control.ValueString.Equals("true") ? true : false;
            }
            else
            {
                this.Control.ValueString = "false";
                this.CheckValue = false;
            }
        }

        /// <summary>
        /// Metodo para cuando se cambia el valor del checkbox
        /// </summary>
        private void SetValueString()
        {
            // bool.ToString gives "True" or "False", and lowering it produces the stored "true" or
            // "false". ControlChange then validates and autosaves the new value.
            this.CheckValue = !this.CheckValue;
            this.Control.ValueString = this.CheckValue.ToString();
            var valueToSet = this.Control.ValueString.ToLower().Trim();
            this.Control.ValueString = valueToSet.Equals("true") ? "true" : "false";
            ControlChange();
            StateHasChanged();
        }

        /// <summary>
        /// Everything here runs on the first render only. The base call comes last, so script gets
        /// this component's reference before the base registers the key and clears IsLoading.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);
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

        /// <summary>
        /// Normalization runs after the base call. For example, SetVal("TRUE") stores "TRUE", and
        /// it then ends as "true" with CheckValue set to true.
        /// </summary>
        public override async Task SetVal(object value)
        {
            await base.SetVal(value);
            SetCheckValue();
        }

        /// <summary>
        /// The debug widget is drawn first. After it come an editable block that is hidden in
        /// read-only mode and an AttributeManagement block that is shown only in read-only mode.
        /// The loading placeholder appears while Control is still null.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);

            if (Control is not null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "b-ers2j4r4ts");
                builder.OpenElement(2, "div");
                // Visibility is toggled with a CSS class instead of conditional rendering, so both
                // blocks stay in the tree.
                builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
                builder.AddAttribute(4, "b-ers2j4r4ts");
                builder.OpenComponent<MMControlContainer>(5);
                builder.AddAttribute(6, "InputControl", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<InputControlBase>(Control));
                builder.AddAttribute(7, "IsLoading", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Control.IsLoading));
                builder.AddAttribute(8, "MethodControl", (Microsoft.AspNetCore.Components.RenderFragment)((content) =>
                {
                    content.OpenElement(9, "div");
                    content.AddAttribute(10, "class", "mm-checkboxes__item " + (Control.IsValidControl ? "" : "is-invalid"));
                    content.AddAttribute(11, "b-ers2j4r4ts");
                    content.OpenElement(12, "input");
                    content.AddAttribute(13, "id", Control?.ClientId);
                    // The input is hidden while the control is loading, and it gets the invalid
                    // style when validation has failed.
                    content.AddAttribute(14, "class", "mm-checkboxes__input " + (Control.IsValidControl ? "" : "mm-is-invalid") + " " + (Control.IsLoading ? "d-none" : ""));
                    content.AddAttribute(15, "type", "checkbox");
                    content.AddAttribute(16, "name", Control?.DisplayName);
                    // The user's toggle goes through oninput. The onchange binder only reads CheckValue
                    // again from ValueString, not from the box, so a change fired by script before the
                    // box is redrawn cannot bring back its old state; it does not run autosave.
                    content.AddAttribute(17, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, SetValueString));
                    // Points to the hint text element only when the control has hint text.
                    content.AddAttribute(18, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
                    content.AddAttribute(19, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(CheckValue));
                    content.AddAttribute(20, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new Action<bool>(__value => SetCheckValue()), CheckValue));
                    content.SetUpdatesAttributeName("checked");
                    content.AddAttribute(21, "b-ers2j4r4ts");
                    content.CloseElement();
                    content.AddMarkupContent(22, "\r\n                        ");
                    content.OpenElement(23, "label");
                    content.AddAttribute(24, "class", "mm-checkboxes__label");
                    content.AddAttribute(25, "for", Control.ClientId);
                    content.AddAttribute(26, "b-ers2j4r4ts");
                    content.CloseElement();
                    content.CloseElement();
                }
                ));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(27, "\r\n\r\n        ");
                builder.OpenElement(28, "div");
                // The read-only block's id is the ClientId followed by "-m-readonly".
                builder.AddAttribute(29, "id", Control.ClientId + "-m-readonly");
                builder.AddAttribute(30, "class", IsReadOnly() ? "" : "d-none");
                builder.AddAttribute(31, "b-ers2j4r4ts");
                builder.OpenComponent<SharedUI.Shared.Common.AttributeManagement>(32);
                builder.AddAttribute(33, "Control", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<InputControlBase>(Control));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Control stays null until OnInitializedAsync has finished its cast.
                builder.OpenComponent<MMControlLoading>(34);
                builder.CloseComponent();
            }
        }
    }
}
