using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.MyTasks;

namespace SharedUI.Pages.MyTasks;

/// <summary>
/// The signed-in user's workflow tasks: search, order and page the list (State.TasksCriteria),
/// tick tasks and move them with Done, Send Back or Reassign.
/// </summary>
public partial class MyTasksPage
{
    private string _searchText = "";
    private List<TaskDto> _selected = new();
    /// <summary>"Done", "Send Back" or "Reassign" while the action dialog is open.</summary>
    private string? _direction;
    private int _dialogKey;

    protected override void OnInitialized()
    {
        _searchText = State.TasksCriteria.SearchToken;
        State.ChangeState += OnStateChanged;
        // The section root of the breadcrumb (a node page's trail would stay otherwise).
        State.Breadcrumb.AddItem("My Tasks", "mytasks", true);
    }

    private void OnStateChanged() => InvokeAsync(StateHasChanged);

    private void Search()
    {
        State.TasksCriteria.SearchToken = _searchText?.Trim() ?? "";
        State.TasksCriteria.Page = 1;
        State.TasksCriteria.NewFilter = true;
        _selected = new();
    }

    private void Reset()
    {
        _searchText = "";
        Search();
    }

    private void Order(Microsoft.AspNetCore.Components.ChangeEventArgs e)
    {
        var parts = (e.Value?.ToString() ?? "|NONE").Split('|');
        State.TasksCriteria.OrderBy = new OrderBy { Column = parts[0], Direction = parts[1] };
        State.TasksCriteria.NewOrder = true;
        _selected = new();
    }

    private void OnPage(PagerDto pager) => _selected = new();

    private void OnSelectionChanged(List<TaskDto> tasks) => _selected = tasks;

    private void Open(string direction)
    {
        if (_selected.Count == 0)
            return;
        _dialogKey++;
        _direction = direction;
    }

    private void Close(bool moved)
    {
        _direction = null;
        if (moved)
            _selected = new();
    }

    public void Dispose() => State.ChangeState -= OnStateChanged;
}
