/*
 * Renders a form control that holds many rows, shown either as an editable grid or as a method
 * editor depending on GridKind, and keeps its MetisGridVm in step with the form. The grid comes
 * from the JSON stored in the control value, or else from _controlValueManager. Each server load
 * is sorted by the first model order column before observers are notified. Global actions clicked
 * in MMGlobalActions either open a modal with a nested method form, when they carry a display key,
 * or are queued for the child editor to run. Saving, closing the modal and child row actions all
 * reload the grid from the server.
 */
using AnyClone;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Definitions;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Enums;
using Metis.Domain.Grid;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Shared.Methods.Controls.Grid;
using System.Collections;
using System.Net.Http.Json;
using System.Reflection.Metadata;

namespace SharedUI.Shared.Methods.Controls
{
    /// <summary>
    /// Besides being nested in a form, the component can be reached as a page at this route.
    /// </summary>
    [Microsoft.AspNetCore.Components.Route("/MultipleControlGrid")]
    public class MMMultipleControl : MMBaseControl
    {
        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; }
        /// <summary>
        /// Holds the action whose method form the modal shows; ActionClickedAsync replaces it and
        /// CloseModalMethod clears it, which empties the modal body.
        /// </summary>
        [Parameter] public ActionButton MethodParamas { get; set; }
        /// <summary>
        /// The base control cast to MultipleControl in OnInitializedAsync; until then it is null
        /// and BuildRenderTree shows only a loading placeholder.
        /// </summary>
        private MultipleControl Control { get; set; }
        private List<Values> Elements = new();
        private string ReadonlyValue = "";
        public List<IDictionary> Registros { get; set; }
        /// <summary>
        /// The grid shared by both rendered copies; server reloads set it to null before fetching,
        /// so any render during the fetch passes no grid.
        /// </summary>
        public MetisGridVm MetisGrid { get; set; }
        private List<ActionButton> GlobalActions { get; set; }
        /// <summary>
        /// Set only in LoadContextValue from the stored value; when the grid is fetched without a
        /// stored value this stays null and OrderGrid leaves the rows in fetched order.
        /// </summary>
        private List<OrderByColumn> ModelOrder { get; set; }
        /// <summary>
        /// An action without a display key waits here until the child editor runs it and raises
        /// OnGlobalActionExecuted, which clears it.
        /// </summary>
        private ActionButton GlobalActionToExecute { get; set; } = null;
        /// <summary>
        /// Captured only from the editable grid copy; it stays null for the method kind, and the
        /// save and validate wrappers then report success.
        /// </summary>
        public MMGridEditor _multiGridControl;
        public MMMethodEditor _multiMethodControl;
        private string _modalId = "";



