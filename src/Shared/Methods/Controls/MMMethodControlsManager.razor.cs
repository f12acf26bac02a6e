/*
 * Loads a form definition (a MethodVM holding a list of controls) from the server for a page, a
 * modal or a wizard step, renders each control through DynamicComponent, and posts the collected
 * values back. OnParametersSetAsync calls GetMethod whenever no model is loaded or the Oid or Key
 * no longer matches the loaded model. GetMethod then fixes the view mode, registers the breadcrumb
 * context and wires cascade subscriptions between controls. After each render, the custom control
 * scripts are injected once every control has registered its JS reference. A save validates the
 * controls and the dirty grid rows, posts the form built by BuildParameters under a fresh
 * notification key, and polls that key for up to two minutes. The workflow result then goes to the
 * saving modal, whose callback decides toasts, navigation and wizard events, while MMAppState and
 * MLocalStorage hold the state shared with the rest of the app, including autosaved values offered
 * for recovery before the form is shown.
 */
using AnyClone;
using Blazored.Toast.Configuration;
using Blazored.Toast.Services;
using Metis.Domain.Common;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Common.Identity;
using Metis.Domain.Common.Language;
using Metis.Domain.Enums;
using Metis.Domain.Grid;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Method;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Repositories;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Menu.Breadcumbs;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Methods.Controls.Common;
using SharedUI.Shared.Methods.Controls.Common.SaveMethod;
using SharedUI.Shared.Methods.Controls.Containers;
using SharedUI.Shared.Notifications;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace SharedUI.Shared.Methods.Controls
{
    /// <summary>
    /// Renders by overriding BuildRenderTree directly with RenderTreeBuilder calls. It implements
    /// IDisposable so that Dispose can unhook StateHasChanged from State.ChangeState and clear the
    /// JS control references registered under the model's prefix.
    /// </summary>
    public class MMMethodControlsManager : ComponentBase, IDisposable
    {

        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;

        [Inject]
        protected MLocalStorage MethodStorage { get; set; } = null!;

        [Inject]
        private IJSRuntime JS { get; set; } = null!;

        [Inject]
        protected IToastService ToastService { get; set; } = null!;

        [Inject]
        private MMAppState State { get; set; } = null!;

        [Inject]
        public HttpClient HttpClient { get; set; } = null!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        /// <summary>
        /// A second IToastService injection next to ToastService. The save, validation and wizard
        /// flows show their toasts through this one, while the debug copy actions use ToastService.
        /// </summary>
        [Inject]
        private IToastService toastService { get; set; } = null!;

        /// <summary>
        /// Used only by GetMethod. Its ResponseHttpWrapper result carries an Error flag, and that
        /// flag decides whether the returned MethodVM is accepted or the model is cleared.
        /// </summary>
        [Inject]
        private IHttpWrapper Repository { get; set; } = null!;

        /// <summary>
        /// The MMMultipleControl instances known to this form. The list is handed to every
        /// MultipleControl through the Grids entry of MMParametersControl and is cleared whenever a
        /// different method is loaded. It is read when leaving edit mode (to reload each grid),
        /// during validation (to check and save dirty rows) and by the debug panel.
        /// </summary>
        private readonly List<MMMultipleControl> _razorGridControls = new();
        /// <summary>
        /// Localization key for the message that BuildRenderTree shows when a loaded model has no
        /// controls at all.
        /// </summary>
        private string TraceIfNull = "No information to display";

        /// <summary>
        /// Null until the first load finishes. GetMethod's finally block replaces a null result
        /// with an empty MethodVM, so the loader branch of BuildRenderTree appears only before the
        /// first load completes. An empty model falls into the no-information branch instead.
        /// </summary>
        public MethodVM? Model { get; set; }

        [Parameter]
        public int Oid { get; set; }

        private PageContextInfo? _methodContextInfo;
        /// <summary>
        /// Built on first read and reused until GetMethod clears the backing field. Identity and
        /// XPath come from the ContextIdentity and ContextXpath parameters, but RegionKey and
        /// SectionKey come from the app state's current context, not from the RegionKey and
        /// SectionKey parameters of this component.
        /// </summary>
        public PageContextInfo MethodContextInfo
        {
            get
            {
                if (_methodContextInfo == null)
                {
                    _methodContextInfo = new PageContextInfo()
                    {
                        Identity = ContextIdentity,
                        XPath = ContextXpath,
                        RegionKey = State?.CurrentContext?.RegionKey!,
                        SectionKey = State?.CurrentContext?.SectionKey!
                    };
                }
                return _methodContextInfo;
            }
        }

        [Parameter]
        public string ContextXpath { get; set; } = null!;
        [Parameter]
        public string ContextIdentity { get; set; } = null!;
        [Parameter]
        public int NodeId { get; set; }
        [Parameter]
        public string Key { get; set; } = null!;

        /// <summary>
        /// When true, CanReturnBack returns false, so no navigation happens after a save. It also
        /// switches the no-information message to the "info" style instead of "warning".
        /// </summary>
        [Parameter]
        public bool IsFromView { get; set; } = false;
        /// <summary>
        /// Read only by GetQuery when loading by key or as a wizard. An empty value is sent as
        /// "ITEMMENU" there.
        /// </summary>
        [Parameter]
        public string RegionKey { get; set; } = string.Empty;

        /// <summary>
        /// Read only by GetQuery when loading by key or as a wizard. An empty value is sent as
        /// "MYTASKS" there.
        /// </summary>
        [Parameter]
        public string SectionKey { get; set; } = string.Empty;

        /// <summary>
        /// Switches the load to api/methodkey, adds the wizard XML and display key to the save
        /// body, renders Previous/Cancel/Save/Next buttons in place of Save/Cancel, and routes save
        /// results to OnWizardClickSave instead of navigating.
        /// </summary>
        [Parameter]
        public bool IsWizard { get; set; } = false;

        [Parameter]
        public Metis.Domain.Common.Language.Wizard WizardState { get; set; } = null!;

        /// <summary>
        /// Written into the wizard metadata as "CurrentIndex" by VirtualWizardState before each
        /// save. It is not used to find the step, which is located by Key.
        /// </summary>
        [Parameter]
        public int CurrentIndexWizard { get; set; } = 0;

        [Parameter]
        public bool LoadByKey { get; set; } = false;

        /// <summary>
        /// Raised by MethodSaveSuccess in wizard mode with the model, whether the user asked to
        /// move to the next step, and IsWizardEndStep.
        /// </summary>
        [Parameter]
        public EventCallback<(MethodVM, bool, bool)> OnWizardClickSave { get; set; } = default!;

        [Parameter]
        public EventCallback<MethodVM> OnWizardClickPrevius { get; set; } = default!;

        [Parameter]
        public EventCallback<BaseControl> OnWizardControlChange { get; set; } = default!;

        [Parameter]
        public EventCallback OnWizardClickCancel { get; set; } = default!;

        [Parameter]
        public EventCallback<string> OnWizardLoadMethod { get; set; } = default!;

        [Parameter]
        public EventCallback OnMethodSaved { get; set; } = default!;

        [Parameter]
        public EventCallback OnCloseModalAfterSave { get; set; } = default!;

        [Parameter]
        public EventCallback OnShowOwnerModal { get; set; } = default!;

        [Parameter]
        public EventCallback<ActionButton> OnSelectRowAction { get; set; } = default!;

        [Parameter]
        public bool IsWizardEndStep { get; set; } = false;

        [Parameter]
        public bool IsWizardFirstStep { get; set; } = false;

        [Parameter]
        public string WizardDisplayKey { get; set; } = null!;

        [Parameter]
        public bool AddtoBreadcrum { get; set; } = true;

        /// <summary>
        /// Source of the private Editable flag, evaluated by EditableOptionReview on every
        /// parameter set. A non-null attribute can make the edit toggle appear even when the model
        /// itself is not editable.
        /// </summary>
        [Parameter]
        public Metis.Domain.Common.Language.Attribute EditableAttribute { get; set; } = null!;
        private bool Editable { get; set; } = false;

        /// <summary>
        /// Compared case-insensitively against "readonly" and "editable". With any other value and
        /// an editable model, neither branch in GetMethod matches, so the model keeps the ViewMode
        /// that came from the server.
        /// </summary>
        [Parameter]
        public string Mode { get; set; } = "editable";

        /// <summary>
        /// When true, GetMethod keeps the shared "ControlsManager" JS references, moves focus into
        /// the modal named by IdModal, and the save flow notifies and closes the owner modal
        /// instead of navigating.
        /// </summary>
        [Parameter]
        public bool OpenFromModal { get; set; } = false;

        [Parameter]
        public string IdModal { get; set; } = string.Empty;

        [Parameter]
        public bool ShowMethodName { get; set; } = true;

        /// <summary>
        /// Rendered as extra buttons next to Save only when StartKind is a grid editor kind.
        /// Actions without a DisplayKey are skipped.
        /// </summary>
        [Parameter]
        public List<ActionButton> GridRowActions { get; set; } = null!;

        /// <summary>
        /// "method" by default. Any other non-empty value stops OnParametersSetAsync before the Oid
        /// and Key reload checks. The grid editor kinds also enable SaveOwnerModal and
        /// CloseOwnerModal, and the exact value "GridMethodEditor" fixes the save label to "Save".
        /// </summary>
        [Parameter]
        public string StartKind { get; set; } = "method";

        /// <summary>
        /// Awaited in ProcessStatusAndMessagesAsync only to decide whether a "Warning" result is
        /// shown to the user as a warning (administrators) or as a success.
        /// </summary>
        [CascadingParameter]
        private Task<AuthenticationState>? authenticationState { get; set; }
        private string? CustomJSCode { get; set; }

        /// <summary>
        /// Set once ConfigureCustomJs has sent the script to the browser, and reset by each
        /// GetMethod. While it is false, every OnAfterRenderAsync tries LoadCustomJs again.
        /// </summary>
        private bool _customJSCodeIsLoaded { get; set; }

        /// <summary>
        /// Holds SaveAsync's toNext argument, because the decision to move on is taken later in
        /// OnSaving, after the saving modal calls back.
        /// </summary>
        public bool _toNext { get; set; }
        private string SaveButtonLabel { get; set; } = null!;

        public InfoPageVm _infoPage { get; set; } = new InfoPageVm();
        private string _coSelectorModalLoadingOpen = "#mm-method-loading-modal-open";
        /// <summary>
        /// Selector clicked through JS by MethodNotSaved to close the loading modal after a failed
        /// save.
        /// </summary>
        private string _coSelectorModalLoadingClose = "#mm-method-loading-modal-close";
        /// <summary>
        /// True only after MethodSaveSuccess has run. Each save start, each failure and each
        /// control change through ControlChange reset it to false.
        /// </summary>
        private bool saved = false;
        /// <summary>
        /// Set when validation blocks a submit. OnAfterRenderAsync uses it to move focus to the
        /// error summary once and then clears it.
        /// </summary>
        private bool savedFail = false;
        private bool saveMethodDone = false;
        /// <summary>
        /// True after the user leaves edit mode with the toggle. For an editable method this hides
        /// the error summary wrapper, and it stops MethodSaveSuccess from toggling the form a
        /// second time.
        /// </summary>
        private bool _readOnlyMode = false;
        private bool _isSavingState = false;
        private bool refreshContext = false;
        private bool redirectToMyTasks = false;
        private string statusOperation = string.Empty;
        /// <summary>
        /// Kept between loads, with each load overwriting its own keys. GetQuery drops every entry
        /// whose lower-cased value is listed in _defaults before building the query string.
        /// </summary>
        private Dictionary<string, string> _datosQuery = new();
        /// <summary>
        /// Values treated as "not set" when building query strings. For example, NodeId 0 produces
        /// "0", so nodeId is left out of the URL.
        /// </summary>
        private readonly List<string> _defaults = new() { "false", "", "0" };
        /// <summary>
        /// Prefix used by GetControlType to resolve a control class by name. For example, control
        /// type "Text" resolves to SharedUI.Shared.Methods.Controls.MMTextControl. Type.GetType
        /// without an assembly name searches only the calling assembly and the core library.
        /// </summary>
        private readonly string _nameSpaceComponents = "SharedUI.Shared.Methods.Controls.";
        private bool showLoader = false;
        private bool? _showButtons = true;
        /// <summary>
        /// Reentrancy guard for OnParametersSetAsync. GetMethod also requires it to be set before
        /// doing any work.
        /// </summary>
        private bool _methodLoading = false;
        private bool _methodDone = false;
        /// <summary>
        /// Element id of the method heading: "pageTitle-" plus the DisplayKey, or
        /// "pageTitle-action" when there is none. OnAfterRenderAsync focuses it on the first render
        /// when it passes IsUseful.
        /// </summary>
        private string _idTitle = "";
        /// <summary>
        /// Makes the hidden live-region div render on the first pass even before _titleMethod is
        /// known. BuildRenderTree then turns it off.
        /// </summary>
        private bool _showInitialAlert { get; set; } = true;
        private string _titleMethod = "";
        private MWorkflowResult? WorkflowResult = null;
        /// <summary>
        /// True while MLocalStorage reports saved data for this method and context. During that
        /// time MMUnsavedChangesControl is rendered and the fields and buttons are hidden through
        /// ShowMethod.
        /// </summary>
        private bool _hasPrealoadedData = false;
        /// <summary>
        /// Holds the localized "Edit" or "Cancel Edit" text. It is both the toggle's label and its
        /// state: OnChangeModeReadOnlyAsync and the render code compare it with Localizer["Edit"]
        /// to know which way to switch.
        /// </summary>
        private string _nameButtonMode = null!;
        /// <summary>
        /// The notification key of the save in progress. BuildParameters sends it as
        /// notificationUniqueKey, and ProcessNotification polls api/notifications with the same
        /// value.
        /// </summary>
        private string? _uniqueNotificationKey;
        /// <summary>
        /// Text for PageTitle, set in OnAfterRenderAsync from the model name, else the app name,
        /// else a fixed fallback.
        /// </summary>
        private string _idPageTitle = null!;

        /// <summary>
        /// Setting this value also sends it to the JS function OpenSavingModal without awaiting the
        /// call. BuildRenderTree shows MMMethodSaveLoadingModal and hides the button bar while it
        /// is true.
        /// </summary>
        private bool isSaving
        {
            get
            {
                return _isSavingState;
            }
            set
            {
                _isSavingState = value;

                if (_isSavingState)
                {
                    JS.InvokeVoidAsync("OpenSavingModal", _isSavingState);
                }
                else
                {
                    JS.InvokeVoidAsync("OpenSavingModal", _isSavingState);
                }

            }
        }

        /// <summary>
        /// Replaced by every GetControlType call with a dictionary for the control that was just
        /// resolved. Renderers must read it right after calling GetControlType and before resolving
        /// the next control, or a component would receive another control's parameters.
        /// </summary>
        public IDictionary<string, object> ControlParameters { get; set; } = null!;
        [Parameter]
        public bool ChangeViewMode { get; set; }

        /// <summary>
        /// False hides the fields and buttons through ShowMethod. It becomes true once there is no
        /// autosaved data or the user has answered the recovery prompt.
        /// </summary>
        private bool _visibleMethod { get; set; } = false;

        /// <summary>
        /// Runs when the user accepts recovery. It fetches the stored values by model Oid (or "0")
        /// and ContextIdentity, then copies each stored value into the control with the same key,
        /// hides the prompt, waits briefly, enables storage and shows the form.
        /// </summary>
        private async Task RecoveryAutoSaveData()
        {
            MLocalStorage.AutoSavedMethod? saved = await MethodStorage!.RecoverPreloadedData(Model?.Oid.ToString() ?? "0", ContextIdentity);
            if (saved != null)
            {
                for (int i = 0; i <= Model.Controls.Count - 1; i++)
                {
                    BaseControl control = Model.Controls[i];
                    MLocalStorage.JsonControl jsonValue = saved.Controls.Find(c => c.Control == control.Key.ToString());
                    if (jsonValue != null)
                    {
                        string value = jsonValue.ValueString;
                        control.IsRecoveringData = true;
                        control.RecoveredData = value;
                        // Controls that observe another control keep the recovered value only in
                        // RecoveredData and IsRecoveringData. Only controls that observe nothing
                        // get the value assigned directly and raise a change.
                        if (!Model.IsObserverOfAnyControl(control))
                        {
                            string controlType = control.Type;
                            // For Multiple controls only the item value is set before raising the
                            // change. ValueString is not assigned.
                            if (controlType == "Multiple")
                            {
                                control.ControlValue?.item?.value = value;
                                control.RaiseValueChanged(value, true);
                            }
                            else
                            { 
                                control.ControlValue?.item?.value = value;
                                control.ValueString = value;
                                control.RaiseValueChanged(value, true);
                            }
                        }
                    }
                }
            }
            // The prompt is removed and storage is switched on only after all recovered values
            // have been raised and a 250 ms pause has passed.
            _hasPrealoadedData = false;
            await Task.Delay(250);
            MethodStorage.Enabled = true;
            _visibleMethod = true;
        }

        private string ShowMethod()
        {
            if (!_visibleMethod)
            {
                return "display:none;";
            }
            return "";
        }
        /// <summary>
        /// Runs when the user declines recovery and after a save whose workflow status is
        /// acceptable. It removes the stored values for this method and context, then ends exactly
        /// like RecoveryAutoSaveData.
        /// </summary>
        private async Task CleanAutoSave()
        {
            MethodStorage?.CleanPreloadedData(Model?.Oid.ToString() ?? "0", ContextIdentity);
            _hasPrealoadedData = false;
            await Task.Delay(250);
            MethodStorage.Enabled = true;
            _visibleMethod = true;
        }
        /// <summary>
        /// An async void method: callers continue before it completes, so it calls StateHasChanged
        /// itself. With no stored data, the form is shown and storage is enabled at once; otherwise
        /// the form stays hidden and the recovery prompt is rendered.
        /// </summary>
        private async void FindPreloadData()
        {
            _hasPrealoadedData = await MethodStorage!.HasPreloadedData(Model?.Oid.ToString() ?? "0", ContextIdentity);
            if (!_hasPrealoadedData)
            {
                _visibleMethod = true;
                MethodStorage.Enabled = true;
            }
            else
            {
                _visibleMethod = false;
            }
            StateHasChanged();
        }
        /// <summary>
        /// Decides on each parameter set whether a new definition must be loaded. No model means
        /// load now. Otherwise the Mode may be applied again, non-"method" StartKind values stop
        /// here, and a reload happens when Oid is positive and differs from the model's Oid (for
        /// example 5 against 7), or else when the model's DisplayKey differs from Key.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (_methodLoading)
                return;
            try
            {
                _methodLoading = true;

                // Runs before any load, so the Editable flag used by rendering and by
                // MethodSaveSuccess follows the current EditableAttribute.
                EditableOptionReview();

                if (Model == null)
                {
                    await GetMethod();
                }
                else
                {
                    if (ChangeViewMode)
                    {
                        await ViewModeReview();
                    }

                    // Grid editors and other non-"method" kinds never reload from a change of Oid
                    // or Key here.
                    if (!string.IsNullOrEmpty(StartKind) && StartKind != "method")
                    {
                        return;
                    }
                    if ((Model.Oid != Oid) && Oid > 0)
                    {
                        Model = null;
                        _razorGridControls.Clear();
                        await GetMethod();
                    }
                    else
                    {
                        if (Model.DisplayKey != Key)
                        {
                            Model = null;
                            _razorGridControls.Clear();
                            await GetMethod();
                        }
                    }
                }
            }
            finally
            {
                // _methodLoading stays set until some load has reached the point where GetMethod
                // sets _methodDone. Until then, later parameter sets return at the first check.
                if (_methodDone)
                {
                    _methodLoading = false;
                 }
            }
        }

        /// <summary>
        /// Gives the error summary the element id to point at for a control. Html controls point at
        /// their rich-text editable area, "&lt;ClientId&gt;-richtext_rte-editable".
        /// </summary>
        private string GetDataField(BaseControl control)
        {
            var result = control?.ClientId;
            if (control is HtmlControl)
            {
                result = $"{control.ClientId}-richtext_rte-editable";
            }
            return result;
        }

        /// <summary>
        /// Applied only when ChangeViewMode is true. Unlike GetMethod, it does not check
        /// Model.Editable and leaves _nameButtonMode unchanged. A Mode other than "readonly" or
        /// "editable" changes nothing.
        /// </summary>
        private async Task ViewModeReview()
        {
            if (Model != null)
            {
                if (Mode?.ToLower().Equals("readonly") == true)
                {
                    Model.ViewMode = MethodViewMode.Readonly;
                    _showButtons = false;
                    ChangeControls(MethodViewMode.Readonly);
                }

                if (Mode?.ToLower().Equals("editable") == true)
                {
                    Model.ViewMode = MethodViewMode.Editable;
                    _showButtons = true;
                    ChangeControls(MethodViewMode.Editable);
                }
            }
        }

        /// <summary>
        /// Resets the per-instance flags and subscribes StateHasChanged to State.ChangeState, which
        /// Dispose removes again. The decimal-digit setting is fetched from the server when it is
        /// not positive or equals 2.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Configurar autoguardado una vez y de forma idempotente
            if (MethodStorage != null && State?.SystemInfo != null)
            {
                MethodStorage.AutoSaveEnabled = State.SystemInfo.AutoSaveEnabled;
            }

            _idTitle = "";
            _razorGridControls.Clear();
            _readOnlyMode = false;
            showLoader = true;
            State.LoadingMethod = false;
            _methodDone = false;
            State.ChangeState += StateHasChanged;

            if (State.SystemInfo.DecimalDigits <= 0 || State.SystemInfo.DecimalDigits == 2)
            {
                EnsureDecimalDigitsFeature();
            }
        }

        /// <summary>
        /// Fire-and-forget (async void), so initialization does not wait for it. A response body
        /// such as "4" sets DecimalDigits to 4, a non-numeric body is ignored, and HTTP or network
        /// errors are only written to the console.
        /// </summary>
        private async void EnsureDecimalDigitsFeature()
        {
            try
            {
                var response = await HttpClient.GetAsync("api/systeminfo/getdecimaldigits");
                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    if (int.TryParse(result, out int decimaldigits))
                    {
                        State.SystemInfo.DecimalDigits = decimaldigits;
                    }

                }
                else
                {
                    Console.WriteLine($"Error: {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Loads the method definition from api/method for a normal page and from api/methodkey for
        /// a wizard or a load by key. State.LoadingMethod tells the app state that a method is
        /// loading; only this component's own load (_methodLoading) gates it, so another component
        /// loading at the same time does not hold it back. Whatever happens, the finally block
        /// restarts the autosave check and leaves Model non-null. A failed load therefore ends with
        /// an empty MethodVM, which renders the "no information" message.
        /// </summary>
        private async Task GetMethod()
        {
            // The load state is reset first so that no title, save result or completed-save flag
            // from a previous method carries over.
            _idTitle = "";
            saveMethodDone = false;
            WorkflowResult = null;
            // The context passed to the controls is taken again from this load's parameters.
            _methodContextInfo = null;

            try
            {
                // Callers set _methodLoading first, so without it this method only runs the
                // finally block.
                if (_methodLoading)
                {
                    if (!OpenFromModal)
                    {
                        // Clears the JS control references kept under "ControlsManager" for a page
                        // load. A form opened in a modal leaves them in place.
                        await JS.ControlsReferencesClear("ControlsManager");
                    }
                    // Clearing this makes OnAfterRenderAsync inject the custom scripts again for
                    // the newly loaded controls.
                    _customJSCodeIsLoaded = false;
                    State.LoadingMethod = true;
                    State.StateChanged();

                    string url = GetQuery();

                    // A plain page loads by Oid from api/method. Wizards and loads by key use
                    // api/methodkey with the key-based query from GetQuery.
                    url = (!IsWizard && !LoadByKey) ? "api/method?" + url : "api/methodkey?" + url;

                    _nameButtonMode = Localizer["Edit"];
                    ResponseHttpWrapper<MethodVM?> response = await Repository.Get<MethodVM>(url);
                    if (response != null)
                    {
                        if (!response.Error)
                        {
                            // Every caller clears Model before calling, so here the response model
                            // is taken. The view mode, button label and save label are set only
                            // when a model is taken.
                            if (Model == null || Model.Oid != response.Response.Oid)
                            {
                                Model = response.Response;

                                if (Model != null)
                                {
                                    // Gives the autosave storage the model whose values it
                                    // records.
                                    MethodStorage.Model = Model;

                                    // Null entries in Controls are only logged here. Later code
                                    // reads every entry of Controls.
                                    bool hasNullControls = Model.Controls.Any(c => c == null);
                                    if (hasNullControls)
                                    {
                                        Console.WriteLine("Modelo con controles nulos");
                                    }

                                    State.AutoSavedMethodOid = Model.Oid.ToString();

                                    // A freshly loaded model starts as not saved.
                                    saved = false;
                                    // Editable mode needs both Mode "editable" and an editable
                                    // model; otherwise the form opens read-only.
                                    if (Mode?.ToLower().Equals("readonly") == true || !Model.Editable)
                                    {
                                        Model.ViewMode = MethodViewMode.Readonly;
                                        _nameButtonMode = Localizer["Edit"];
                                        ChangeControls(MethodViewMode.Readonly);
                                    }
                                    if (Mode?.ToLower().Equals("editable") == true && Model.Editable)
                                    {
                                        Model.ViewMode = MethodViewMode.Editable;
                                        _nameButtonMode = Localizer["Cancel Edit"];
                                        ChangeControls(MethodViewMode.Editable);
                                    }

                                    // The Save and Cancel buttons are shown only for an editable
                                    // view.
                                    _showButtons = Model.ViewMode == MethodViewMode.Readonly ? false : true;
                                    // The exact value "GridMethodEditor" uses a fixed "Save"
                                    // label. Every other kind uses the server's SaveButtonText,
                                    // and both are passed through the localizer when rendered.
                                    if (StartKind == "GridMethodEditor")
                                    {
                                        SaveButtonLabel = "Save";
                                    }
                                    else
                                    {
                                        SaveButtonLabel = Model.SaveButtonText;
                                    }
                                }


                            }

                            // The breadcrumb context is registered only when AddtoBreadcrum is
                            // set. Cascade subscriptions are wired for every loaded model.
                            if (Model != null)
                            {
                                if (AddtoBreadcrum)
                                {
                                    AddMethodToContext();
                                }

                                ConfigureTriggers();
                            }
                        }
                        else
                        {
                            // A response flagged as an error ends with no model, and the finally
                            // block replaces it with an empty one.
                            Model = null;
                        }

                    }
                    else
                    {
                        Model = null;
                    }

                    // Set even when the load failed, so OnParametersSetAsync can release its
                    // reentrancy guard.
                    _methodDone = true;
                    // The heading id falls back to "pageTitle-action" when the model has no
                    // DisplayKey.
                    if (Model != null && Model.DisplayKey != null)
                    {
                        _idTitle = "pageTitle-" + Model?.DisplayKey;
                    }
                    else
                    {
                        _idTitle = "pageTitle-action";
                    }
                    if (Model != null && Model.Name != null)
                    {
                        _titleMethod = Model.Name.ToString();
                    }

                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // The standard WebAssembly authentication behaviour: Redirect sends the browser to
                // sign in again to obtain a token.
                exception.Redirect();
            }
            finally
            {
                if (OpenFromModal)
                {
                    if (!string.IsNullOrEmpty(IdModal))
                    {
                        await JS.InvokeVoidAsync("tabModal", IdModal);
                        await JS.InvokeVoidAsync("focusCloseModal", IdModal); //Focus in close button of the modal
                    }
                }
                
                // Autosave follows the system setting and defaults to on when no setting is
                // present. FindPreloadData is not awaited, so the recovery decision completes
                // after this method returns.
                await Task.Delay(10);
                MethodStorage.AutoSaveEnabled = State?.SystemInfo?.AutoSaveEnabled??true;
                FindPreloadData();
                State.LoadingMethod = false;
                if (Model == null)
                {
                    Model = new MethodVM();
                }

                StateHasChanged();
            }
        }

        //check if the element is editable
        private void EditableOptionReview()
        {
            // Does nothing without an attribute, so Editable keeps its last value. With conditions
            // present, Value is ignored and Editable is true only when every
            // ContextExists/Contains condition matches; other conditions leave the result
            // unchanged, so a list with only unknown conditions gives true.
            if (EditableAttribute != null)
            {
                bool valueEditable = true;
                if (EditableAttribute?.Value != null)
                {
                    // bool.Parse accepts only "true" or "false" in any letter case and throws on
                    // any other text.
                    valueEditable = bool.Parse(EditableAttribute?.Value);
                }

                var conditions = EditableAttribute?.Conditions;
                if (conditions != null && conditions.Count() > 0)
                {
                    bool isDynamic = true;
                    foreach (var condition in conditions)
                    {
                        string name = condition.Name;
                        string oper = condition.Operator;
                        string value = condition.Value;

                        // Name and operator are compared case-insensitively, so "contextexists"
                        // with "CONTAINS" also matches.
                        if (name.Equals("ContextExists", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (oper.Equals("Contains", StringComparison.InvariantCultureIgnoreCase))
                            {
                                isDynamic = isDynamic && ProcessConditionContextExists(value);
                            }
                        }
                    }

                    Editable = isDynamic;
                }
                else
                {
                    Editable = valueEditable;
                }
            }
        }

        // search  for the ContextXpath in the ContextExists attribute
        private bool ProcessConditionContextExists(string contextValues)
        {
            // Remove spaces from the comma-separated string.
            bool isDynamic = false;
            // Whitespace is removed before splitting, so "ORG, DEPT" becomes ["ORG", "DEPT"]. The
            // result is true when State.CurrentContext.XPath contains any of these codes as a
            // substring.
            Regex rx = new Regex(@"\s+");
            var onlyCodes = rx.Replace(contextValues, string.Empty);
            List<string> contexts = onlyCodes.Split(",").ToList();

            foreach (var item in contexts)
            {
                if (State.CurrentContext.XPath.Contains(item))
                {
                    isDynamic = true;
                    break;
                }
            }
            return isDynamic;
        }

        /// <summary>
        /// Fills the single _infoPage instance from the model and the app state's current context,
        /// records the method Oid, and hands the object to State.SetCurrentContext.
        /// </summary>
        private void AddMethodToContext()
        {
            if (Model == null)
            {
                return;
            }
            _infoPage.Name = Model.Name;
            _infoPage.Title = Model.Name;
            _infoPage.Description = Model.Description;
            _infoPage.SectionKey = State.CurrentContext.SectionKey;
            _infoPage.Xpath = State.CurrentContext.XPath;
            _infoPage.Identity = State.CurrentContext.Identity;
            _infoPage.RegionKey = State.CurrentContext.RegionKey;
            _infoPage.IsSection = false;
            // The breadcrumb is replaced only when the current XPath is exactly "SYSTEM_ROOT" and
            // the section is "NEW" or "HOME". All other contexts are appended.
            _infoPage.ReplaceBreadcrum = (State.CurrentContext.XPath == "SYSTEM_ROOT" && (State.CurrentContext.SectionKey == "NEW" || State.CurrentContext.SectionKey == "HOME")) ? true : false;
            State.SetCurrentMethodOid(Model.Oid);

            State.SetCurrentContext(_infoPage);
        }

        //get control to render
        private Type? GetControlType(BaseControl control)
        {
            // Resolves the component class by naming convention and, as a side effect, stamps the
            // method Oid on the control and rebuilds ControlParameters for it. A missing model, a
            // null control type or a type with no matching class all resolve to
            // MMNotImplementedControl.
            if (Model == null)
            {
                return Type.GetType(_nameSpaceComponents + "MMNotImplementedControl");
            }

            if (control.Type != null)
            {
                control.MethodOid = Model.Oid;
                ControlParameters = new Dictionary<string, object>();
                // MultipleControl instances receive the shared grid list. All controls receive the
                // same MethodContextInfo object.
                ControlParameters.Add("Parameters", new MMParametersControl
                {
                    Control = control,
                    Grids = control is MultipleControl ? _razorGridControls : null,
                    MethodContext = MethodContextInfo,
                    OnControlChange = EventCallback.Factory.Create(this, async () =>
                    {
                    }),
                    OnControlLoading = EventCallback.Factory.Create(this, async () =>
                    {
                    })
                });


                var typeControl = Type.GetType(_nameSpaceComponents + "MM" + control.Type + "Control");

                if (typeControl != null)
                {
                    return typeControl;
                }
                else
                {
                    return Type.GetType(_nameSpaceComponents + "MMNotImplementedControl");
                }
            }
            else
            {
                return Type.GetType(_nameSpaceComponents + "MMNotImplementedControl");
            }
        }

        /// <summary>
        /// Builds the load query in one of two shapes. For example, a key load with Key "K1",
        /// NodeId 0 and empty SectionKey and RegionKey gives key=K1, sectionKey=MYTASKS and
        /// regionKey=ITEMMENU plus the context values; nodeId is dropped because "0" is in
        /// _defaults. Values are encoded with HttpUtility.UrlEncode, which writes spaces as "+".
        /// </summary>
        private string GetQuery()
        {
            if (!IsWizard && !LoadByKey)
            {
                if (_datosQuery == null)
                    _datosQuery = new();
                _datosQuery["methodOid"] = Oid.ToString();
                _datosQuery["nodeId"] = NodeId.ToString();
                _datosQuery["contextXpath"] = ContextXpath;
                _datosQuery["contextIdentity"] = ContextIdentity;
                // Example: Oid 12, NodeId 0, ContextXpath "A" and ContextIdentity "B" give
                // methodOid=12, contextXpath=A and contextIdentity=B joined with "&".
                return string.Join("&", _datosQuery.Where(x => !_defaults.Contains(x.Value.ToLower())).Select(x => $"{x.Key}={HttpUtility.UrlEncode(x.Value)}").ToArray());
            }
            else
            {
                if (_datosQuery == null)
                    _datosQuery = new();
                _datosQuery["key"] = Key;
                _datosQuery["nodeId"] = NodeId.ToString();
                _datosQuery["contextXpath"] = ContextXpath;
                _datosQuery["contextIdentity"] = ContextIdentity;
                _datosQuery["sectionKey"] = String.IsNullOrEmpty(SectionKey) ? "MYTASKS" : SectionKey;
                _datosQuery["regionKey"] = String.IsNullOrEmpty(RegionKey) ? "ITEMMENU" : RegionKey;
                return string.Join("&", _datosQuery.Where(x => !_defaults.Contains(x.Value.ToLower())).Select(x => $"{x.Key}={HttpUtility.UrlEncode(x.Value)}").ToArray());
            }
        }

        /// <summary>
        /// Reads each control's current IsValidControl flag without running validation again,
        /// unlike OnValidateMethod. It sets Model.IsValid to true when no control is invalid and
        /// never sets it to false. Every await is on an already-completed Task.FromResult, so the
        /// task is complete when the method returns.
        /// </summary>
        private async Task<bool> IsValidMethod()
        {
            if (Model == null)
            {
                return await Task.FromResult(false);
            }

            if (Model?.Controls == null) return await Task.FromResult(false);
            bool isInvalid = Model!= null && Model.Controls.Any(c => c.IsValidControl == false);

            if (!isInvalid)
            {
                Model.IsValid = true;
            }

            return await Task.FromResult(!isInvalid);
        }

        /// <summary>
        /// Save button handler. The saving modal is opened before validation. When validation
        /// fails, the flags make OnAfterRenderAsync focus the error summary and the page modals are
        /// closed through JS; otherwise the save runs without moving to a next step.
        /// </summary>
        private async Task OnSubmitMethodAsync()
        {
            isSaving = true;
            StateHasChanged();
            bool modelValidation = await OnValidateMethod();

            if (!modelValidation)
            {
                savedFail = true;

                saveMethodDone = false;
                isSaving = false;
                JS.InvokeVoidAsync("BodyModalstate", false);
                StateHasChanged();
                return;
            }
            await SaveAsync(false);

            StateHasChanged();
        }

        /// <summary>
        /// Navigates to the current path with its last two segments removed. For example, "a/b/c/d"
        /// goes to "a/b". Any query string belongs to the last segment and is dropped with it.
        /// </summary>
        private async Task OnCancelMethodAsync()
        {
            string url = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
            string[] partials = url.Split('/');
            var cancelpath = partials.SkipLast(2);
            NavigationManager.NavigateTo(string.Join("/", cancelpath));
        }

        /// <summary>
        /// The label decides the direction. From "Edit", the form becomes editable and the autosave
        /// check runs again, so the recovery prompt can appear. From "Cancel Edit", the form
        /// returns to read-only and every known grid reloads its data and its grid, one after the
        /// other.
        /// </summary>
        private async Task OnChangeModeReadOnlyAsync()
        {

            if (_nameButtonMode == Localizer["Edit"])
            {
                _nameButtonMode = Localizer["Cancel Edit"];
                ChangeControls(MethodViewMode.Editable);
                _showButtons = true;
                _readOnlyMode = false;
                Model!.Editable = true;
                Model.ViewMode = MethodViewMode.Editable;
                FindPreloadData();
            }
            else
            {
                _nameButtonMode = Localizer["Edit"];
                ChangeControls(MethodViewMode.Readonly);
                _showButtons = false;
                _readOnlyMode = true;
                Model!.ViewMode = MethodViewMode.Readonly;

                if (_razorGridControls != null && _razorGridControls.Count > 0)
                {
                    foreach (MMMultipleControl gc in _razorGridControls)
                    {
                        await gc!.LoadDataAsync();
                        await gc!.ReloadGridControlAsync();
                    }
                }

            }
        }

        //enable or disable the fields depending on whether the method is in read-only mode or in edit mode
        private void ChangeControls(MethodViewMode option)
        {
            // Sets the same view mode on every control of the model.
            if (Model == null)
            {
                return;
            }
            foreach (var control in Model?.Controls)
            {
                control.ViewMode = option;
            }
        }

        /// <summary>
        /// Checking the model is valid controls
        /// </summary> 
        /// <returns></returns>
        private async Task<bool> OnValidateMethod()
        {
            // Calls IsValid on every control so that each control refreshes its IsValidControl and
            // message, then ANDs the results. The grid step runs regardless of the control
            // results, and an exception there also counts as invalid. The final result is stored
            // in Model.IsValid.
            if (Model == null)
            {
                return false;
            }
            bool result = true;

            foreach (var control in Model?.Controls)
            {
                control.IsValid();
                result = result && control.IsValidControl;
            }

            try
            {
                bool gridSaveOk = await TrySaveGridDirtyRowsAsync();
                if (!gridSaveOk)
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            Model.IsValid = result;

            return result;
        }

        /// <summary>
        /// Checks for messages to be shown after save click
        /// </summary>
        /// <returns></returns>
        private bool ShowWorkflowMessages()
        {
            // Returns false when there is no result yet. Otherwise it returns true when the result
            // carries messages, or when the last save did not succeed.
            if (WorkflowResult == null)
            {
                return false;
            }

            if (!IsWizard)
            {
                if (WorkflowResult.Messages.Count() > 0)
                {
                    return true;
                }
            }

            return WorkflowResult.Messages.Count() > 0 || !saved;
        }

        //Triggered when the user clicks the save buttons
        //This method collects the values of the controls and makes the request to the api
        //this is an asyn call. It begins with a non blocking robust endpoint
        //After the unique key has been genereted and POST to ther endpoint, it will keep polling the notification endpoint to know the
        //process has finished, then finish the async call showing the messages the process sent and navigating back if everything went well
        private async Task SaveAsync(bool toNext = false)
        {
            // The same GUID goes into the field, which BuildParameters sends, and into a local
            // copy, which is polled, so it must be assigned before the body is built. Any
            // exception, including a non-success POST, ends as a "not saved" warning.
            saved = false;
            _toNext = toNext;
            WorkflowResult = null;
            string uniqueNotificationKey = _uniqueNotificationKey = Guid.NewGuid().ToString();

            try
            {
                StateHasChanged();

                // The query string carries methodOid and the context again, in addition to the
                // form body.
                object query = GetQuerySave();
                if (IsWizard)
                {
                    // Must run before BuildParameters, because it writes the current step's values
                    // into the wizard XML that the body includes.
                    VirtualWizardState();
                }

                FormUrlEncodedContent content = await BuildParameters();
                HttpResponseMessage? response = await HttpClient?.PostAsync($"api/method/save?{query}", content);
                if (response == null || !response.IsSuccessStatusCode)
                {
                    throw new Exception(response?.ReasonPhrase ?? "Sorry! Something was wrong.");
                }

                await ProcessNotification(toNext, uniqueNotificationKey);
            }
            catch (HttpRequestException httpException) when (httpException.InnerException is TimeoutException)
            {
                await MethodNotSaved();
            }
            catch (Exception ex)
            {
                await MethodNotSaved();
            }

        }

        /// <summary>
        /// Polls every 2 s until a notification arrives or 120000 ms have passed, so at most 60
        /// requests are made, the first one 2 s after the POST. A non-success status or an empty
        /// body counts as "not ready yet". A timeout hands null to FinishSave.
        /// </summary>
        private async Task ProcessNotification(bool toNext, string uniqueNotificationKey)
        {

            int delay = 2000; //2 seconds
            int max = 120000; // 2 minutes
            int currentTime = 0;
            NotificationDto? notify = null;
            while (notify == null && currentTime < max)
            {
                await Task.Delay(delay);
                HttpResponseMessage? response = await HttpClient.GetAsync($"api/notifications/{uniqueNotificationKey}");
                if (response.IsSuccessStatusCode)
                {
                    string jsonResponse = await response.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(jsonResponse))
                    {
                        notify = JsonConvert.DeserializeObject<NotificationDto>(jsonResponse);
                    }
                }
                currentTime += delay;
            }

            await FinishSave(toNext, notify);
        }

        private bool ShowBackDrop = false;
        /// <summary>
        /// Turns the polling outcome into WorkflowResult. With no notification there is no result:
        /// a plain page shows the delay toast, stops saving and navigates away; a modal only shows
        /// the toast; a wizard stops saving and shows its own toast. Otherwise the notification
        /// Metadata JSON becomes WorkflowResult, or an empty result when the JSON is null.
        /// </summary>
        private async Task FinishSave(bool toNext, NotificationDto? notification)
        {
            try
            {
                if (notification == null)
                {
                    if (!IsWizard)
                    {
                        if (!OpenFromModal)
                        {
                            // Blazored.Toast measures Timeout in seconds, so this warning stays
                            // for 20 seconds with a progress bar.
                            toastService?.ShowToast(ToastLevel.Warning, Localizer["The processing is taking longer than expected, but will be addressed shortly. If you have created a new task, please check your email notifications. In the meantime, you are welcome to browse or engage in other activities. We suggest waiting a few minutes before returning to your tasks or another section of your interest, where you will find the information you are expecting."], settings => { settings.Timeout = 20; settings.ShowProgressBar = true; });
                            isSaving = false;
                            ShowBackDrop = false;
                            TryNavigate();
                        }
                        else
                        {
                            toastService?.ShowToast(ToastLevel.Warning, Localizer["The processing is taking longer than expected, but will be addressed shortly. If you have created a new task, please check your email notifications. In the meantime, you are welcome to browse or engage in other activities. We suggest waiting a few minutes before returning to your tasks or another section of your interest, where you will find the information you are expecting."], settings => { settings.Timeout = 20; settings.ShowProgressBar = true; });
                        }
                    }
                    else
                    {
                        isSaving = false;
                        toastService?.ShowToast(ToastLevel.Warning, Localizer["The processing is taking longer than expected, but will be addressed shortly. Please wait a few minutes before refreshing your screen to access the desired information. It is not necessary to repeat the action already performed for the same information elements."], settings => { settings.Timeout = 20; settings.ShowProgressBar = true; });

                    }
                }
                else
                {
                    WorkflowResult = JsonConvert.DeserializeObject<MWorkflowResult>(notification.Metadata) ?? new MWorkflowResult();
                }
            }
            catch (Exception ex)
            {
                await MethodNotSaved("Error");
            }
            finally
            {
                // With messages, the render refreshes so the saving modal can show them. Without
                // messages, a modal form tells its owner that data changed and then asks it to
                // close. An acceptable status also clears the autosaved values; that call is not
                // awaited.
                saveMethodDone = true;
                if (WorkflowResult != null && WorkflowResult.Messages != null && WorkflowResult.Messages.Count() > 0)
                {
                    StateHasChanged();
                }
                else
                {
                    if (OpenFromModal)
                    {
                        await SaveOwnerModal();
                        await CloseOwnerModal();
                    }
                }

                if (WorkflowResult.HasAnAcceptableStatus())
                {
                    CleanAutoSave();
                }
            }
        }

        /// <summary>
        /// Does nothing when CanReturnBack is false. Otherwise it maps the current section to a
        /// start page: for example "MYITEMS" goes to /myitems, and "NEW", an unknown key or a
        /// missing state goes to "/".
        /// </summary>
        private void TryNavigate()
        {
            if (!CanReturnBack()) return;

            string skey = State?.CurrentContext.SectionKey ?? "NEW";
            switch (skey)
            {
                case "HELP":
                    NavigationManager.NavigateTo("/help");
                    break;
                case "MYITEMS":
                    NavigationManager.NavigateTo("/myitems");
                    break;
                case "EXPLORER":
                    NavigationManager.NavigateTo("/explorer/types");
                    break;
                case "MYTASKS":
                    NavigationManager.NavigateTo("/MyTasks");
                    break;
                case "NEW":
                default:
                    NavigationManager.NavigateTo("/");
                    break;
            }
        }

        /// <summary>
        /// Callback from MMMethodSaveLoadingModal once the user acknowledges the result. A wizard
        /// moves on only when canContinue is true, a modal form never moves on and closes its owner
        /// only when canContinue is true, and a plain page uses the remembered _toNext. Saving
        /// state ends in every case.
        /// </summary>
        private async Task OnSaving(bool canContinue)
        {
            if (IsWizard)
            {
                if (canContinue)
                {
                    await ProcessStatusAndMessagesAsync(_toNext);
                }
                else
                {
                    await ProcessStatusAndMessagesAsync(false);
                }
            }
            else
            {
                if (OpenFromModal)
                {
                    await ProcessStatusAndMessagesAsync(false);
                    if (canContinue)
                    {
                        await CloseOwnerModal();
                    }
                }
                else
                {
                    await ProcessStatusAndMessagesAsync(_toNext);
                }
            }
            isSaving = false;
            ShowBackDrop = false;
        }

        //this method notifies the owner modal there has been changes 
        private async Task SaveOwnerModal()
        {
            // Only the four grid editor spellings of StartKind notify the owner through
            // OnMethodSaved. Other kinds do nothing here.
            switch (StartKind)
            {
                case "GridEditor":
                case "grideditor":
                case "GridMethodEditor":
                case "gridmethodeditor":
                    await OnMethodSaved.InvokeAsync(true);
                    break;
            }
        }
        /// <summary>
        /// Only the four grid editor spellings of StartKind raise OnCloseModalAfterSave. Other
        /// kinds leave the owner modal open.
        /// </summary>
        private async Task CloseOwnerModal()
        {
            switch (StartKind)
            {
                case "GridEditor":
                case "grideditor":
                case "GridMethodEditor":
                case "gridmethodeditor":
                    // the method saved, change the status of modal 
                    await OnCloseModalAfterSave.InvokeAsync(false);
                    break;
            }
        }

        /// <summary>
        /// Copies the navigation flags from the result, then handles its status. "Success" and
        /// "Warning" go to MethodSaveSuccess. "Error" and "Validation" toast each message, or a
        /// generic text when there are none, and then report the method as not saved. Any other
        /// status is reported as not saved.
        /// </summary>
        private async Task ProcessStatusAndMessagesAsync(bool toNext)
        {
            statusOperation = WorkflowResult.Status;
            refreshContext = WorkflowResult.RefreshContext;
            redirectToMyTasks = WorkflowResult.CanNavigateToAssignedTask;

            var localizer = Localizer["Operation completed successfully"];
            var localizerError = Localizer["We are sorry. An unexpected error has occurred. Please try the operation later or report the incident through the appropriate option in the system."];
            var authState = await authenticationState;
            // Without an authentication state the user is treated as not an administrator.
            bool isAdmin = authState?.User.IsAdministratorUser() ?? false;

            switch (WorkflowResult.Status)
            {
                case "Success":
                case "Warning":
                    if (WorkflowResult.Oid.HasValue)
                    {
                        // A missing result Oid reaches MethodSaveSuccess as 0 through
                        // GetValueOrDefault.
                        MethodSaveSuccess(localizer, toNext, WorkflowResult.Status, isAdmin, WorkflowResult.Oid.GetValueOrDefault(), WorkflowResult.QueueOid);
                    }
                    else
                    {
                        if (IsValidSaveStatus())
                        {
                            MethodSaveSuccess(localizer, toNext, WorkflowResult.Status, isAdmin, WorkflowResult.Oid.GetValueOrDefault(), WorkflowResult.QueueOid);
                        }
                        else
                        {
                            MethodNotSaved();
                        }
                    }
                    break;
                case "Error":
                    if (WorkflowResult.Messages != null && WorkflowResult.Messages.Length > 0)
                    {
                        ProcessWFMessagesToastr();
                    }
                    else
                    {
                        toastService?.ShowError(localizerError);
                    }
                    MethodNotSaved();
                    break;
                case "Validation":
                    if (WorkflowResult.Messages != null && WorkflowResult.Messages.Length > 0)
                    {
                        ProcessWFMessagesToastr();
                    }
                    else
                    {
                        toastService?.ShowWarning(localizerError);
                    }
                    MethodNotSaved();
                    break;
                default:
                    MethodNotSaved();
                    break;
            }
        }

        /// <summary>
        /// Descriptions are HTML-decoded before display. Only messages with status "Error" (shown
        /// as errors) or "Validation" (shown as warnings) produce a toast; other statuses are
        /// ignored.
        /// </summary>
        void ProcessWFMessagesToastr()
        {
            foreach (var message in WorkflowResult.Messages)
            {
                string description = System.Net.WebUtility.HtmlDecode(message.Description?.OrEmpty(""));
                if (message.Status == "Error")
                {
                    toastService?.ShowError(description);
                }
                if (message.Status == "Validation")
                {
                    toastService?.ShowWarning(description);
                }
            }
        }
        async void FocusWorkflowResult()
        {
            if (!redirectToMyTasks && WorkflowResult != null && WorkflowResult.Messages != null && WorkflowResult.Messages.Length > 0)
            {
                await JS.FocusWorkflowResult();
            }
        }
        private bool IsValidSaveStatus()
        {
            // Exact, case-sensitive comparison, so "success" in lower case does not count.
            return WorkflowResult.Status.Equals("Success") || WorkflowResult.Status.Equals("Warning");
        }

        //execute this method to close the modal of loader
        private async Task MethodNotSaved(string status = "Warning")
        {
            // Closes the loading modal by clicking its close selector through JS, then shows the
            // "not saved" toast: a warning by default, an error for any other status. It also
            // resets saved and isSaving. Several callers do not await it.
            await JS.ElementClick(_coSelectorModalLoadingClose);

            if (status == "Warning")
            {
                toastService.ShowWarning(Localizer["The method was not saved."]);
            }
            else
            {
                toastService.ShowError(Localizer["The method was not saved."]);
            }
            saved = false;
            isSaving = false;
        }

        //execute this method to a alert message of the Method
        private Message[] GetMessage(string status, string description)
        {
            Message message = new Message();
            message.Description = description;
            message.Status = status;
            return new[] { message };
        }

        /// <summary>
        /// Shows the success toast, or for "Warning" a warning to administrators and a success to
        /// everyone else. It marks the form saved and returns an editable form to read-only. A
        /// plain page that may go back opens the assigned task (queueOid 3 and oid 42 give
        /// "/mytasks/3/42") or the previous breadcrumb context, refreshed when the result asks for
        /// it. A wizard raises OnWizardClickSave instead.
        /// </summary>
        private void MethodSaveSuccess(string msgSave, bool toNext, string status, bool isAdmin, int oid, int queueOid)
        {
            if (status == "Success")
                toastService.ShowSuccess(Localizer[msgSave]);

            if (status == "Warning")
            {
                //si el usuario es admin mostrar el mensaje sino disfrazarlo de OK
                if (isAdmin)
                {
                    toastService.ShowWarning(Localizer[msgSave]);
                }
                else
                {
                    toastService.ShowSuccess(Localizer[msgSave]);
                }

            }
            saved = true;

            if (Model?.Editable == true || Editable)
            {
                if (!_readOnlyMode)
                {
                    // Not awaited, so the grid reloads of the read-only switch can still be
                    // running while navigation starts.
                    OnChangeModeReadOnlyAsync();
                }
            }
            if (!IsWizard)
            {
                if (CanReturnBack())
                {
                    if (redirectToMyTasks)
                    {
                        NavigationManager.NavigateTo($"/mytasks/{queueOid}/{oid}");
                    }
                    else
                    {
                        if (refreshContext)
                        {
                            State?.Breadcrumb.NavigateToPreviousContext(true);
                        }
                        else
                        {
                            State?.Breadcrumb.NavigateToPreviousContext(false);
                        }
                    }
                }
            }
            if (IsWizard)
            {
                OnWizardClickSave.InvokeAsync((Model, toNext, IsWizardEndStep));
            }
        }

        /// <summary>
        /// Going back is allowed only for a page that is in the breadcrumb, not embedded in a view,
        /// and not opened in a modal.
        /// </summary>
        private bool CanReturnBack()
        {
            return AddtoBreadcrum && !IsFromView && !OpenFromModal;
        }

        /// <summary>
        /// Example: Oid 12, empty ContextXpath and ContextIdentity "ID" give
        /// "methodOid=12&amp;contextIdentity=ID", because empty values are in _defaults. Without a
        /// model the query is empty.
        /// </summary>
        private object GetQuerySave()
        {
            if (Model == null)
            {
                return "";
            }
            Dictionary<string, string> _datosQueryLocal = new()
            {
                ["methodOid"] = Model.Oid.ToString(),
                ["contextXpath"] = ContextXpath,
                ["contextIdentity"] = ContextIdentity
            };
            return string.Join("&", _datosQueryLocal.Where(x => !_defaults.Contains(x.Value.ToLower())).Select(x => $"{x.Key}={HttpUtility.UrlEncode(x.Value)}").ToArray());
        }

        /// <summary>
        /// Records the current step in the shared wizard state before a save: its key and visible
        /// index, the value of every control listed in the step's metadata, and a SavedStep flag.
        /// It then resets the steps that must be saved again. If no step has this Key, the index is
        /// -1, the list indexer throws, and SaveAsync reports the save as failed.
        /// </summary>
        private void VirtualWizardState()
        {
            WizardState?.PreloadMetadata();
            // CurrentIndexWizard counts the visible steps; the step is found in the full list by its key.
            int stepIndex = WizardState?.Steps.FindIndex(s => s.Key == Key) ?? -1;
            // The step object is kept so that control values are written into this step's own
            // metadata.
            var step = WizardState?.Steps[stepIndex];

            WizardState?.SetMetadataValue("stepKey", Key);
            WizardState?.SetMetadataValue("CurrentIndex", CurrentIndexWizard);

            var controlsToSave = WizardState?.Steps[stepIndex].Metadata.Controls!;
            if (controlsToSave is not null)
            {
                // Controls listed in the step but absent from the model are skipped. Values come
                // from GetControlValueByType, so a numeric zero is stored as 0.
                for (int i = 0; i < controlsToSave!.Count; i++)
                {
                    var index = Model!.Controls.FindIndex(c => c.Key == controlsToSave[i].Key!);
                    if (index < 0)
                    {
                        continue;
                    }
                    var control = Model.Controls[index];
                    if (control is not null)
                    {
                        step?.SetMetadataValue(control.Key, GetControlValueByType(control));
                    }
                }
            }

            // Marked as saved before FindMandatorySteps runs, so a step that lists its own key
            // under MandatoryAfterSave ends as not saved.
            WizardState?.Steps[stepIndex]?.SetMetadataValue("SavedStep", "true");

            FindMandatorySteps(WizardState!, stepIndex);

            // BuildParameters reads WizardState.XmlManager.Xml right after this method returns.
            WizardState.ResetXmlManager();
        }

        /// <summary>
        /// Returns the control's typed value. MONEY and NUMERIC values equal to zero become the
        /// integer 0, so 0.00m is stored as 0. Convert.ToDecimal turns a null value into 0, so an
        /// empty numeric control also gives 0. A null control gives "".
        /// </summary>
        private object GetControlValueByType(BaseControl control)
        {
            object value = "";
            if (control is null)
            {
                return value;
            }
            switch (control.DataType)
            {
                case "MONEY":
                case "NUMERIC":
                    value = control.GetValueByType();

                    if (Convert.ToDecimal(control.GetValueByType()) == 0.0m)
                    {
                        value = 0;
                    }
                    break;

                default:
                    value = control.GetValueByType();
                    break;
            }

            return value;
        }

        /// <summary>
        /// Reads the comma-separated step keys in the current step's MandatoryAfterSave attribute.
        /// For example, with "S2,S3" where S2 was already saved, one warning names S2 and both
        /// steps are reset to SavedStep "false". Keys are matched exactly and not trimmed, so " S3"
        /// would not match S3.
        /// </summary>
        private void FindMandatorySteps(Metis.Domain.Common.Language.Wizard wizard, int currentIndex)
        {
            string? value = wizard?.Steps[currentIndex]?.GetAttributeValue("MandatoryAfterSave");
            if (value != null && value.Length > 0)
            {
                string[] validators = value.Split(',');
                foreach (string key in validators)
                {
                    foreach (Step step in wizard!.Steps)
                    {
                        if (step.Key == key)
                        {
                            var savedStep = step.Metadata.GetOrAddControl("SavedStep").Value ?? "false";
                            if (savedStep.ToLowerInvariant() == "true")
                            {
                                toastService?.ShowWarning($"{step.Name}" + Localizer[" step must be processed again"]);
                            }

                            step.SetMetadataValue("SavedStep", "false");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the form body for the save POST. The first fields are methodOid, the context, the
        /// notification key and, in a wizard, the escaped wizard XML and display key. After them
        /// comes one field per control. Read-only controls send their decimal string for MONEY and
        /// NUMERIC and their plain string otherwise; input controls send their value by type.
        /// Radio buttons with no value are omitted.
        /// </summary>
        private async Task<FormUrlEncodedContent> BuildParameters()
        {
            // Without a model the result is null.
            if (Model == null)
            {
                return null!;
            }
            var datos = new List<KeyValuePair<string?, string?>>();
            datos.Add(new KeyValuePair<string?, string?>("methodOid", Model.Oid.ToString()));
            datos.Add(new KeyValuePair<string?, string?>("contextXpath", ContextXpath));
            datos.Add(new KeyValuePair<string?, string?>("contextIdentity", ContextIdentity));
            // The key is present only after SaveAsync has set it. Other callers, such as
            // CopyAsSaveValues, see the key of the last save, if any.
            if (_uniqueNotificationKey != null)
            {
                datos.Add(new KeyValuePair<string?, string?>("notificationUniqueKey", _uniqueNotificationKey));
            }
            if (IsWizard)
            {
                // The XML is escaped here and then form-encoded a second time by
                // FormUrlEncodedContent.
                datos.Add(new KeyValuePair<string?, string?>("wizardState", Uri.EscapeUriString(WizardState.XmlManager.Xml)));
                datos.Add(new KeyValuePair<string?, string?>("wizardDisplayKey", WizardDisplayKey));
            }
            foreach (var control in Model?.Controls!)
            {
                string value = null!;
                // Read-only controls are handled entirely inside this block and skip the type
                // switch below. Input controls fall through to it.
                if (control is InputControlBase || control is ReadOnlyControl)
                {
                    if (control is ReadOnlyControl)
                    {
                        var dataTypeReadControl = control?.DataType;

                        switch (dataTypeReadControl)
                        {
                            case "MONEY":
                            case "NUMERIC":
                                value = control.ValueDecimalStr;
                                break;
                            default:
                                value = control.ValueString;
                                break;
                        }

                        dataTypeReadControl = null!;
                        datos.Add(new KeyValuePair<string?, string?>(control?.Key, value));
                        continue;
                    }
                }
                // A radio group with nothing chosen is left out of the body, so the key is not
                // sent at all.
                if (control is RadioControl && string.IsNullOrEmpty(control.ValueString))
                {
                    continue;
                }
                // File values are URL-encoded here and form-encoded again by
                // FormUrlEncodedContent, and so are XML and HTML values. Money and numeric values
                // use decimal.ToString, which follows the current culture: 1234.5m becomes
                // "1234.5" under the invariant culture and "1234,5" where a comma is the decimal
                // separator.
                switch (control)
                {
                    case FileControl:

                        if (!string.IsNullOrEmpty(control.ValueString))
                        {
                            var filesValue = FileValueManager.GetItem(control.ValueString);

                            if (filesValue != null)
                            {
                                if (filesValue.Files.Count > 0)
                                {
                                    var idx = 0;
                                    foreach (FileValueInfo fileValue in filesValue.Files)
                                    {
                                        // Files marked for deletion are reported to the browser
                                        // helper while the body is being built, so building the
                                        // body has this JS side effect.
                                        if (fileValue.ToBeDelete)
                                        {
                                            await JS!.InvokeVoidAsync("mmJs.dotNetHelper.fileChangeRemove", control.ClientId, Model!.Prefix, fileValue);
                                        }

                                        idx++;
                                    }
                                }
                                else
                                {
                                    // A file value whose file list is empty is cleared, so an
                                    // empty string is sent for it.
                                    control.ValueString = "";
                                }
                            }

                        }
                        value = WebUtility.UrlEncode(control?.ValueString);
                        break;
                    case XmlControl or HtmlControl:
                        value = WebUtility.UrlEncode(control?.ValueString);
                        break;
                    case MoneyControl or NumericControl:
                        var decimalValue = control.GetStrongValueByType<decimal>();
                        value = decimalValue.ToString();
                        break;
                    default:
                        value = control?.GetValueByType()?.ToString()!;
                        break;
                }
                datos.Add(new KeyValuePair<string?, string?>(control?.Key, value));
            }
            return new FormUrlEncodedContent(datos);

        }

        /// <summary>
        /// Wired as the change callback of heading controls. It marks the form unsaved and
        /// refreshes Model.IsValid from the current control flags.
        /// </summary>
        protected async Task ControlChange()
        {
            saved = false;
            await IsValidMethod();
        }

        /// <summary>
        /// Finishing (toNext on the end step) requires every visible step except the last to have
        /// SavedStep "true" in any letter case; with four visible steps, the first three are
        /// checked. Validation and saving then follow the same path as OnSubmitMethodAsync, and an
        /// exception is shown as a five-second warning using its message as the localization key.
        /// </summary>
        private async Task onWizardSave(MethodVM model, bool toNext, bool isWizardEndStep)
        {
            if (model == null) return;
            if (toNext && isWizardEndStep)
            {
                List<Step>? visibleSteps = WizardState?.GetVisibleSteps().ToList();
                if (visibleSteps != null)
                {
                    for (int i = 0; i < visibleSteps.Count - 1; i++)
                    {
                        string savedStep = visibleSteps[i].Metadata.GetOrAddControl("SavedStep").Value ?? "";
                        if (savedStep.ToLowerInvariant() != "true")
                        {
                            toastService.ShowWarning(Localizer["All steps must be completed to finish the wizard"]);
                            return;
                        }
                    }
                }
            }
            if (Model == null) return;

            try
            {
                isSaving = true;
                bool modelValidation = await OnValidateMethod();
                if (!modelValidation)
                {
                    savedFail = true;
                    saveMethodDone = false;
                    isSaving = false;
                    JS.InvokeVoidAsync("BodyModalstate", false);
                    return;
                }
                await SaveAsync(toNext);
            }
            catch (Exception e)
            {
                toastService.ShowWarning($"{Localizer[e.Message]}", settings => { settings.Timeout = 5; settings.ShowProgressBar = true; });
            }
        }

        /// <summary>
        /// In the implementation of the wizard method is not allowed to modify the original values of the method model
        /// The wizard shared object is used as the model of the wizard
        /// After the triggered event for some control happened, you must check what type of wizard implentation you are facing
        /// and assign the value to the right object
        /// </summary>
        /// <param name="model"></param>
        private void onWizardPrevius(MethodVM model)
        {
            if (model == null) return;
            OnWizardClickPrevius.InvokeAsync(model);
        }

        /// <summary>
        /// Only raises OnWizardClickCancel without awaiting it. No state is changed here.
        /// </summary>
        private void onWizardCancel()
        {
            OnWizardClickCancel.InvokeAsync();
        }

        //read the cascade events of each control
        private void ConfigureTriggers()
        {
            // For a control B with a trigger on key A, A.Subscribe(B) is called. For a control A
            // with a listener on key B, A.Subscribe(B) is also called, so both declarations link
            // the same pair in the same direction. Keys that match no control are ignored, and any
            // exception is only logged.
            try {
                foreach (var control in Model?.Controls)
                {
                    if (control.Triggers != null)
                    {
                        foreach (var trigger in control.Triggers)
                        {
                            BaseControl? controlToListen = Model.Controls.Find(c => c.Key == trigger.ControlKey);
                            if (controlToListen != null)
                            {
                                controlToListen.Subscribe(control);
                            }
                        }
                    }
                    if (control.Listeners != null)
                    {
                        foreach (var listener in control.Listeners)
                        {
                            BaseControl? controlListener = Model.Controls.Find(c => c.Key == listener.ControlKey);
                            if (controlListener != null)
                            {
                                control.Subscribe(controlListener);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Fills MaxLength only when it is not already positive: 255 for email and text, 2000 for
        /// URL, 10,000,000 for HTML, and 10,000 for text area, XML and any other input. It runs on
        /// every render, but after the first pass MaxLength is positive, so later passes leave it
        /// unchanged.
        /// </summary>
        private void ReviewMaxLength(InputControlBase input)
        {
            if (input.MaxLength > 0) return;
            switch (input)
            {
                case EmailControl:
                case TextControl:
                    input.MaxLength = 255;
                    break;
                case UrlControl:
                    input.MaxLength = 2000;
                    break;
                case HtmlControl:
                    input.MaxLength = 10_000_000;
                    break;
                case TextAreaControl:
                case XmlControl:
                default:
                    input.MaxLength = 10_000;
                    break;
            }
        }

        /// <summary>
        /// Method to check if any controls have associated javascript and asynchronously load
        /// that information to the JSRunner
        /// </summary>
        /// <returns></returns>
        private async Task ConfigureCustomJs()
        {
            // Builds one script for the whole form. For each control it declares two variables,
            // "$Key" and "ctrlKey", that point at the element with its ClientId and carry Oid,
            // key, type, data type, view mode and prefix. Then every control's CustomJSCode is
            // appended. For key "Name" and client id "c1" this gives "var $Name =
            // document.querySelector('#c1');". Nothing is sent when no control has custom code.
            CustomJSCode = "";

            bool areJsCode = Model.Controls.Any(c => string.IsNullOrWhiteSpace(c.CustomJSCode) == false);

            if (Model?.Controls?.Count > 0)
            {
                if (areJsCode)
                {
                    if (!_customJSCodeIsLoaded)
                    {
                        string variables = Environment.NewLine + "";
                        foreach (var control in Model?.Controls)
                        {
                            string dolarVar = $"var ${control.Key} = document.querySelector('#{control.ClientId}');{Environment.NewLine}";
                            dolarVar += $"${control.Key}.Oid = {control.Oid};{Environment.NewLine}";
                            dolarVar += $"${control.Key}.Key = '{control.Key}';{Environment.NewLine}";
                            dolarVar += $"${control.Key}.type = '{control.Type}';{Environment.NewLine}";
                            dolarVar += $"${control.Key}.dType = '{control.DataType}';{Environment.NewLine}";
                            dolarVar += $"${control.Key}.viewMode = '{control.ViewMode}';{Environment.NewLine}";
                            dolarVar += $"${control.Key}.methodPrefix = '{control.Prefix}';{Environment.NewLine}";

                            string ctrlVar = $"var ctrl{control.Key} = document.querySelector('#{control.ClientId}');{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.Oid = {control.Oid};{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.Key = '{control.Key}';{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.type = '{control.Type}';{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.dType = '{control.DataType}';{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.viewMode = '{control.ViewMode}';{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.methodPrefix = '{control.Prefix}';{Environment.NewLine}";

                            variables = variables + dolarVar + Environment.NewLine + ctrlVar + Environment.NewLine;
                        }
                        CustomJSCode = variables + "\n";

                        string jsCode = string.Empty;
                        foreach (var control in Model?.Controls)
                        {
                            jsCode = jsCode + control.CustomJSCode + "\n";
                        }

                        CustomJSCode = CustomJSCode + jsCode + "\n";
                    }
                }
            }
            if (areJsCode)
            {
                if (!String.IsNullOrEmpty(CustomJSCode))
                {
                    // The script is sent under the model prefix, and only after a successful send
                    // is it marked as loaded.
                    await JS.mmMethodLoadJs(Model?.Prefix, CustomJSCode);
                    _customJSCodeIsLoaded = true;
                }
            }
        }

        //Set the trigger and listener references once they have been loaded in the dom
        private async Task TriggerAssosiateChanges()
        {
            // Runs only when the custom script was loaded, which requires at least one control
            // with custom code. For each control, trigger controls of type "select" whose value is
            // not "-1", "" or "0" get a "change" event, and then every listener control gets a
            // "change" event, so cascades start from the loaded values.
            if (_customJSCodeIsLoaded && Model.Controls.Count > 0)
            {
                foreach (BaseControl control in Model.Controls)
                {
                    if (control.Triggers != null && control.Triggers.Count > 0)
                    {
                        Dictionary<string, string> selectControls = new();
                        foreach (CascadeEvent trigger in control.Triggers)
                        {
                            BaseControl? controlTrigger = Model.Controls.Where(c => c.Key == trigger.ControlKey).FirstOrDefault();
                            if (controlTrigger != null && controlTrigger.Type.ToLower() == "select")
                            {
                                if (controlTrigger.ValueString != "-1" && controlTrigger.ValueString != "" && controlTrigger.ValueString != "0")
                                {
                                    // Keyed by the select's client id, so two selects that hold
                                    // the same value are both triggered.
                                    selectControls[controlTrigger.ClientId] = controlTrigger.ValueString;
                                }
                            }

                            // The trigger reference is cleared before the next trigger is
                            // examined.
                            controlTrigger = null;
                        }

                        if (selectControls.Count > 0)
                        {
                            foreach (KeyValuePair<string, string> entry in selectControls)
                            {
                                if (!string.IsNullOrEmpty(entry.Value))
                                {
                                    await JS.InvokeVoidAsync("mmJs.dotNetHelper.trigger", ("#" + entry.Key), "change");
                                }
                            }
                        }

                        selectControls = null!;
                    }

                    if (control.Listeners != null && control.Listeners.Count > 0)
                    {
                        foreach (CascadeEvent listener in control.Listeners)
                        {
                            BaseControl? controlListener = Model.Controls.Where(c => c.Key == listener.ControlKey).FirstOrDefault();
                            if (controlListener != null)
                            {
                                await JS.InvokeVoidAsync("mmJs.dotNetHelper.trigger", ("#" + controlListener.ClientId), "change");
                            }
                            controlListener = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Failures to move focus to the error summary are ignored.
        /// </summary>
        private async Task OnFocusValidationSummaryAsync()
        {
            try
            {
                await JS.FocusValidationSummary();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs after every render. It drops the loader flag for the next render, rechecks a form
        /// flagged invalid, focuses the error summary once after a failed submit, retries the
        /// custom script until it is loaded, chooses the page title, and focuses the heading on the
        /// first render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            showLoader = false;

            // Model.IsValid is false only after a failed validation. IsValidMethod sets it back to
            // true once every control reports valid, so a corrected form stops counting as
            // invalid.
            bool isInvalid = Model?.IsValid == false;
            if (isInvalid)
                isInvalid = !await IsValidMethod();

            if (isInvalid && savedFail)
            {
                await OnFocusValidationSummaryAsync();
                savedFail = false;
                saveMethodDone = false;
            }

            if (!_customJSCodeIsLoaded)
            {
                await LoadCustomJs();
            }

            if (Model != null)
            {
                if (!String.IsNullOrEmpty(Model.Name))
                {
                    _idPageTitle = Model.Name;
                }
            }
            else
            {
                if (State != null)
                {
                    if (!String.IsNullOrEmpty(State.AppName))
                    {
                        _idPageTitle = State.AppName;
                    }
                }
            }
            if (String.IsNullOrEmpty(_idPageTitle))
            {
                _idPageTitle = "ErgoBPM";
            }

            if (firstRender)
            {
                if (_idTitle.IsUseful())
                    JS?.InvokeVoidAsync("generics.focusHeader", _idTitle);
            }
        }

        //this method handles an action row of a multiple
        private async Task RowActionsHandleButton(ActionButton action)
        {
            // Stamps the node id and context onto the action before forwarding it to the owner.
            // The callback is not awaited.
            action.Oid = NodeId;
            action.Identity = ContextIdentity;
            action.XPath = ContextXpath;
            OnSelectRowAction.InvokeAsync(action);
        }

        /// <summary>
        /// Clears the JS control references under the model prefix without awaiting, and
        /// unsubscribes from State.ChangeState so the app state no longer re-renders this
        /// component.
        /// </summary>
        public void Dispose()
        {
            if (Model != null)
            {
                JS.ControlsReferencesClear(Model?.Prefix);
            }
            State.ChangeState -= StateHasChanged;
        }

        /// <summary>
        /// Waits 100 ms, then asks the browser how many control references are registered under the
        /// model prefix. Only when that count equals the number of controls does it inject the
        /// scripts and fire the cascades. For example, with 8 controls and 7 references it does
        /// nothing and a later render tries again.
        /// </summary>
        private async Task LoadCustomJs()
        {
            if (Model == null)
            {
                return;
            }
            if (Model?.Controls == null || Model.Controls.Count == 0)
            {
                return;
            }

            await Task.Delay(100);
            int referencesCount = await JS.ControlsReferencesCount(Model?.Prefix);
            if (referencesCount == Model?.Controls.Count && !_customJSCodeIsLoaded)
            {
                await ConfigureCustomJs();
                await TriggerAssosiateChanges(); //May create a problem when the procedure has multiple executions
                showLoader = false;
            }
        }

        /// <summary>
        /// Validates the dirty rows of the grids and tries to save them
        /// </summary>
        /// <returns></returns>
        private async Task<bool> TrySaveGridDirtyRowsAsync()
        {
            // Works in two passes. First every grid validates its dirty rows; if any grid fails,
            // the saving and body modals are closed and false is returned with nothing saved. Then
            // grids save in order while all earlier ones succeeded; after a failure or exception,
            // later grids skip saving and the result is false. Only grids that saved refresh their
            // data.
            var isOk = true;
            var allRowsValid = true;

            // The passes iterate a snapshot, so the grid list can change during the awaits without
            // breaking enumeration.
            var grids = _razorGridControls.ToList();
            foreach (var gc in grids)
            {
                try
                {
                    if (gc is MMMultipleControl multi)
                    {
                        var multiOk = await multi.ValidateDirtyValidRows();
                        if (allRowsValid && !multiOk)
                        {
                            allRowsValid = false;
                        }
                    }
                }
                catch (Exception)
                {
                    // An exception in the first pass does not stop validation, but it makes the
                    // second pass skip every save.
                    isOk = false;
                }
            }

            if (!allRowsValid)
            {
                JS.InvokeVoidAsync("OpenSavingModal", false);
                JS.InvokeVoidAsync("BodyModalstate", false);
                return false;
            }

            grids = _razorGridControls.ToList();
            foreach (var gc in grids)
            {
                try
                {
                    if (gc is MMMultipleControl multi)
                    {
                        var multiOk = isOk;
                        if (multiOk)
                        {
                            multiOk = await multi.TrySaveGridDirtyRows();
                        }
                        isOk = multiOk;

                        if (isOk)
                        {
                            await multi.RefreshDataAsync();
                        }
                    }
                }
                catch (Exception)
                {
                    isOk = false;
                }
            }

            return isOk;
        }

        /// <summary>
        /// The lower edit button is hidden when the form has 6 controls or fewer and shown from 7
        /// controls on.
        /// </summary>
        public string ShowSecondEditButton()
        {
            if (Model.Controls.Count <= 6)
            {
                return "d-none";
            }
            return "";
        }

        /// <summary>
        /// Builds the same body as a real save, including the JS file-removal calls, then writes
        /// one "key: value" line per field with each value unescaped, and copies the text to the
        /// clipboard. Errors are only written to the console.
        /// </summary>
        protected async Task CopyAsSaveValues()
        {
            try
            {
                var values = await BuildParameters();
                var parametros = await values.ReadAsStringAsync();
                StringBuilder valores = new StringBuilder();

                foreach (var par in parametros.Split('&'))
                {
                    var partes = par.Split('=');
                    var valor = partes.Length > 1 ? partes[1] : string.Empty;
                    valores.AppendLine($"{partes[0]}: {Uri.UnescapeDataString(valor)}");
                }
                await JS.InvokeVoidAsync("generics.copyClipboard", valores.ToString());
                ToastService.ShowInfo("Values as save copied");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }
        protected async Task CopyProcedureKey()
        {
            await JS.InvokeVoidAsync("generics.copyClipboard", Model.ProcedureKey);
            ToastService.ShowInfo("ProcedureKey copied");
        }
        protected async Task CopyDisplayKey()
        {
            await JS.InvokeVoidAsync("generics.copyClipboard", Model.DisplayKey);
            ToastService.ShowInfo("DisplayKey copied");
        }
        /// <summary>
        /// Copies both context values quoted and separated by a comma, for example "A","B".
        /// </summary>
        protected async Task CopyCtxInfo()
        {
            await JS.InvokeVoidAsync("generics.copyClipboard", $"\"{ContextXpath}\",\"{ContextIdentity}\"");
            ToastService.ShowInfo("Context info copied");
        }
        protected async Task CopyScriptJs()
        {
            await JS.CopyMehtodScriptJs(Model.Prefix);
            ToastService.ShowInfo("Js script copied");
        }

        /// <summary>
        /// Returns "/nodeview/5" for node 5, and "#" when there is no positive node id.
        /// </summary>
        private string SourceNodeDetailUrl()
        {
            if (NodeId > 0)
            {
                return $"/nodeview/{NodeId}";
            }

            return "#";
        }

        private async Task FiilAndTriggersValues()
        {
            foreach (BaseControl control in Model.Controls)
            {
                control.IsLoading = true;
                control.IsLoading = false;
            }
        }

        /// <summary>
        /// Has three states: the loader while there is no model, the full form when the model has
        /// controls, and the no-information message for an empty model. The sequence numbers are
        /// fixed per source position as the render-tree diff requires, so an edit must keep them
        /// constant and unique.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Model == null)
            {
                builder.OpenComponent<MMLoaderGeneric>(0);
                builder.CloseComponent();
            }
            else if (Model.Controls.Count > 0)
            {
                // The debug widget is rendered first, before the heading row.
                builder.OpenComponent<DebugWidget>(1);
                builder.AddAttribute(2, "Body", (RenderFragment)RenderDebugBody);
                builder.AddAttribute(62, "Actions", (RenderFragment)RenderDebugActions);
                builder.CloseComponent();

                builder.OpenElement(124, "div");
                builder.AddAttribute(125, "class", "row mm-accordions__container");
                if (Model != null)
                {
                    if (ShowMethodName)
                    {
                        if (!IsWizard)
                        {
                            // The browser page title is set only outside wizards.
                            builder.OpenComponent<PageTitle>(127);
                            builder.AddAttribute(128, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(129, _idPageTitle)));
                            builder.CloseComponent();
                        }
                        builder.OpenElement(130, "div");
                        builder.AddAttribute(131, "class", "col-12");
                        // The method name is an h1 for a breadcrumb page and an h2 otherwise. Both
                        // carry _idTitle and tabindex -1 so OnAfterRenderAsync can focus them.
                        if (AddtoBreadcrum)
                        {
                            builder.OpenElement(133, "h1");
                            builder.AddAttribute(134, "tabindex", "-1");
                            builder.AddAttribute(135, "id", _idTitle);
                            builder.AddContent(137, Model.Name ?? State?.AppName ?? string.Empty);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(138, "h2");
                            builder.AddAttribute(139, "tabindex", "-1");
                            builder.AddAttribute(140, "id", _idTitle);
                            builder.AddContent(142, Model.Name ?? State?.AppName ?? string.Empty);
                            builder.CloseElement();
                        }
                        // The hidden live region renders on the first pass and on every pass once
                        // _titleMethod is set.
                        if (!string.IsNullOrEmpty(_titleMethod) || _showInitialAlert)
                        {
                            builder.OpenElement(143, "div");
                            builder.AddAttribute(144, "role", "alert");
                            builder.AddAttribute(145, "aria-live", "assertive");
                            builder.AddAttribute(146, "aria-busy", "false");
                            builder.AddAttribute(147, "style", "opacity:0;");
                            builder.AddAttribute(148, "aria-label", _titleMethod + " action");
                            builder.CloseElement();
                            _showInitialAlert = false;
                        }
                        builder.CloseElement();
                    }
                    // While stored values exist, the yes/no prompt is rendered and its answers
                    // call RecoveryAutoSaveData or CleanAutoSave.
                    if (_hasPrealoadedData)
                    {
                        builder.OpenComponent<MMUnsavedChangesControl>(150);
                        builder.AddAttribute(151, "OnYesClicked", EventCallback.Factory.Create(this, RecoveryAutoSaveData));
                        builder.AddAttribute(152, "OnNoClicked", EventCallback.Factory.Create(this, CleanAutoSave));
                        builder.CloseComponent();
                    }
                    // The upper edit toggle appears when the model or the EditableAttribute allows
                    // editing.
                    if (Model?.Editable == true || Editable)
                    {
                        builder.OpenElement(153, "div");
                        builder.AddAttribute(154, "class", "col-4 " + (ShowMethodName ? "text-right" : "text-left mb-1"));
                        builder.OpenElement(156, "button");
                        builder.AddAttribute(157, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnChangeModeReadOnlyAsync));
                        builder.AddEventPreventDefaultAttribute(158, "onclick", true);
                        builder.AddAttribute(159, "type", "submit");
                        builder.AddAttribute(160, "class", "btn mm-btn-light " + (_nameButtonMode == Localizer["Cancel Edit"] ? " mm-btn-cancel" : ""));
                        builder.AddAttribute(161, "aria-label", _nameButtonMode + " " + _titleMethod + " ");
                        if (_nameButtonMode == Localizer["Edit"])
                        {
                            builder.AddMarkupContent(163, "<i class=\"fa-sharp fa-solid fa-pen\"></i>");
                        }
                        builder.AddContent(164, "\u00A0");
                        builder.AddContent(165, _nameButtonMode);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();

                builder.OpenElement(166, "div");
                builder.AddAttribute(167, "class", "mm-debug-mode d-none");
                builder.AddMarkupContent(169, "Controls: (");
                builder.AddContent(170, Model?.Controls?.Count);
                builder.AddContent(171, ") | ");
                builder.AddContent(172, Model?.IsValid);
                builder.CloseElement();

                builder.OpenElement(173, "div");
                builder.AddAttribute(174, "class", "row");
                builder.OpenElement(176, "div");
                // The error summary wrapper is hidden in read-only mode for an editable form.
                builder.AddAttribute(177, "class", ((Model?.Editable ?? false) || Editable) && _readOnlyMode ? "d-none" : "");
                builder.OpenElement(179, "div");
                // The error box shows only when the model is flagged invalid and a recheck still
                // finds an invalid control. Reading .Result here does not wait, because
                // IsValidMethod returns an already-completed task.
                builder.AddAttribute(180, "class", "mm-messagebox mm-messagebox-error " + (Model?.IsValid == false && !IsValidMethod().Result ? "" : "d-none"));
                builder.AddAttribute(181, "role", "alert");
                builder.OpenElement(183, "div");
                builder.OpenElement(185, "div");
                builder.AddAttribute(186, "class", "mm-errors-summary-title");
                builder.AddAttribute(187, "tabindex", "0");
                builder.AddMarkupContent(189, "<i class=\"fa-sharp fa-solid fa-circle-exclamation fa-2xl\"></i>");
                builder.OpenElement(190, "p");
                builder.AddContent(192, (string)Localizer["There is a problem"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(194, "div");
                builder.AddAttribute(195, "class", "mm-errors-summary");
                builder.OpenElement(197, "div");
                builder.AddAttribute(198, "style", "color:black;");
                builder.AddContent(200, (string)Localizer["Errors were found on this page:"]);
                builder.CloseElement();
                builder.OpenElement(202, "div");
                builder.AddAttribute(203, "role", "list");
                if (Model != null)
                {
                    // Lists every control inside Virtualize; entries for valid controls are
                    // rendered with d-none.
                    builder.OpenComponent<Virtualize<BaseControl>>(205);
                    builder.AddAttribute(206, "Items", Model?.Controls);
                    builder.AddAttribute(207, "ChildContent", (RenderFragment<BaseControl>)(control => itemBuilder =>
                    {
                        itemBuilder.OpenElement(208, "div");
                        itemBuilder.AddAttribute(209, "role", "listitem");
                        itemBuilder.AddAttribute(210, "class", "mm-summary-error-item " + (control.IsValidControl ? "d-none" : ""));
                        string fieldId = GetDataField(control);
                        itemBuilder.OpenComponent<MMSumaryErrors>(212);
                        itemBuilder.AddAttribute(213, "Key", control.Key);
                        itemBuilder.AddAttribute(214, "Id", fieldId);
                        itemBuilder.AddAttribute(215, "Name", control.DisplayName);
                        itemBuilder.AddAttribute(216, "ErrorMessage", control.ValidationErrorMessage);
                        itemBuilder.CloseComponent();
                        itemBuilder.CloseElement();
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Cascades the autosave storage to every control rendered inside the fields area.
                builder.OpenComponent<CascadingValue<MLocalStorage>>(218);
                builder.AddAttribute(219, "Value", MethodStorage);
                builder.AddAttribute(220, "ChildContent", (RenderFragment)RenderMethodFields);
                builder.CloseComponent();
                builder.CloseElement();

                if (Model != null)
                {
                    builder.OpenElement(242, "div");
                    // Per-model element with the id "mm-method-jscode-" plus the model prefix.
                    builder.AddAttribute(243, "id", "mm-method-jscode-" + Model?.Prefix);
                    builder.CloseElement();

                    if (!IsWizard)
                    {
                        builder.OpenElement(245, "div");
                        // The button bar is hidden while saving or while the app state reports a
                        // grid save, and stays hidden until the autosave decision.
                        builder.AddAttribute(246, "class", "mm-method-buttons mt-4 " + (isSaving || (State?.IsSavingGrid ?? false) ? " d-none " : ""));
                        builder.AddAttribute(247, "style", "margin-left: 1rem; " + ShowMethod());
                        if (_showButtons.GetValueOrDefault())
                        {
                            builder.OpenElement(249, "button");
                            builder.AddAttribute(250, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmitMethodAsync));
                            builder.AddEventPreventDefaultAttribute(251, "onclick", true);
                            builder.AddAttribute(252, "type", "submit");
                            builder.AddAttribute(253, "class", "mm-button btn mm-btn-light");
                            builder.AddContent(255, (string)Localizer[SaveButtonLabel]);
                            builder.CloseElement();
                            if (AddtoBreadcrum)
                            {
                                builder.OpenElement(256, "button");
                                builder.AddAttribute(257, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelMethodAsync));
                                builder.AddEventPreventDefaultAttribute(258, "onclick", true);
                                builder.AddAttribute(259, "class", "mm-button btn mm-btn-light");
                                builder.AddContent(261, (string)Localizer["Cancel"]);
                                builder.CloseElement();
                            }
                            // Row action buttons appear only for grid editor kinds, compared in
                            // lower case.
                            switch (StartKind.ToLowerInvariant())
                            {
                                case "grideditor":
                                case "gridmethodeditor":
                                    if (GridRowActions != null && GridRowActions.Count > 0)
                                    {
                                        foreach (ActionButton action in GridRowActions)
                                        {
                                            if (!string.IsNullOrWhiteSpace(action.DisplayKey))
                                            {
                                                builder.OpenElement(262, "button");
                                                builder.AddAttribute(263, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RowActionsHandleButton(action)));
                                                builder.AddEventPreventDefaultAttribute(264, "onclick", true);
                                                builder.AddAttribute(265, "type", "button");
                                                builder.AddAttribute(266, "class", "mm-button btn mm-btn-light");
                                                builder.AddContent(268, action.Name);
                                                builder.CloseElement();
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                        // The lower edit toggle shares the handler and label of the upper one;
                        // ShowSecondEditButton hides it on short forms.
                        if (Model?.Editable == true || Editable)
                        {
                            builder.OpenElement(269, "button");
                            builder.AddAttribute(270, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnChangeModeReadOnlyAsync));
                            builder.AddEventPreventDefaultAttribute(271, "onclick", true);
                            builder.AddAttribute(272, "type", "submit");
                            builder.AddAttribute(273, "class", "mm-button btn mm-btn-light " + ShowSecondEditButton());
                            if (_nameButtonMode == Localizer["Edit"])
                            {
                                builder.AddMarkupContent(275, "<i class=\"fa-sharp fa-solid fa-pen\"></i>");
                            }
                            builder.AddContent(276, "\u00A0");
                            builder.AddContent(277, _nameButtonMode);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(278, "div");
                        builder.AddAttribute(279, "class", isSaving || (State?.IsSavingGrid ?? false) ? " d-none " : "");
                        builder.AddAttribute(280, "style", "margin-left: 1rem; " + ShowMethod());
                        builder.OpenElement(282, "div");
                        builder.AddAttribute(283, "class", "row mm-wizard-btn-group");

                        builder.OpenElement(285, "div");
                        builder.AddAttribute(286, "class", "col-md-3 col-6");
                        // On the first step, Previous is rendered disabled.
                        if (IsWizardFirstStep)
                        {
                            builder.OpenElement(288, "button");
                            builder.AddAttribute(289, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => onWizardPrevius(Model)));
                            builder.AddEventPreventDefaultAttribute(290, "onclick", true);
                            builder.AddAttribute(291, "type", "submit");
                            builder.AddAttribute(292, "class", "btn mm-btn--secondary");
                            builder.AddAttribute(293, "disabled");
                            builder.AddContent(295, (string)Localizer["Previous"]);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(296, "button");
                            builder.AddAttribute(297, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => onWizardPrevius(Model)));
                            builder.AddEventPreventDefaultAttribute(298, "onclick", true);
                            builder.AddAttribute(299, "type", "submit");
                            builder.AddAttribute(300, "class", "btn mm-btn--secondary");
                            builder.AddContent(302, (string)Localizer["Previous"]);
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        builder.OpenElement(304, "div");
                        builder.AddAttribute(305, "class", "col-md-3 col-6");
                        builder.OpenElement(307, "button");
                        builder.AddAttribute(308, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onWizardCancel));
                        builder.AddEventPreventDefaultAttribute(309, "onclick", true);
                        builder.AddAttribute(310, "type", "submit");
                        builder.AddAttribute(311, "class", "btn mm-btn--secondary");
                        builder.AddContent(313, (string)Localizer["Cancel"]);
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(315, "div");
                        builder.AddAttribute(316, "class", "col-md-3 col-6");
                        builder.OpenElement(318, "button");
                        // Saves the step without moving on.
                        builder.AddAttribute(319, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => onWizardSave(Model, false, IsWizardEndStep)));
                        builder.AddEventPreventDefaultAttribute(320, "onclick", true);
                        builder.AddAttribute(321, "type", "submit");
                        builder.AddAttribute(322, "class", "btn mm-btn--secondary");
                        builder.AddContent(324, (string)Localizer["Save"]);
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(326, "div");
                        builder.AddAttribute(327, "class", "col-md-3 col-6");
                        builder.OpenElement(329, "button");
                        // Saves and moves on. On the end step it is labelled "Finish Wizard" and
                        // requires every earlier visible step to be saved.
                        builder.AddAttribute(330, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => onWizardSave(Model, true, IsWizardEndStep)));
                        builder.AddEventPreventDefaultAttribute(331, "onclick", true);
                        builder.AddAttribute(332, "type", "submit");
                        builder.AddAttribute(333, "class", "btn " + (IsWizardEndStep ? " btn-success " : " mm-btn--secondary "));
                        builder.AddAttribute(334, "style", IsWizardEndStep ? "width:10rem;" : "");
                        builder.AddContent(336, (string)(IsWizardEndStep ? Localizer["Finish Wizard"] : Localizer["Next"]));
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                // The saving modal receives the current WorkflowResult and calls OnSaving when the
                // user continues, which is how save results reach navigation and wizard events.
                if (isSaving)
                {
                    builder.OpenComponent<MMMethodSaveLoadingModal>(337);
                    builder.AddAttribute(338, "WFResult", WorkflowResult);
                    builder.AddAttribute(339, "OnSavingContinue", EventCallback.Factory.Create<bool>(this, OnSaving));
                    builder.CloseComponent();
                }
            }
            else
            {
                // Shown for a model with no controls, which includes the empty MethodVM left by a
                // failed load.
                builder.OpenComponent<NoInformationMessage>(340);
                builder.AddAttribute(341, "Type", IsFromView ? "info" : "warning");
                builder.AddAttribute(342, "Message", (string)Localizer[TraceIfNull]);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Debug panel with the method and context identifiers, both editable flags, the mode and
        /// every known grid.
        /// </summary>
        private void RenderDebugBody(RenderTreeBuilder bodyBuilder)
        {
            bodyBuilder.OpenElement(3, "p");
            bodyBuilder.AddMarkupContent(5, "<strong>MethodOid:</strong> ");
            bodyBuilder.AddContent(6, Model.Oid);
            bodyBuilder.CloseElement();
            bodyBuilder.OpenElement(8, "p");
            bodyBuilder.AddMarkupContent(10, "<strong>Acid:</strong> ");
            bodyBuilder.AddContent(11, Model.Acid);
            bodyBuilder.CloseElement();
            bodyBuilder.OpenElement(13, "p");
            bodyBuilder.AddMarkupContent(15, "<strong>DisplayKey:</strong> ");
            bodyBuilder.AddContent(16, Model.DisplayKey);
            bodyBuilder.CloseElement();
            bodyBuilder.OpenElement(18, "p");
            bodyBuilder.AddMarkupContent(20, "<strong>ContextXpath:</strong> ");
            bodyBuilder.AddContent(21, ContextXpath);
            bodyBuilder.CloseElement();
            bodyBuilder.OpenElement(23, "p");
            bodyBuilder.AddMarkupContent(25, "<strong>ContextIdentity:</strong> ");
            bodyBuilder.AddContent(26, ContextIdentity);
            bodyBuilder.CloseElement();
            bodyBuilder.OpenElement(28, "p");
            bodyBuilder.AddMarkupContent(30, "<strong>ProcedureKey:</strong> ");
            bodyBuilder.AddContent(31, Model.ProcedureKey);
            bodyBuilder.CloseElement();
            bodyBuilder.OpenElement(33, "p");
            bodyBuilder.AddMarkupContent(35, "<strong>NodeId:</strong> ");
            bodyBuilder.AddContent(36, NodeId);
            bodyBuilder.CloseElement();
            bodyBuilder.OpenElement(38, "p");
            bodyBuilder.AddMarkupContent(40, "<strong>Editable:</strong> ");
            bodyBuilder.AddContent(41, Editable);
            bodyBuilder.CloseElement();
            bodyBuilder.OpenElement(43, "p");
            bodyBuilder.AddMarkupContent(45, "<strong>Model.Editable</strong>: ");
            bodyBuilder.AddContent(46, Model?.Editable);
            bodyBuilder.CloseElement();
            bodyBuilder.OpenElement(48, "p");
            bodyBuilder.AddMarkupContent(50, "<strong>Mode:</strong> ");
            bodyBuilder.AddContent(51, Mode);
            bodyBuilder.CloseElement();
            if (_razorGridControls.Count > 0)
            {
                bodyBuilder.OpenElement(52, "p");
                bodyBuilder.AddMarkupContent(54, "<strong>_razorGridControls.Count:</strong> ");
                bodyBuilder.AddContent(55, _razorGridControls.Count);
                bodyBuilder.CloseElement();
                foreach (MMMultipleControl gridControl in _razorGridControls)
                {
                    if (gridControl != null)
                    {
                        bodyBuilder.OpenElement(56, "p");
                        bodyBuilder.AddMarkupContent(58, "<strong>gridControlOid:</strong> ");
                        bodyBuilder.AddContent(59, gridControl.GetId());
                        bodyBuilder.AddContent(60, " | ");
                        bodyBuilder.AddContent(61, gridControl.Parameters?.Control.DisplayName);
                        bodyBuilder.CloseElement();
                    }
                }
            }
        }

        /// <summary>
        /// Debug menu. The ProcedureKey entries appear only when the key passes IsUseful and is not
        /// "NONE", and the node view link only for a positive NodeId.
        /// </summary>
        private void RenderDebugActions(RenderTreeBuilder actionsBuilder)
        {
            actionsBuilder.OpenElement(63, "li");
            actionsBuilder.OpenElement(65, "a");
            actionsBuilder.AddAttribute(66, "class", "dropdown-item");
            actionsBuilder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsSaveValues));
            actionsBuilder.AddContent(69, "Copy values as save");
            actionsBuilder.CloseElement();
            actionsBuilder.CloseElement();

            actionsBuilder.OpenElement(71, "li");
            actionsBuilder.OpenElement(73, "a");
            actionsBuilder.AddAttribute(74, "class", "dropdown-item");
            actionsBuilder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyDisplayKey));
            actionsBuilder.AddContent(77, "Copy DisplayKey");
            actionsBuilder.CloseElement();
            actionsBuilder.CloseElement();

            // Opens the procedure in a new tab under /wfview/ plus the key.
            if (Model.ProcedureKey.IsUseful() && Model.ProcedureKey != "NONE")
            {
                actionsBuilder.OpenElement(78, "li");
                actionsBuilder.OpenElement(80, "a");
                actionsBuilder.AddAttribute(81, "class", "dropdown-item");
                actionsBuilder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyProcedureKey));
                actionsBuilder.AddContent(84, "Copy ProcedureKey");
                actionsBuilder.CloseElement();
                actionsBuilder.CloseElement();

                actionsBuilder.OpenElement(86, "li");
                actionsBuilder.OpenElement(88, "a");
                actionsBuilder.AddAttribute(89, "class", "dropdown-item");
                actionsBuilder.AddAttribute(90, "href", "/wfview/" + Model.ProcedureKey);
                actionsBuilder.AddAttribute(91, "target", "_blank");
                actionsBuilder.AddContent(93, "Open with WF Explorer");
                actionsBuilder.CloseElement();
                actionsBuilder.CloseElement();
            }

            actionsBuilder.OpenElement(94, "li");
            actionsBuilder.OpenElement(96, "a");
            actionsBuilder.AddAttribute(97, "class", "dropdown-item");
            actionsBuilder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyScriptJs));
            actionsBuilder.AddContent(100, "Copy script js");
            actionsBuilder.CloseElement();
            actionsBuilder.CloseElement();

            actionsBuilder.OpenElement(102, "li");
            actionsBuilder.OpenElement(104, "a");
            actionsBuilder.AddAttribute(105, "class", "dropdown-item");
            actionsBuilder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyCtxInfo));
            actionsBuilder.AddContent(108, "Copy ctx info");
            actionsBuilder.CloseElement();
            actionsBuilder.CloseElement();

            actionsBuilder.AddMarkupContent(110, "<li><a class=\"dropdown-item\">Copy as MOMF Test</a></li>");
            actionsBuilder.AddMarkupContent(111, "<li><a class=\"dropdown-item\">Copy as Postman MM Request</a></li>");
            actionsBuilder.AddMarkupContent(112, "<li><a class=\"dropdown-item\">Copy as Postman Fenix Request</a></li>");
            actionsBuilder.AddMarkupContent(113, "<li><a class=\"dropdown-item\">Copy all info</a></li>");
            actionsBuilder.AddMarkupContent(114, "<li><a class=\"dropdown-item\">Fill Dummy Data</a></li>");
            actionsBuilder.AddMarkupContent(115, "<li><a class=\"dropdown-item\">Open with metis maker</a></li>");

            if (NodeId > 0)
            {
                actionsBuilder.OpenElement(116, "li");
                actionsBuilder.OpenElement(118, "a");
                actionsBuilder.AddAttribute(119, "class", "dropdown-item");
                actionsBuilder.AddAttribute(120, "href", SourceNodeDetailUrl());
                actionsBuilder.AddAttribute(121, "target", "_blank");
                actionsBuilder.AddContent(123, "Open with node view");
                actionsBuilder.CloseElement();
                actionsBuilder.CloseElement();
            }
        }

        /// <summary>
        /// Renders the fields area. Controls before the first heading render at top level. After a
        /// heading, areHeading stays true, so later controls are not rendered at top level; each
        /// heading's content fragment renders the controls that follow it up to the next
        /// HeadingControl.
        /// </summary>
        private void RenderMethodFields(RenderTreeBuilder fieldsBuilder)
        {
            fieldsBuilder.OpenElement(221, "div");
            // The class carries the model prefix; without a model a new GUID is used, so the class
            // differs on every render.
            fieldsBuilder.AddAttribute(222, "class", "mm-method-fields mm-method-fields-" + (Model?.Prefix ?? Guid.NewGuid().ToString()));
            fieldsBuilder.AddAttribute(223, "style", ShowMethod());
            // The loader can render next to the fields while showLoader is still true.
            if (showLoader || Model == null)
            {
                fieldsBuilder.OpenComponent<MMLoaderGeneric>(225);
                fieldsBuilder.CloseComponent();
            }
            if (Model != null && Model?.Controls?.Count > 0)
            {
                fieldsBuilder.OpenElement(226, "div");
                fieldsBuilder.AddAttribute(227, "role", "alert");
                fieldsBuilder.AddAttribute(228, "aria-live", "assertive");
                fieldsBuilder.AddAttribute(229, "aria-busy", "false");
                fieldsBuilder.AddAttribute(230, "aria-label", (string)Localizer["Completed loading"]);
                fieldsBuilder.CloseElement();

                bool areHeading = false;
                for (int i = 0; i < Model.Controls.Count; i++)
                {
                    BaseControl control = Model.Controls[i];
                    if (control is InputControlBase input)
                    {
                        ReviewMaxLength(input);
                    }
                    if (control.IsHeader())
                    {
                        areHeading = true;
                        string headingId = "accordion-button-id-" + control.Key;
                        // Heading controls receive only the control and ControlChange, not the
                        // grid list or the method context.
                        MMParametersControl headingParameters = new MMParametersControl
                        {
                            Control = control,
                            OnControlChange = EventCallback.Factory.Create(this, ControlChange)
                        };
                        fieldsBuilder.OpenComponent<MMHeadingControl>(232);
                        fieldsBuilder.AddAttribute(233, "Parameters", headingParameters);
                        fieldsBuilder.AddAttribute(234, "Id", headingId);
                        fieldsBuilder.AddAttribute(235, "HContent", (RenderFragment)(contentBuilder =>
                        {
                            int renderedCount = 0;
                            bool headingFound = false;
                            // Skips controls until it reaches this heading's own key, then renders
                            // each following control until the next HeadingControl stops the list.
                            foreach (BaseControl child in Model.Controls)
                            {
                                if (control.Key.Equals(child.Key))
                                {
                                    headingFound = true;
                                }
                                else
                                {
                                    if (!headingFound)
                                    {
                                        continue;
                                    }
                                    if (child is HeadingControl)
                                    {
                                        areHeading = false;
                                        break;
                                    }
                                    // ControlParameters is read right after this call, so each
                                    // DynamicComponent receives the parameters of its own control.
                                    Type? childType = GetControlType(child);
                                    if (childType.Name != "MMHeadingControl")
                                    {
                                        contentBuilder.OpenComponent<DynamicComponent>(236);
                                        contentBuilder.AddAttribute(237, "Type", childType);
                                        contentBuilder.AddAttribute(238, "Parameters", ControlParameters);
                                        contentBuilder.CloseComponent();
                                    }
                                    renderedCount++;
                                }
                            }
                            i += renderedCount;
                        }));
                        fieldsBuilder.CloseComponent();
                    }
                    else
                    {
                        if (!areHeading)
                        {
                            try
                            {
                                // A control whose resolution or rendering setup throws is logged
                                // and left out, and the rest of the form still renders.
                                Type? controlType = GetControlType(control);
                                if (controlType.Name != "MMHeadingControl")
                                {
                                    fieldsBuilder.OpenComponent<DynamicComponent>(239);
                                    fieldsBuilder.AddAttribute(240, "Type", controlType);
                                    fieldsBuilder.AddAttribute(241, "Parameters", ControlParameters);
                                    fieldsBuilder.CloseComponent();
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }
            }
            fieldsBuilder.CloseElement();
        }

    }
}
