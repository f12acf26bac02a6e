namespace Metis.WebUI.Shared.MyTasks;

/// <summary>A workflow step a task can be moved to (a next step for Done, a previous one for Send Back).</summary>
public class TargetStep
{
    public string StepKey { get; set; } = "";
    public string Name { get; set; } = "";
    public bool CommentRequired { get; set; }
}
