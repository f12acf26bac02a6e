namespace Metis.WebUI.Shared.Views;

/// <summary>A queue of a workflow step and the users who work it.</summary>
public class WorkflowQueueVm
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public List<string> Users { get; set; } = new();
}
