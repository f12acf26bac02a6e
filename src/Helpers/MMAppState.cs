using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Nodes;

namespace SharedUI.Helpers;

/// <summary>
/// The app-wide UI state, one shared instance: every component that shows part of it subscribes
/// to ChangeState.
/// </summary>
public class MMAppState
{
    public event Action? ChangeState;

    public void StateChanged() => ChangeState?.Invoke();

    public bool IsDebugMode { get; set; }

    public NodesCriteriaDto SearchCriteria { get; set; } = new();
    public NodesCriteriaDto TasksCriteria { get; set; } = new();
    public NodesCriteriaDto NodesCriteria { get; set; } = new();

    public bool WorkflowChange { get; set; }
}
