namespace Metis.WebUI.Shared.Views;

/// <summary>A queue of a workflow step: the user who works it.</summary>
public class WorkflowQueueVm
{
    public int Oid { get; set; }
    public string UserName { get; set; } = "";
}
