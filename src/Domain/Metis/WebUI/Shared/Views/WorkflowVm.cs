/*
 * Describes one workflow by Oid, key, name and description, with its steps as WorkflowStepVm
 * items.
 */
namespace Metis.WebUI.Shared.Views;

/// <summary>A workflow definition with its steps.</summary>
public class WorkflowVm
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public List<WorkflowStepVm> Steps { get; set; } = new();
}
