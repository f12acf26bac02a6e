namespace Metis.WebUI.Shared.Views;

/// <summary>A step of a workflow: its queues, the steps before and after it, and its rules.</summary>
public class WorkflowStepVm
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public int Sequence { get; set; }
    public List<WorkflowQueueVm> Queues { get; set; } = new();
    public List<string> Next { get; set; } = new();
    public List<string> Previous { get; set; } = new();
    public List<WorkflowRuleVm> Rules { get; set; } = new();
}
