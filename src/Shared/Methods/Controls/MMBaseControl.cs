/*
 * Binds a control definition passed in through Parameters to server-loaded values, shared app
 * state and page script, and serves as the base for the concrete method controls. On
 * initialization it takes the control from Parameters, re-renders whenever the shared state raises
 * ChangeState and, when a control is present, hooks its ValueChanged event and copies any loaded
 * ControlValue into ValueString. A change on a control that others observe makes them fetch a
 * fresh value through MControlValueManager, scoped by the current context xpath and identity, and
 * then fire a DOM change event. JSInvokable methods let script read and set the value, label and
 * required flag. Its own render tree draws only a debug widget, so subclasses call the base and
 * then add their input.
 */
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Enums;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Repositories;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Methods.Controls.Common;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace SharedUI.Shared.Methods.Controls
{
    /// <summary>
    /// Implements IDisposable so the framework calls Dispose when the component is removed, which
    /// undoes the state and control event subscriptions.
    /// </summary>
    public class MMBaseControl : ComponentBase, IDisposable
    {
        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject]
        protected ILocalStorageService LocalStorage { get; set; }
        [Inject]
        protected IHttpWrapper Repository { get; set; }
        [Inject]
        protected IJSRuntime JS { get; set; }
        [Inject]
        protected MMAppState State { get; set; }
        [Inject]
        protected IToastService ToastService { get; set; }
        [Inject]
        protected HttpClient HttpClient { get; set; }
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; }
        /// <summary>
        /// May be null. Most uses check for null, and its Model decides whether this control
        /// observes another one.
        /// </summary>
        [CascadingParameter]
        protected MLocalStorage MethodStorage { get; set; }
        private MControlValue ControlValue;
        /// <summary>
        /// Created in InitControl only when a control is present. LoadValueAsync relies on it, so
        /// it must not be called before then.
        /// </summary>
        protected MControlValueManager _controlValueManager;
        [Parameter]
        public MMParametersControl Parameters { get; set; }
        /// <summary>
        /// The base reference. Subclasses may declare their own field with this name, which hides
        /// this one.
        /// </summary>
        public DotNetObjectReference<MMBaseControl> RefControl;
        public BaseControl BControl { get; set; }
        protected string CharCount { get; set; }
        /// <summary>
        /// Lets InitValidation skip validation on its first call, so a required field is not
        /// flagged before the user has touched it.
        /// </summary>
        protected bool _first = true;
        /// <summary>
        /// Kept so that Dispose can detach exactly the delegate that was attached. A new lambda
        /// built at dispose time would not match and would not be removed.
        /// </summary>
        private EventHandler<ControlValueEventArg> _valueChangedHandler;
        protected override async Task OnInitializedAsync()
        {
            // Parameters must already be set. BControl has to be assigned before InitControl runs,
            // because InitControl only wires up a non-null control.
            BControl = this.Parameters.Control;
            // Dispose removes this subscription. While it stays attached, the shared state keeps a
            // reference to this component.
            State.ChangeState += StateHasChanged;
            await InitControl();
        }

        protected virtual async Task InitControl()
        {
            if (BControl != null)
            {
                _controlValueManager = new MControlValueManager(Repository);
                // The delegate returns void, so whoever raises ValueChanged does not wait for
                // ControlValueChanged to finish.
                _valueChangedHandler = async (s, e) => await ControlValueChanged(s, e);
                BControl.ValueChanged += _valueChangedHandler;
                // Copies whatever value the control already holds into ValueString before the
                // first render.
                await LoadContextValue();
            }
        }
        protected virtual void ChangingValue(ChangeEventArgs e)
        {
            CharCounter(e.Value.ToString());
        }
        protected virtual void CharCounter(string valor)
        {
            // A null value gives "0", and "abc" gives "3".
            CharCount = valor != null ? valor.Length.ToString() : "0";
        }
        /// <summary>
        /// Reloads this control when it observes another control. If the control is recovering
        /// data, it applies RecoveredData and only then clears the flag. Finally it notifies script
        /// and re-renders.
        /// </summary>
        protected virtual async Task ControlValueChanged(object sender, ControlValueEventArg e)
        {
            if (MethodStorage != null && MethodStorage.Model.IsObserverOfAnyControl(this.BControl))
            {
                await LoadControlValueAsync(e.Value);
            }
            if (this.BControl.IsRecoveringData)
            {
                // IsRecoveringData is still true during this call, so SetVal does not raise
                // ValueChanged again and this handler is not re-entered.
                await this.SetVal(BControl.RecoveredData);
                this.BControl.IsRecoveringData = false;
            }

            // Asks the page script to raise a "change" event on the element whose id is ClientId,
            // so script listeners see the update.
            await JS.InvokeVoidAsync("mmJs.dotNetHelper.trigger", ("#" + BControl.ClientId), "change");
            StateHasChanged();
        }
        protected virtual async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            // Returns early when there is no control, or when this is not a search and the model
            // reports no observed control. If MethodStorage or Model is null, the comparison is
            // null == false, which is false, so loading goes ahead.
            if (this.BControl is null || !isSearch && MethodStorage?.Model?.IsObserverOfAnyControl(BControl) == false)
                return;
            // The flag is set here and cleared once the value has been loaded and applied.
            BControl.IsLoading = true;
            var filter = triggerValue.ToString();
            // The xpath and identity become null when State or CurrentContext is null.
            await LoadValueAsync(BControl.MethodOid, BControl.Oid, filter, State?.CurrentContext?.XPath, State?.CurrentContext?.Identity);
            BControl.IsLoading = false;
            StateHasChanged();
        }

        protected virtual async Task LoadValueAsync(int methodOid, int controlOid, string filter, string contextXPath, string contextIdentity)
        {
            // Controls of type "Multiple" are skipped, and their ControlValue is left as it was.
            if (BControl is not null && BControl.Type != "Multiple")
            {
                var responseControlValue = await _controlValueManager.GetControlValue(methodOid, controlOid, filter, contextXPath, contextIdentity);
                this.BControl.ControlValue = responseControlValue;
                await LoadContextValue();
            }
        }

        /// <summary>
        /// Uses item.value when an item exists and otherwise the DefaultValue as a string. When
        /// ControlValue is null, ValueString is left untouched. It returns a Task so that overrides
        /// can be asynchronous.
        /// </summary>
        protected virtual Task LoadContextValue()
        {
            if (this.BControl?.ControlValue is not null)
            {
                if (this.BControl.ControlValue.item is not null)
                {
                    this.BControl.ValueString = this.BControl.ControlValue.item.value;
                }
                else
                {
                    this.BControl.ValueString = this.BControl.DefaultValue?.ToString();
                }
            }
            return Task.CompletedTask;
        }
        protected virtual bool IsReadOnly()
        {
            // A null control gives false, which means it is treated as editable.
            return BControl?.ViewMode == MethodViewMode.READ_ONLY;
        }
        /// <summary>
        /// Validates first and then, unless the control is read-only, passes it to the method
        /// storage autosave along with the auto-saved method oid and the context identity.
        /// </summary>
        protected virtual void ControlChange()
        {
            BControl?.IsValid();

            if (!IsReadOnly())
            {
                MethodStorage?.AutoSaveHandler(State.AutoSavedMethodOid, Parameters?.MethodContext?.Identity, BControl);
            }
        }
        protected virtual void OnBlur(FocusEventArgs args)
        {
            ControlChange();
        }

        /// <summary>
        /// Applies only to required controls. The first call just clears _first. Later calls run
        /// IsValid again only when a value is present and the control is currently marked invalid,
        /// which can clear an earlier error.
        /// </summary>
        protected virtual Task InitValidation()
        {
            if (BControl.IsRequired())
            {
                if (_first)
                {
                    _first = !_first;
                }
                else
                {
                    if (!string.IsNullOrEmpty(BControl.ValueString)
                        && !BControl.IsValidControl)
                    {
                        BControl.IsValid();
                    }
                }
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Runs on the first render only. It clears IsLoading, re-renders and registers the key
        /// MethodOid_Key with script; for example, MethodOid 12 and Key "name" give "12_name".
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && BControl is not null)
            {
                BControl.IsLoading = false;
                StateHasChanged();
                await JS.AddControlKeyToDotNetReference(BControl.Prefix, BControl.ClientId, $"{BControl.MethodOid}_{BControl.Key}");
            }
        }
        [JSInvokable("GetId")]
        public virtual string GetId()
        {
            // Returns null when there is no control.
            return this.BControl?.ClientId;
        }

        [JSInvokable("SetLabel")]
        public virtual async Task SetLabel(string labelText)
        {
            // The label is changed only when the text passes IsUseful. Otherwise the current
            // DisplayName is kept.
            if (labelText.IsUseful())
            {
                this.BControl.DisplayName = labelText;
                StateHasChanged();
            }
        }

        [JSInvokable("GetVal")]
        public virtual object GetVal()
        {
            decimal number;
            // Decimal.TryParse uses the current culture. In a culture that uses "." as the decimal
            // separator, "12.5" comes back as the decimal 12.5, "abc" comes back as the string
            // "abc", and a null ValueString comes back as null.
            var successful = Decimal.TryParse(BControl.ValueString, out number);
            if (successful)
                return number;
            else
                return BControl.ValueString;
        }
        [JSInvokable("SetVal")]
        public virtual async Task SetVal(object value)
        {
            // Everything is stored as text, so 5 becomes "5" and null becomes null.
            BControl.ValueString = value?.ToString();

            //?? actualizar el control value del modelo
            if (BControl.ControlValue != null && BControl.ControlValue.item != null)
                BControl.ControlValue.item.value = value?.ToString();

            // During recovery, ControlValueChanged is already handling the change, so raising
            // ValueChanged here would start the handler again.
            if (!BControl.IsRecoveringData)
            {
                await BControl.NotifyValueChanged();
            }

            // Every set from script or recovery runs validation and autosave, exactly as a user
            // edit does.
            ControlChange();
            StateHasChanged();
        }

        [JSInvokable("IsRequiredAsync")]
        public virtual async Task IsRequiredAsync(bool isRequired)
        {
            await this.IsRequired(isRequired);
        }

        [JSInvokable("IsRequired")]
        public virtual async Task IsRequired(bool isRequired)
        {
            // Changes only the flag and re-renders. Validation is not run again here.
            BControl.Required = isRequired;
            StateHasChanged();
        }

        [JSInvokable("SelectListItem")]
        public virtual void SelectListItem(int index)
        {
            Console.WriteLine("Not implement for " + BControl.Type);
        }



        /// <summary>
        /// Undoes the subscriptions made in OnInitializedAsync and InitControl. RefControl here is
        /// the base field; subclasses that declare their own field dispose of it in their override.
        /// </summary>
        public virtual void Dispose()
        {
            State.ChangeState -= StateHasChanged;
            BControl?.ValueChanged -= _valueChangedHandler;
            RefControl?.Dispose();
        }
        /// <summary>
        /// Builds HTML that BuildRenderTree renders as raw markup. The control values pass through
        /// HtmlText, while the localized labels are inserted as they are. The validity badge is
        /// green when the control is valid and red when it is not.
        /// </summary>
        protected virtual string GetDebugDescription()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(GetValueForDebug());

            if (BControl.IsValidControl)
            {
                sb.Append($"<strong>{Localizer["Validate"]} :</strong> <span class='badge text-bg-success'>{BControl.IsValidControl}</span> |");
            }
            else
            {
                sb.Append($"<strong>{Localizer["Validate"]} :</strong> <span class='badge text-bg-danger'>{BControl.IsValidControl}</span> |");
            }

            sb.Append($"<strong>{Localizer["Key"]} :</strong> {HtmlText(BControl.Key)} |");
            sb.Append($"<strong>{Localizer["Xpath"]} :</strong> {HtmlText(BControl.Xpath)} |");
            sb.Append($"<strong>{Localizer["AttrKey"]} :</strong> {HtmlText(BControl.AttributeKey)} |");
            sb.Append($"<strong>{Localizer["ActInfoKey"]} :</strong> {HtmlText(BControl.ActionInfoKey)} |");
            sb.Append($"<strong>{Localizer["DataType"]} :</strong> {HtmlText(BControl.DataType)} |");
            // Shown only when the source node oid is greater than 0. A missing item makes the
            // comparison false.
            if (BControl.ControlValue?.item?.sourceNodeOid > 0)
            {
                sb.Append($"<strong>{Localizer["SourceNodeOid"]} :</strong> {BControl.ControlValue.item.sourceNodeOid} |");
            }
            sb.Append($"<strong>{Localizer["CtrlType"]} :</strong> {HtmlText(BControl.Type)} | ");
            sb.Append($"<strong>{Localizer["Loaded"]} :</strong> {BControl.Loaded} | ");
            sb.Append($"<strong>{Localizer["IsRecoveringData"]} :</strong> {BControl.IsRecoveringData} |");
            return sb.ToString();
        }
        /// <summary>
        /// Flips Loaded each time it is clicked in the debug menu.
        /// </summary>
        protected virtual void UpdateLoaded()
        {
            BControl.Loaded = !BControl.Loaded;
        }
        protected virtual string GetValueForDebug()
        {
            return $"<strong>{Localizer["Value"]} :</strong> {HtmlText(BControl?.ValueString)} |";
        }

        /// <summary>
        /// Needed because the debug description is rendered as markup, so any tags inside a value
        /// must be shown as text.
        /// </summary>
        private static string HtmlText(object value)
        {
            return System.Net.WebUtility.HtmlEncode(value?.ToString());
        }

        /// <summary>
        /// Asks the page script to copy the value and shows a toast. Any exception raised inside
        /// the try block is written to the error console instead of being rethrown. The other Copy
        /// methods work the same way.
        /// </summary>
        protected virtual void CopyValue()
        {
            try
            {
                JS.InvokeVoidAsync("generics.copyClipboard", BControl?.ValueString);
                ToastService.ShowInfo("Value copied");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }


        }
        protected virtual void CopyKey()
        {
            try
            {
                JS.InvokeVoidAsync("generics.copyClipboard", BControl?.Key);
                ToastService.ShowInfo("Control key copied");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }
        protected virtual void CopyCtxInfo()
        {
            try
            {
                // Copies the context as two quoted, comma-separated fields, for example
                // "/a/b","7".
                JS.InvokeVoidAsync("generics.copyClipboard", $"\"{Parameters.MethodContext.XPath}\",\"{Parameters.MethodContext.Identity}\"");
                ToastService.ShowInfo("Context info copied");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }
        protected virtual void CopyXpath()
        {
            try
            {
                JS.InvokeVoidAsync("generics.copyClipboard", BControl?.Xpath);
                ToastService.ShowInfo("Control xpath copied");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }
        protected virtual void SetDummyData()
        {
            if (!(BControl is SelectControl || BControl is MultipleSelectControl || BControl is RadioControl || BControl is CheckboxControl || BControl is NumericControl))
            {
                Console.WriteLine("Not implemented yet.");
            }
        }

        /// <summary>
        /// Returns "#" unless a source node oid greater than 0 is known; for example, 42 gives
        /// "/nodeview/42".
        /// </summary>
        protected virtual string SourceNodeDetailUrl()
        {
            var url = "#";
            if (BControl.ControlValue?.item?.sourceNodeOid > 0)
            {
                url = $"/nodeview/{BControl.ControlValue.item.sourceNodeOid}";
            }
            return url;
        }

        /// <summary>
        /// Draws only the debug widget, and only when a control is present. The sequence numbers
        /// are fixed literals so that the diff stays stable from one render to the next.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (BControl is not null)
            {
                builder.OpenComponent<DebugWidget>(0);
                builder.AddAttribute(1, "Body", (Microsoft.AspNetCore.Components.RenderFragment)((content) =>
                {
                    content.AddContent(2, (Microsoft.AspNetCore.Components.MarkupString)GetDebugDescription());
                }
                ));
                builder.AddAttribute(3, "Actions", (Microsoft.AspNetCore.Components.RenderFragment)((content) =>
                {
                    content.OpenElement(4, "li");
                    content.OpenElement(5, "a");
                    content.AddAttribute(6, "class", "dropdown-item");
                    content.AddAttribute(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CopyValue));
                    content.AddContent(8, "Copy value");
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(9, "\r\n            ");
                    content.OpenElement(10, "li");
                    content.OpenElement(11, "a");
                    content.AddAttribute(12, "class", "dropdown-item");
                    content.AddAttribute(13, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CopyKey));
                    content.AddContent(14, "Copy key");
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(15, "\r\n            ");
                    content.OpenElement(16, "li");
                    content.OpenElement(17, "a");
                    content.AddAttribute(18, "class", "dropdown-item");
                    content.AddAttribute(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CopyXpath));
                    content.AddContent(20, "Copy xpath");
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(21, "\r\n            ");
                    content.OpenElement(22, "li");
                    content.OpenElement(23, "a");
                    content.AddAttribute(24, "class", "dropdown-item");
                    content.AddAttribute(25, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CopyCtxInfo));
                    content.AddContent(26, "Copy ctx info");
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(27, "\r\n            ");
                    content.AddMarkupContent(28, "<li><a class=\"dropdown-item\">Copy as MOMF Test</a></li>\r\n            ");
                    content.AddMarkupContent(29, "<li><a class=\"dropdown-item\">Copy all info</a></li>\r\n            ");
                    content.OpenElement(30, "li");
                    content.OpenElement(31, "a");
                    content.AddAttribute(32, "class", "dropdown-item");
                    content.AddAttribute(33, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SetDummyData));
                    content.AddContent(34, "Set dummy data");
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(35, "\r\n            ");
                    content.AddMarkupContent(36, "<li><a class=\"dropdown-item\">Open with metis maker</a></li>\r\n            ");
                    content.OpenElement(37, "li");
                    content.OpenElement(38, "a");
                    content.AddAttribute(39, "class", "dropdown-item");
                    content.AddAttribute(40, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, UpdateLoaded));
                    content.AddContent(41, "Enabled Loaded");
                    content.CloseElement();
                    content.CloseElement();

                    // The node view entry is added only when a source node is known, and it opens
                    // in a new tab.
                    if (BControl?.ControlValue?.item?.sourceNodeOid > 0)
                    {
                        content.OpenElement(42, "li");
                        content.OpenElement(43, "a");
                        content.AddAttribute(44, "class", "dropdown-item");
                        content.AddAttribute(45, "href", SourceNodeDetailUrl());
                        content.AddAttribute(46, "target", "_blank");
                        content.AddContent(47, "Open with node view");
                        content.CloseElement();
                        content.CloseElement();
                    }
                }
                ));

                builder.CloseComponent();
            }
        }
    }

}
