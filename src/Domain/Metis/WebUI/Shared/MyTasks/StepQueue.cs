namespace Metis.WebUI.Shared.MyTasks;

/// <summary>A user's queue in a workflow step: the receiver of a moved or reassigned task.</summary>
public class StepQueue
{
    public int QueueOid { get; set; }
    public string UserName { get; set; } = "";
}
