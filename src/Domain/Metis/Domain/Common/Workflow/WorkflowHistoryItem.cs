namespace Metis.Domain.Common.Workflow;

/// <summary>One step a node went through in a workflow.</summary>
public class WorkflowHistoryItem
{
    public string Workflow { get; set; } = "";
    public string Step { get; set; } = "";
    public string Owner { get; set; } = "";
    public string Router { get; set; } = "";
    public DateTime? Datetime { get; set; }
    public bool Active { get; set; }
    public int QueueOid { get; set; }
}
