// Stand-in for the back end's workflow tables: the workflow definitions (steps, their order and their user
// queues), the queue history of each node, and the change history of node attributes.
namespace Api;

/// <summary>A workflow (process) of the "workflows" seed section.</summary>
public class WorkflowDef
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public List<WorkflowStepDef> Steps { get; set; } = new();

    public WorkflowStepDef? Step(string key) => Steps.FirstOrDefault(s => s.Key == key);
}

public class WorkflowStepDef
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public int Sequence { get; set; }
    public List<string> Next { get; set; } = new();
    public List<string> Previous { get; set; } = new();
    public List<WorkflowQueueDef> Queues { get; set; } = new();
    public List<WorkflowRule> Rules { get; set; } = new();
}

/// <summary>A rule checked at a workflow step.</summary>
public class WorkflowRule
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
}

/// <summary>A user's queue in a step.</summary>
public class WorkflowQueueDef
{
    public int Oid { get; set; }
    public string UserName { get; set; } = "";
}

/// <summary>One stay of a node in a step queue (the "workflowHistory" section); the active one is where the node is now.</summary>
public class QueueEntry
{
    public int NodeOid { get; set; }
    public string StepKey { get; set; } = "";
    public int QueueOid { get; set; }
    public string Owner { get; set; } = "";
    public string Router { get; set; } = "";
    public DateTime Datetime { get; set; }
    public bool Active { get; set; }
    public string Comment { get; set; } = "";
}

/// <summary>One value a node attribute took (the "attributeHistory" section).</summary>
public class AttributeChange
{
    public int NodeOid { get; set; }
    public string Name { get; set; } = "";
    public string Value { get; set; } = "";
    public string ModifiedBy { get; set; } = "";
    public DateTime ModifiedOn { get; set; }
}
