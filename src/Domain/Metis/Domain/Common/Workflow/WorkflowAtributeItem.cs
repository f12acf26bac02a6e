/*
 * Records one value a node attribute held, with who changed it, when, and an Active flag.
 */
namespace Metis.Domain.Common.Workflow;

/// <summary>One value a node attribute had.</summary>
public class WorkflowAtributeItem
{
    public string Name { get; set; } = "";
    public string Value { get; set; } = "";
    public string ModifiedBy { get; set; } = "";
    public DateTime? ModifiedOn { get; set; }
    public bool Active { get; set; }
}
