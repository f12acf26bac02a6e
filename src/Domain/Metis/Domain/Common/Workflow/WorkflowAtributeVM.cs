namespace Metis.Domain.Common.Workflow;

/// <summary>The change history of a node's attributes.</summary>
public class WorkflowAtributeVM
{
    public List<WorkflowAtributeItem> Data { get; set; } = new();
}
