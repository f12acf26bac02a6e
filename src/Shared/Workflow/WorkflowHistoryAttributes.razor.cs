using Blazored.LocalStorage;
using Metis.Domain.Common.Workflow;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using Syncfusion.Blazor.DropDowns;
using System.Net.Http.Json;
using System.Text.Json;
using System.Web;


namespace SharedUI.Shared.Workflow;

/// <summary>
/// Shows the workflow history and the attribute history of a node
/// </summary>
public partial class WorkflowHistoryAttributes : ComponentBase
{
    #region Fields

    /// <summary>
    /// ID of workflow tab to open
    /// </summary>
    private const string ID_TAB_WORKFLOW_HISTORY = "mm-tab-workflow-history";
    /// <summary>
    /// Not referenced; the tab ids below are the constants that drive OpenTab.
    /// </summary>
    private readonly string WORKFLOW_HISTORY = "Worflow";
    private readonly string WORKFLOW_ATTRIBUTE = "Worflow Attribute";
    /// <summary>
    /// ID of attribute tab to open
    /// </summary>
    private const string ID_TAB_WORKFLOW_ATTRIBUTE = "mm-tab-workflow-attributes";

    /// <summary>
    /// Set active tabl history queue
    /// </summary>
    private bool _isActiveTabHistory { get; set; } = false;

    /// <summary>
    /// Set active tab attributes
    /// </summary>
    private bool _isActiveTabAttribute { get; set; } = false;

    /// <summary>
    /// Include system steps chekbox
    /// </summary>
    public bool _includeSystemSteps { get; set; } = false;


    /// <summary>
    /// Include system chages chekbox
    /// </summary>
    public bool _includeSystemChanges { get; set; } = false;

    /// <summary>
    /// Set list system users
    /// </summary>
    private List<string> _coSystemUsers = new() { "system", "admin", "ops forms" };

    /// <summary>
    /// Varibale aditional parameters for Queue
    /// </summary>
    private IDictionary<string, object> _additionalHistoryParamters;

    /// <summary>
    /// Varibale aditional parameters for Attributte
    /// </summary>
    private IDictionary<string, object> _additionalAttrParamters;

    /// <summary>
    /// Variable to set loaded flag
    /// </summary>
    private bool _loadedAttributes = false;

    /// <summary>
    /// Variable to set loaded flag
    /// </summary>
    private bool _loadedWorkflow = false;

    /// <summary>
    /// Model for the queue history
    /// </summary>
    public WorkflowHistoryVM _workflowHistory;
    /// <summary>
    /// True only while Refresh runs. It makes the fetch methods bypass their cached models and
    /// makes the markup show the loader instead of the lists.
    /// </summary>
    public bool _refreshing = false;

    /// <summary>
    /// Model for the attribute data
    /// </summary>
    public WorkflowAtributeVM _workflowAttribute;

    /// <summary>
    /// The node that WorkflowModel and AttributeModel were fetched for
    /// </summary>
    private int _modelsNodeId;

    //Text to display when empty value
    private const int _coMaxLength = 90;
    private const string _coTextOverflow = "...";
    private const string _coColums = "12";
    /// <summary>
    /// Shown by GetValue when an attribute value is null or empty.
    /// </summary>
    private const string _coEmptyValue = "(...)";


    #endregion Fields

    #region Injections

    [Inject]
    private MMAppState State { get; set; } = null;

