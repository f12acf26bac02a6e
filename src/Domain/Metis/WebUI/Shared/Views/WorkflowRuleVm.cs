namespace Metis.WebUI.Shared.Views;

/// <summary>A rule checked at a workflow step.</summary>
public class WorkflowRuleVm
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
}
