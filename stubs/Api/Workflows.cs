// Stand-in for the back end's workflow definitions: each workflow with its steps (queues, next and previous step) and rules.
namespace Api;

public class Workflow
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public List<WorkflowStep> Steps { get; set; } = new();
}

public class WorkflowStep
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public int Sequence { get; set; }
    public List<WorkflowQueue> Queues { get; set; } = new();
    /// <summary>The key of the step a task goes to on Done ("" on the last step).</summary>
    public string Next { get; set; } = "";
    /// <summary>The key of the step a task goes back to on Send Back ("" on the first step).</summary>
    public string Previous { get; set; } = "";
    public List<WorkflowRule> Rules { get; set; } = new();
}

public class WorkflowQueue
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public List<string> Users { get; set; } = new();
}

public class WorkflowRule
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
}
