namespace Metis.WebUI.Shared.MyTasks;

/// <summary>One page of the signed-in user's tasks, with the count over all pages.</summary>
public class MyTasksVm
{
    public List<TaskDto> Tasks { get; set; } = new();
    public int TotalItems { get; set; }
}