        protected override Task ControlValueChanged(object sender, ControlValueEventArg e)
        {
     
            MetisGrid = null;
            // Recovered data is used once: the flag is cleared so the next change reads the event
            // value again.
            if (Control.IsRecoveringData)
            {
                MetisGrid = JsonConvert.DeserializeObject<MetisGridVm>(Control.RecoveredData ?? "");
                Control.IsRecoveringData = false;
            }
            else
            {
                MetisGrid = JsonConvert.DeserializeObject<MetisGridVm>(e.Value ?? "");

            }

            StateHasChanged();
            // Row validation runs after the new grid is assigned, so it applies to the data that
            // was just deserialized; an empty value gives no grid to validate.
            MetisGrid?.ValidateRows();
            return Task.CompletedTask;
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // BControl is set by the base initialisation, so the cast has to come after it.
            Control = (MultipleControl)BControl;
            // A stored JSON value gives the grid directly, with rows reset and sorted, and no
            // server call is then made.
            await LoadContextValue();
            // Without a value in the form, the rows come from the grid call; the field keeps an
            // item for a recovered draft.
            if (MetisGrid is null)
            {
                Control.ControlValue ??= new();
                Control.ControlValue.item ??= new();
                await LoadDataAsync();
            }

            // Global actions are taken only from the grid present at initialisation; later reloads
            // do not refresh this list.
            if (MetisGrid != null && MetisGrid.GlobalActions != null)
            {
                GlobalActions = MetisGrid.GlobalActions;
            }

            
            // A control that observes another starts unloaded and is marked loaded only when
            // LoadControlValueAsync runs; any other control counts as loaded at once.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);


        }

        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }

        protected override Task LoadContextValue()
        {
            // Nothing is read when the control value, its item or the item's value is null or
            // empty, and MetisGrid is left as it is.
            if (string.IsNullOrEmpty(Control?.ControlValue?.item?.value))
                return Task.CompletedTask;

            MetisGrid = JsonConvert.DeserializeObject<MetisGridVm>(Control?.ControlValue.item.value);
            MetisGrid.Rows.ForEach(r => r.Undirty());
            ModelOrder = MetisGrid.OrderByColumns;
            OrderGrid();

            return Task.CompletedTask;
        }

        async Task ActionClickedAsync(ActionButton action)
        {
            // A display key means the action opens a method form in the modal; otherwise it is
            // handed to the child editor through GlobalActionToExecute.
            if (action?.DisplayKey is not null)
            {
                // Only these four values are copied into a fresh ActionButton, which becomes the
                // parameters of the modal's method form.
                MethodParamas = new ActionButton
                {
                    Oid = action.Oid,
                    Identity = action.Identity,
                    XPath = action.XPath,
                    DisplayKey = action.DisplayKey
                };
                // The id is that of the hidden button built in BuildMethodControl, whose click
                // handler SetCurrentMethod makes the modal visible.
                await JS.OpenModal($"mm-multiple-control-meditor-modal-button-{Control.ClientId}");
            }
            else
            {
                GlobalActionToExecute = action;
            }
        }
        string _modalDisplay = "none";
        string _modalClass = string.Empty;
        bool _showModal = false;

        /// <summary>
        /// Sets the class, display style and flag that together make BuildMethodControl render the
        /// modal as shown.
        /// </summary>
        void SetCurrentMethod()
        {
            _modalClass = "show";
            _modalDisplay = "block";
            _showModal = true;
        }
        bool _saving = false;
        bool _isLoading = false;

        private async Task CloseModalMethod()
        {
            // _isLoading is what the container receives as IsLoading, so it is raised while the
            // modal closes and the grid reloads.
            _isLoading = true;
            _showModal = false;
            MethodParamas = null;
            _modalClass = "";
            _modalDisplay = "none";
            await JS.InvokeVoidAsync("BodyModalstate", false);
            await LoadDataAsync();
            StateHasChanged();
            _isLoading = false;
            
        }
        private async Task MethodSavedAsync()
        {
            // StateHasChanged renders the saving state before the reload is awaited; _saving is
            // reset only after the new grid arrives.
            _saving = true;
            StateHasChanged();
            await LoadDataAsync();
            _saving = false;
        }

        private void MethodValidationAsync()
        {
            // Row validation in the grid editor only tells observers that this control's value
            // changed; the grid is not reloaded.
            Control.NotifyValueChanged();
        }

        private void GlobalActionExecuted()
        {
            GlobalActionToExecute = null;
        }

        /// <summary>
        /// Sorts the rows in place by the first order column only; with no grid or no order column
        /// the rows are left as they are.
        /// </summary>
        public Task OrderGrid()
        {
            if (MetisGrid is null)
                return Task.CompletedTask;

            var attr = ModelOrder?.FirstOrDefault();
            var orderColumn = MetisGrid.Columns.Where(c => !string.IsNullOrEmpty(c.SortByDirection)).FirstOrDefault();

            if (attr is not null)
            {
                // Both keys come from GetKeyVal for the same column, so they share a type and the
                // casts of _b match the type matched for _a.
                MetisGrid.Rows.Sort((a, b) =>
                {
                    int compVal = 0;

                    object _a = GetKeyVal(a, attr);
                    object _b = GetKeyVal(b, attr);

                    // Direction is matched case-insensitively; any other direction leaves compVal
                    // at 0 for every pair, and List.Sort, not being stable, need not keep the
                    // earlier order.
                    switch (attr.Direction.OrEmpty().ToLower())
                    {
                        case "desc":
                        case "d":
                            // Descending swaps the outcome: for ints 3 and 5, both 3 > 5 and 3 ==
                            // 5 are false, so the result is 1 and 3 goes after 5.
                            compVal = _a switch
                            {
                                decimal i => decimal.Compare((decimal)_b, i),
                                double i => i > ((double)_b) ? -1 : i == ((double)_b) ? 0 : 1,
                                int i => i > ((int)_b) ? -1 : i == ((int)_b) ? 0 : 1,
                                _ => string.Compare((string)_b, (string)_a)
                            };
                            break;
                        case "asc":
                        case "a":
                            // Ascending uses the natural order; strings fall back to
                            // string.Compare, which is culture-sensitive.
                            compVal = _a switch
                            {
                                decimal i => decimal.Compare(i, (decimal)_b),
                                double i => i > ((double)_b) ? 1 : i == ((double)_b) ? 0 : -1,
                                int i => i > ((int)_b) ? 1 : i == ((int)_b) ? 0 : -1,
                                _ => string.Compare((string)_a, (string)_b)
                            };
                            break;
                    }

                    return compVal;

                });
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Finds the column whose KeyAlias equals the order key and the row attribute with that
        /// key, then converts the text by the column's data type: Decimal and Double give double,
        /// Int gives int, Long gives decimal, anything else a string.
        /// </summary>
        private object GetKeyVal(MetisRowDto row, OrderByColumn attr)
        {

            var column = MetisGrid?.Columns?.FirstOrDefault(c => c.KeyAlias == attr.Key);
            var prop = row.Attributes?.FirstOrDefault(att => att.Key == attr.Key)?.Value;

            // Without a matching column the raw text is used, so the sort compares strings.
            if (column is null)
                return prop.OrEmpty();


            switch (column.DataType)
            {
                case DataType.Decimal:
                case DataType.Double:
                    // Text that does not parse becomes zero, so an empty or malformed value sorts
                    // as 0; for example an empty Int value and "0" compare equal.
                    return double.TryParse(prop.OrEmpty(), out var d) ? d : 0d;
                case DataType.Int:
                    return int.TryParse(prop.OrEmpty(), out var i) ? i : 0;
                case DataType.Long:
                    return decimal.TryParse(prop.OrEmpty(), out var l) ? l : decimal.Zero;
                case DataType.String:
                    return prop.OrEmpty();
            }

            return prop.OrEmpty();
        }

        /// <summary>
        /// Row actions, deletions and saves from the child editors end here and trigger a full
        /// reload and re-sort.
        /// </summary>
        private async Task ActionExecutedHandler()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// Asks the captured grid editor to reload without fetching data here, so it needs the
        /// editable grid copy to have been rendered.
        /// </summary>
        public async Task ReloadGridControlAsync()
        {
            _multiGridControl.Reload();
            StateHasChanged();
        }

        /// <summary>
        /// Fetches the grid for the control's method, the control and the current context identity,
        /// sorts it and tells observers the value changed; it does nothing before Control is set.
        /// </summary>
        public async Task LoadDataAsync()
        {
            if (Control is not null)
            {
                MetisGrid = null;
                MetisGrid = await _controlValueManager.GetGridControlValue(Control.MethodOid, Control.Oid, State.CurrentContext?.Identity);
                await OrderGrid();
                await Control.NotifyValueChanged();
            }
        }

        public async Task RefreshDataAsync()
        {
            // Runs only for controls with SilentReload: rows of the current grid that carry
            // messages are put in front of the fresh rows, so 2 such rows and 5 fetched rows give
            // 7, those 2 first until OrderGrid re-sorts them.
            if (Control is not null && Control.SilentReload)
            {
                MetisGridVm original = await _controlValueManager.GetGridControlValue(Control.MethodOid, Control.Oid, State.CurrentContext?.Identity);
                List<MetisRowDto> NotifyError = MetisGrid?.Rows?.Where(r => r.Messages != null && r.Messages.Count() > 0).ToList();
                MetisGrid = original;
                if (NotifyError?.Count > 0)
                    MetisGrid.Rows.InsertRange(0, NotifyError);
                await OrderGrid();
                await Control.NotifyValueChanged();
            }
        }

        /// <summary>
        /// Like LoadDataAsync but returns the grid without sorting it or notifying observers.
        /// </summary>
        public async Task<MetisGridVm?> LoadDataAsyncMG()
        {
            if (Control is not null)
            {
                MetisGrid = null;
                MetisGrid = await _controlValueManager.GetGridControlValue(Control.MethodOid, Control.Oid, State.CurrentContext?.Identity);
                return MetisGrid;
            }
            return null;
        }
        /// <summary>
        /// Besides answering, it drops rows flagged AddedAsNew whenever the view mode is read-only;
        /// BuildRenderTree calls it several times, so this filtering runs on every render.
        /// </summary>
        protected override bool IsReadOnly()
        {
            if (Control?.ViewMode == MethodViewMode.ReadOnly)
            {
                if (MetisGrid is not null)
                {
                    MetisGrid.Rows = MetisGrid.Rows.Where(r => !r.AddedAsNew).ToList();
                }
            }
            return Control?.ViewMode == MethodViewMode.ReadOnly;
        }

        /// <summary>
        /// Saves dirty valid rows through the grid editor, passing false; with no captured grid
        /// editor, as for the method kind, it reports true.
        /// </summary>
        public Task<bool> TrySaveGridDirtyRows()
        {
            if (_multiGridControl != null)
            {
                return _multiGridControl.TrySaveDirtyValidRowsAsync(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Same fallback as TrySaveGridDirtyRows: true when no grid editor has been captured.
        /// </summary>
        public Task<bool> ValidateDirtyValidRows()
        {
            if (_multiGridControl != null)
            {
                return _multiGridControl.ValidateDirtyValidRows();
            }

            return Task.FromResult(true);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The reference is created once and passed to JS with the client id and prefix so
                // script can call back into this instance; Dispose releases it.
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                // Only an exact "Grid" registers the component in Parameters.Grids, whereas
                // rendering compares GridKind case-insensitively.
                if (Control?.GridKind == "Grid")
                {
                    Parameters?.Grids?.Add(this);
                };
                // The base handler is called only on the first render, and _isLoading is cleared
                // after it.
                await base.OnAfterRenderAsync(firstRender);
                _isLoading = false;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            RefControl?.Dispose();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);

            // Control is set in OnInitializedAsync; a render before that shows only the loading
            // placeholder.
            if (Control is null)
            {
                builder.OpenComponent<MMControlLoading>(103);
                builder.CloseComponent();
                return;
            }

            // Two copies are always rendered and toggled with d-none: the editable container here,
            // hidden in read-only mode, and the labelled read-only copy below, hidden otherwise.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", IsReadOnly() ? "d-none" : "");
            builder.OpenComponent<MMControlContainer>(2);
            builder.AddAttribute(3, "InputControl", Control);
            builder.AddAttribute(4, "IsLoading", _isLoading);
            builder.AddAttribute(5, "MethodControl", new RenderFragment(BuildMethodControl));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", IsReadOnly() ? "" : "d-none");
            builder.OpenComponent<MMLabelCommonControls>(83);
            builder.AddAttribute(84, "Text", Control?.DisplayName);
            builder.AddAttribute(85, "LabelFor", Control?.ClientId);
            builder.AddAttribute(86, "Condition", (Control?.Required ?? false) ? Localizer["required"].Value : null);
            builder.CloseComponent();

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "row");
            // Width defaults to full width when the control gives none.
            builder.AddAttribute(90, "style", "width:" + (Control.Width ?? "100%"));
            builder.AddAttribute(91, "id", Control.ClientId + "-m-readonly");
            // A GridKind other than grid or method leaves this row empty; GridKind must not be
            // null here.
            switch (Control.GridKind.ToLower())
            {
                case "grid":
                    // The read-only grid copy gets no callbacks or reference capture, so
                    // _multiGridControl always points to the editable copy.
                    builder.OpenComponent<MMGridEditor>(92);
                    builder.AddAttribute(93, "Control", Control);
                    builder.AddAttribute(94, "MetisGrid", MetisGrid);
                    builder.AddAttribute(95, "IsReadOnlyControl", true);
                    builder.CloseComponent();
                    break;
                case "method":
                    builder.OpenComponent<MMMethodEditor>(96);
                    builder.AddAttribute(97, "Control", Control);
                    builder.AddAttribute(98, "MetisGrid", MetisGrid);
                    builder.AddAttribute(99, "OnGlobalActionExecuted", EventCallback.Factory.Create(this, GlobalActionExecuted));
                    builder.AddAttribute(100, "OnActionExecuted", EventCallback.Factory.Create(this, ActionExecutedHandler));
                    // A global action goes only to the copy that is shown.
                    builder.AddAttribute(101, "ExecuteGlobalAction", IsReadOnly() ? GlobalActionToExecute : null);
                    builder.AddComponentReferenceCapture(102, value => _multiMethodControl = (MMMethodEditor)value);
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the editable part handed to MMControlContainer: the global action bar, a hidden
        /// button that opens the modal, the modal itself and the editor chosen by GridKind.
        /// </summary>
        private void BuildMethodControl(RenderTreeBuilder builder)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row");

            builder.OpenComponent<MMGlobalActions>(8);
            builder.AddAttribute(9, "OnActionClicked", EventCallback.Factory.Create<ActionButton>(this, ActionClickedAsync));
            builder.AddAttribute(10, "GlobalActionButtons", GlobalActions);
            builder.AddAttribute(11, "Control", Control);
            builder.CloseComponent();

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "btn btn-primary d-none");
            builder.AddAttribute(16, "id", $"mm-multiple-control-meditor-modal-button-{Control.ClientId}");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetCurrentMethod));
            builder.AddContent(18, Control.DisplayName);
            builder.CloseElement();

            // The modal, a backdrop and a dialog, is rendered only after SetCurrentMethod;
            // CloseModalMethod removes it again.
            if (_showModal)
            {
                string modalId = $"mm-multiple-control-meditor-modal-{Control.ClientId}";

                builder.AddMarkupContent(19, "<div data-bs-backdrop=\"static\" data-bs-keyboard=\"false\" class=\"modal-backdrop fade show\"></div>");

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "modal fade " + _modalClass);
                builder.AddAttribute(22, "id", modalId);
                builder.AddAttribute(23, "tabindex", "-1");
                builder.AddAttribute(24, "aria-hidden", "true");
                builder.AddAttribute(25, "style", "display:" + _modalDisplay + ";");

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "modal-dialog modal-dialog-scrollable modal-lg");
                builder.AddAttribute(28, "role", "document");

                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "modal-content");

                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "modal-header");
                builder.OpenElement(33, "button");
                builder.AddAttribute(34, "type", "button");
                builder.AddAttribute(35, "id", "mm-multiple-control-meditor-modal-close");
                builder.AddAttribute(36, "class", "btn-close mm-btn-close-modal");
                builder.AddAttribute(37, "data-bs-dismiss", "modal");
                builder.AddAttribute(38, "aria-label", "Close");
                // Closing the modal reloads the grid through CloseModalMethod, the same handler
                // the nested form calls after saving.
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModalMethod));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "modal-body");
                // The nested method form is loaded by the action's display key with its node,
                // identity and xpath, and reports saves back so the grid reloads.
                if (MethodParamas is not null)
                {
                    builder.OpenComponent<MMMethodControlsManager>(43);
                    builder.AddAttribute(44, "LoadByKey", true);
                    builder.AddAttribute(45, "Key", MethodParamas.DisplayKey);
                    builder.AddAttribute(46, "NodeId", MethodParamas.Oid);
                    builder.AddAttribute(47, "ContextIdentity", MethodParamas.Identity);
                    builder.AddAttribute(48, "ContextXpath", MethodParamas.XPath);
                    builder.AddAttribute(49, "StartKind", "GridEditor");
                    builder.AddAttribute(50, "AddtoBreadcrum", false);
                    builder.AddAttribute(51, "ChangeViewMode", false);
                    builder.AddAttribute(52, "OpenFromModal", true);
                    builder.AddAttribute(53, "OnMethodSaved", EventCallback.Factory.Create(this, MethodSavedAsync));
                    builder.AddAttribute(54, "OnCloseModalAfterSave", EventCallback.Factory.Create(this, CloseModalMethod));
                    builder.AddAttribute(55, "IdModal", modalId);
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "row");
            builder.AddAttribute(59, "id", Control.ClientId);
            switch (Control.GridKind.ToLower())
            {
                case "grid":
                    // The editable grid receives the real read-only state and every callback;
                    // saves, deletions and row actions reload through ActionExecutedHandler, while
                    // a complete save goes to RefreshDataAsync.
                    builder.OpenComponent<MMGridEditor>(60);
                    builder.AddAttribute(61, "Control", Control);
                    builder.AddAttribute(62, "MetisGrid", MetisGrid);
                    builder.AddAttribute(63, "IsReadOnlyControl", IsReadOnly());
                    builder.AddAttribute(64, "OnGlobalActionExecuted", EventCallback.Factory.Create(this, GlobalActionExecuted));
                    builder.AddAttribute(65, "ExecuteGlobalAction", GlobalActionToExecute);
                    builder.AddAttribute(66, "OnRowActionExecuted", EventCallback.Factory.Create(this, ActionExecutedHandler));
                    builder.AddAttribute(67, "OnRowDeleted", EventCallback.Factory.Create(this, ActionExecutedHandler));
                    builder.AddAttribute(68, "OnRowSaved", EventCallback.Factory.Create(this, ActionExecutedHandler));
                    builder.AddAttribute(69, "MethodContext", Parameters?.MethodContext);
                    builder.AddAttribute(70, "OnSaveFromMethod", EventCallback.Factory.Create(this, MethodSavedAsync));
                    builder.AddAttribute(71, "OnRowValidationExecuted", EventCallback.Factory.Create(this, MethodValidationAsync));
                    builder.AddAttribute(72, "OnCompleteGridSaved", EventCallback.Factory.Create(this, RefreshDataAsync));
                    builder.AddComponentReferenceCapture(73, value => _multiGridControl = (MMGridEditor)value);
                    builder.CloseComponent();
                    break;
                case "method":
                    builder.OpenComponent<MMMethodEditor>(74);
                    builder.AddAttribute(75, "Control", Control);
                    builder.AddAttribute(76, "MetisGrid", MetisGrid);
                    builder.AddAttribute(77, "OnGlobalActionExecuted", EventCallback.Factory.Create(this, GlobalActionExecuted));
                    builder.AddAttribute(78, "OnActionExecuted", EventCallback.Factory.Create(this, ActionExecutedHandler));
                    builder.AddAttribute(79, "ExecuteGlobalAction", IsReadOnly() ? null : GlobalActionToExecute);
                    builder.AddComponentReferenceCapture(80, value => _multiMethodControl = (MMMethodEditor)value);
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();
        }

        #region clases prueba

        public class Order
        {
            public int? OrderID { get; set; }
            public string CustomerID { get; set; }
        }

        /// <summary>
        /// Created on first render and disposed together with the component.
        /// </summary>
        public DotNetObjectReference<MMMultipleControl> RefControl;

        #endregion clases prueba
    }
}
