namespace Metis.WebUI.Shared.MyTasks;

/// <summary>One workflow task of the signed-in user: a node waiting in one of the user's step queues.</summary>
public class TaskDto
{
    public int Oid { get; set; }
    public int QueueOid { get; set; }
    public string TypeName { get; set; } = "";
    public string ProcessName { get; set; } = "";
    public string Title { get; set; } = "";
    public string StepName { get; set; } = "";
    public string SentBy { get; set; } = "";
    public DateTime SentAt { get; set; }
    public bool IsSelected { get; set; }
}