    [Inject]
    private IJSRuntime JS { get; set; } = null;

    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; } = null;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null;

    #endregion Injections

    #region Parameters

    [Parameter]
    public int NodeId { get; set; }
    [Parameter]
    public bool ApplyWfHistory { get; set; }
    [Parameter]
    public bool ApplyWfAttributes { get; set; }


    #endregion Parameters

    [Inject]
    public HttpClient HttpClient { get; set; }

    /// <summary>
    /// Models to show form the class and components
    /// </summary>
    public WorkflowHistoryVM WorkflowModel { get; set; }
    public WorkflowAtributeVM AttributeModel { get; set; }


    #region Region private methods

    /// <summary>
    /// Invoke to load the history and attributes
    /// </summary>
    /// <returns></returns>
    private async Task LoadHistory()
    {

        // When the app state hides history, nothing is fetched and the loaded flags stay false, so
        // the markup keeps showing the loader.
        if (!State.IsShowHistory) { return; }


        // Both fetches must finish before filtering, because the filters read AttributeModel and
        // WorkflowModel. Each fetch also calls StateHasChanged, so the view can render once
        // between them.
        await GetWorkflowAttribute(NodeId);
        await GetWorkflowHistory(NodeId);

        FilterSystemChages();
        FilterSystemSteps();

        // These are set even when a fetch failed or was skipped, so the markup then shows "no
        // information" rather than a loader.
        _loadedWorkflow = true;
        _loadedAttributes = true;
    }

    private async Task GetWorkflowHistory(int nodeId)
    {
        if (!ApplyWfHistory) return;

        try
        {

            // A model is fetched once and reused on later parameter changes of the same node
            // (OnParametersSetAsync drops it when NodeId changes); a refresh fetches again.
            if (WorkflowModel == null || _refreshing)
                WorkflowModel = await HttpClient.GetFromJsonAsync<WorkflowHistoryVM>($"api/Workflow/WorkflowHistory?nodeId={nodeId}");
        }
        catch (Exception ex)
        {
            // A failed request is only logged. The previous model, or null, stays in place and the
            // filters below return early on null.
            Console.WriteLine(ex.Message);
        }
        finally { StateHasChanged(); }
    }

    private async Task GetWorkflowAttribute(int nodeId)
    {
        if (!ApplyWfAttributes) return;
        try
        {
            if (AttributeModel == null || _refreshing)
                AttributeModel = await HttpClient.GetFromJsonAsync<WorkflowAtributeVM>($"api/Workflow/WorkflowAttribute?nodeId={nodeId}");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
        finally { StateHasChanged(); }
    }

    /// <summary>
    /// Filter the system chages if requested
    /// </summary>
    private void FilterSystemChages()
    {
        // The visible list lives in _workflowAttribute, separate from the fetched AttributeModel,
        // so filtering and searching can be rerun from the full data at any time.
        if (AttributeModel == null || AttributeModel.Data == null)
            return;

        if (!ApplyWfAttributes) return;


        if (_workflowAttribute == null)
        {
            _workflowAttribute = new WorkflowAtributeVM();
        }
        // The system-user match is case-insensitive because ModifiedBy is lowercased first, e.g.
        // "System" is hidden. A null ModifiedBy becomes null, which is not in the list, so it is
        // kept.
        _workflowAttribute.Data = (!_includeSystemChanges ? AttributeModel?.Data?.Where(w => !_coSystemUsers.Contains(w.ModifiedBy?.ToLower())).ToList() : AttributeModel?.Data);
    }

    /// <summary>
    /// Filter the system sttes if requested 
    /// </summary>
    private void FilterSystemSteps()
    {
        if (WorkflowModel == null || WorkflowModel.Data == null)
            return;

        if (!ApplyWfHistory) return;

        if (_workflowHistory == null)
        {
            _workflowHistory = new WorkflowHistoryVM();
        }
        // This works the same way as the attribute filter, keyed on Owner instead of ModifiedBy.
        _workflowHistory.Data = (!_includeSystemSteps ? WorkflowModel?.Data?.Where(w => !_coSystemUsers.Contains(w.Owner?.ToLower())).ToList() : WorkflowModel?.Data);
    }

    /// <summary>
    /// Invoke when click to open a div 
    /// </summary>
    /// <param name="tabId"></param>
    private void OpenTab(string tabId)
    {
        switch (tabId)
        {
            case ID_TAB_WORKFLOW_HISTORY:
                _isActiveTabHistory = true;
                _isActiveTabAttribute = false;
                break;
            case ID_TAB_WORKFLOW_ATTRIBUTE:
                _isActiveTabHistory = false;
                _isActiveTabAttribute = true;
                break;
        }
    }

    /// <summary>
    /// Returns the value in format if exists for attributes
    /// </summary>
    /// <param name="key"></param>
    /// <param name="index"></param>
    /// <param name="type"></param>
    /// <returns></returns>

    private string GetFormatKey(string key, int index, string type)
    {
        if (string.IsNullOrEmpty(key))
        {
            return "";
        }
        var keys = key.Split("-");
        return keys[1].Trim();
    }

    /// <summary>
    /// Returns the formatted date for attributes
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    private string GetDateFormated(DateTime date)
    {
        return date.ToString();
    }

    /// <summary>
    /// Convert to text the date
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    private string DateTimeToTimestamp(string date)
    {
        string timestamp = "";
        Char[] chArray = new Char[date.Length];
        chArray = date.ToCharArray();
        for (int i = 0; i < date.Length; i++)
        {
            string conversion = "";
            int intValue;
            if (
            int.TryParse(chArray[i].ToString(), out intValue))
            {
                conversion = intValue.ToString();
            }
            timestamp += conversion;
        }
        return timestamp;
    }

    /// <summary>
    /// Filter the objetc by text, using workflow, router, owner, step and date
    /// </summary>
    /// <param name="search"></param>
    private void OnSearchSteps(string search)
    {
        // The list is rebuilt from the full model first, so each search starts from all rows and
        // never narrows an earlier result. An empty search restores the filtered-only list.
        FilterSystemSteps();

        if (string.IsNullOrEmpty(search))
        {
            return;
        }

        if (_workflowHistory == null || _workflowHistory.Data == null)
        {
            return;
        }

        // The date is matched against its default culture ToString, e.g. "3/5/2024 10:00:00 AM" in
        // en-US, so date searches depend on the current culture.
        _workflowHistory.Data = _workflowHistory?.Data?.Where(w => (w.Workflow?.Contains(search, StringComparison.InvariantCultureIgnoreCase) == true ||
                                                    w.Step?.Contains(search, StringComparison.InvariantCultureIgnoreCase) == true ||
                                                    w.Owner?.Contains(search, StringComparison.InvariantCultureIgnoreCase) == true ||
                                                    w.Datetime.ToString().Contains(search, StringComparison.InvariantCultureIgnoreCase) ||
                                                    w.Router?.Contains(search, StringComparison.InvariantCultureIgnoreCase) == true)
                                ).ToList();
    }

    /// <summary>
    /// Filter the attibute object by search text, name, value, editor and date
    /// </summary>
    /// <param name="search"></param>
    private void OnSearchChanges(string search)
    {
        FilterSystemChages();
        if (string.IsNullOrEmpty(search))
        {
            return;
        }

        if (_workflowAttribute == null || _workflowAttribute.Data == null)
        {
            return;
        }


        _workflowAttribute.Data = _workflowAttribute?.Data?.Where(w => (w.ModifiedBy?.Contains(search, StringComparison.InvariantCultureIgnoreCase) == true ||
                                                        w.Value?.Contains(search, StringComparison.InvariantCultureIgnoreCase) == true ||
                                                        w.ModifiedOn.ToString().Contains(search, StringComparison.InvariantCultureIgnoreCase) ||
                                                        w.Name?.Contains(search, StringComparison.InvariantCultureIgnoreCase) == true)
                                    ).ToList();

    }

    private void OnClickSteps(string search)
    {
        // The toggle is flipped before re-searching so that the new system-user setting applies
        // together with the current search text.
        _includeSystemSteps = !_includeSystemSteps;
        OnSearchSteps(search);
        StateHasChanged();
    }

    private void OnClickChanges(string search)
    {
        _includeSystemChanges = !_includeSystemChanges;
        OnSearchChanges(search);
        StateHasChanged();
    }

    private string GetValue(string rowValue)
    {

        if (string.IsNullOrEmpty(rowValue)) { return _coEmptyValue; }
        // The value is HTML-decoded before truncation, so the length limit counts visible
        // characters rather than entity text.
        return Truncate(HttpUtility.HtmlDecode(rowValue)!, _coMaxLength);
    }

    /// <summary>
    /// Truncate the text with the max lehgth
    /// </summary>
    /// <param name="value"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    private string? Truncate(string? value, int length)
    {
        if (String.IsNullOrEmpty(value)) return value;
        // The marker fits inside the limit: with 90 and "...", values of up to 87 characters pass
        // unchanged. Longer ones keep 87 characters plus "...", for 90 in total.
        return value.Length <= length - _coTextOverflow.Length ? value : value.Substring(0, length - _coTextOverflow.Length) + _coTextOverflow;
    }

    #endregion Region private methods
    #region Lifecycle methods

    protected override async Task OnParametersSetAsync()
    {
        // Resetting the flags shows the loader again until LoadHistory completes for the new
        // parameters. Another node drops the models and lists of the node before, so its own are
        // fetched.
        _loadedAttributes = false;
        _loadedWorkflow = false;
        if (NodeId != _modelsNodeId)
        {
            _modelsNodeId = NodeId;
            WorkflowModel = null;
            AttributeModel = null;
            _workflowHistory = null;
            _workflowAttribute = null;
        }
        await LoadHistory();
    }
    protected override void OnAfterRender(bool firstRender)
    {

        if (firstRender)
        {
            // On first render the history tab is preferred, and the attribute tab opens only when
            // history is not applied. With neither applied, no tab is active.
            if (ApplyWfHistory)
            {
                OpenTab(ID_TAB_WORKFLOW_HISTORY);
            }
            else if (ApplyWfAttributes)
            {
                OpenTab(ID_TAB_WORKFLOW_ATTRIBUTE);
            }
        }
    }


    private async Task Refresh()
    {
        // _refreshing stays true across both fetches, so both models are refetched and the loader
        // is shown until they finish.
        _refreshing = true;
        await LoadHistory();
        _refreshing = false;
    }
    #endregion Lifecycle methods
}
