/*
 * Shows one page of the user's tasks, fetched from the mytasks API using the criteria object the
 * parent passes in. Each time parameters are set, the component reloads when the shared state
 * reports a workflow change, when the requested page differs from the last loaded page, or when
 * the criteria flag a new filter or order. While loading, it writes busy flags, item counts and
 * cleared request flags back onto that same criteria object. Selected rows are reported to the
 * parent through a callback. Clicking a row, or pressing Enter on it, navigates to that task's
 * page.
 */
using AnyClone;
using Microsoft.AspNetCore.Components;
using Metis.WebUI.Shared.Common;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Metis.WebUI.Shared.MyTasks;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using SharedUI.Helpers;
using System.Net.Http.Json;

namespace SharedUI.Shared.MyTasks
{
    public partial class TasksList
    {
        /// <summary>
        /// Starts as an empty view model and is replaced by each successful response; LocalOrder
        /// reads its Tasks when the order is reset.
        /// </summary>
        public MyTasksVm Model { get; set; } = new();
        private List<TaskDto>? _tasks;
        /// <summary>
        /// Holds the page of the last successful load. With the start value of 0, a criteria page
        /// of 1 triggers a load on the first parameter set, while page 0 with no flags set loads
        /// nothing.
        /// </summary>
        private int CurrentPage { get; set; } = 0;
        private bool _isSelectionChanged = false;
        private IDictionary<string, object> _additionalParamters = new Dictionary<string, object>();
        public bool _showInitialAlert = false;

        [Inject]
        IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;
        [Inject] private MMAppState State { get; set; } = null!;
        [Inject] private HttpClient HttpClient { get; set; } = null!;

        [Inject] NavigationManager Navigation { get; set; } = null!;

        /// <summary>
        /// This object is shared with the parent and mutated here, so the parent sees the loading
        /// flags, totals and cleared NewFilter and NewOrder values.
        /// </summary>
        [Parameter, EditorRequired] public NodesCriteriaDto TasksCriteria { get; set; } = null!;

        [Parameter] public EventCallback<List<TaskDto>> OnSelectionChanged { get; set; }

        protected override async Task OnInitializedAsync()
        {
            State.StateChanged();
        }

        protected override async Task OnParametersSetAsync()
        {
            ////get latest results from the API
            if (State.WorkflowChange)
            {
                // A successful load sets CurrentPage to Page and clears both New flags, so the
                // checks below do not start a second load.
                await LoadAsync();
            }
            ////load when page number is changed
            if (CurrentPage != TasksCriteria.Page)
            {
                await LoadAsync();
            }
            else
            {
                // A new filter drops the current rows, so _tasks stays null until the filtered
                // response arrives; a new order keeps the old rows visible during the reload.
                if (TasksCriteria.NewFilter || TasksCriteria.NewOrder)
                {
                    //Clear tasks list
                    if (TasksCriteria.NewFilter) _tasks = null;
                    await LoadAsync();
                }
            }
        }

        /// <summary>
        /// Re-sorts the rows on the client. An unknown column leaves _tasks unchanged. For example,
        /// column "name" with direction "desc" orders by ProcessName descending.
        /// </summary>
        private void LocalOrder()
        {
            // Comparisons are upper-cased, so criteria values match in any letter case. The "NONE"
            // direction rebuilds _tasks from Model.Tasks with the newest SentAt first, discarding
            // any earlier sort.
            if (TasksCriteria.OrderBy.Direction.ToUpper() == "NONE")
            {
                _tasks = Model.Tasks.OrderByDescending(o => o.SentAt).ToList();
            }
            else
            {
                switch (TasksCriteria.OrderBy.Column.ToUpper())
                {
                    case "NAME":
                        if (TasksCriteria.OrderBy.Direction.ToUpper() == "ASC")
                        {
                            _tasks = _tasks.OrderBy(o => o.ProcessName).ToList();
                        }
                        else
                        {
                            _tasks = _tasks.OrderByDescending(o => o.ProcessName).ToList();
                        }
                        break;
                    case "TYPE":
                        if (TasksCriteria.OrderBy.Direction.ToUpper() == "ASC")
                        {
                            _tasks = _tasks.OrderBy(o => o.TypeName).ToList();
                        }
                        else
                        {
                            _tasks = _tasks.OrderByDescending(o => o.TypeName).ToList();
                        }
                        break;
                    case "LASTUPDATE":
                        if (TasksCriteria.OrderBy.Direction.ToUpper() == "ASC")
                        {
                            _tasks = _tasks.OrderBy(o => o.SentAt).ToList();
                        }
                        else
                        {
                            _tasks = _tasks.OrderByDescending(o => o.SentAt).ToList();
                        }
                        break;
                }

            }
        }

        private async Task LoadAsync()
        {
            // LoadingFlag stops a second request from starting while one is still in flight.
            if (TasksCriteria.LoadingFlag == false)
            {
                try
                {
                    TasksCriteria.LoadingFlag = true;
                    TasksCriteria.isLoadingSearch = true;
                    TasksCriteria.isSearchButtonDisabled = true;
                    TasksCriteria.Processing = true;
                    State.StateChanged();
                    // The whole criteria object travels as escaped JSON in a single query
                    // parameter.
                    string uri = "api/mytasks/?criteria=" + Uri.EscapeDataString(JsonConvert.SerializeObject(TasksCriteria));
                    Model = await HttpClient.GetFromJsonAsync<MyTasksVm>(uri);
                    _tasks = Model.Tasks;
                    // Recording the page and clearing both New flags keeps the next parameter set
                    // from reloading the same data.
                    CurrentPage = TasksCriteria.Page;
                    TasksCriteria.CurrentPageItems = Model.Tasks.Count();
                    TasksCriteria.TotalItems = Model.TotalItems;
                    TasksCriteria.NewFilter = false;
                    TasksCriteria.NewOrder = false;
                    TasksCriteria.LoadingFlag = false;
                    State.WorkflowChange = false;
                    TasksCriteria.isLoadingSearch = false;
                    TasksCriteria.isSearchButtonDisabled = false;
                    TasksCriteria.Processing = false;
                    State.StateChanged();
                    // Set only after a successful response.
                    _showInitialAlert = true;
                }
                catch (AccessTokenNotAvailableException exception)
                {
                    // Redirect sends the user to sign in for a new token. Other exceptions pass to
                    // the caller after the finally block runs.
                    exception.Redirect();
                }
                finally
                {
                    // A failed request clears the busy flags too, so a later search or page loads.
                    TasksCriteria.LoadingFlag = false;
                    TasksCriteria.isLoadingSearch = false;
                    TasksCriteria.isSearchButtonDisabled = false;
                    TasksCriteria.Processing = false;
                }
            }
        }

        private void SendSelectedTask()
        {
            _isSelectionChanged = true;
            // The parent receives a new list of only the rows with IsSelected set.
            OnSelectionChanged.InvokeAsync(_tasks.Where(o => o.IsSelected).ToList());
        }

        private void SelectTask(TaskDto _task)
        {
            // For QueueOid 7 and Oid 42, this navigates to "/mytasks/7/42".
            Navigation.NavigateTo($"/mytasks/{_task.QueueOid}/{_task.Oid}");
        }
        public void Enter(KeyboardEventArgs e, TaskDto task)
        {
            // Code names the physical key, so both the main Enter key and the numpad Enter key
            // open the task.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                SelectTask(task);
            }
        }


    }
}
