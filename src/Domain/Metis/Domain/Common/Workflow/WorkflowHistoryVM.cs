namespace Metis.Domain.Common.Workflow;

/// <summary>The workflow queue history of a node.</summary>
public class WorkflowHistoryVM
{
    public List<WorkflowHistoryItem> Data { get; set; } = new();
}
