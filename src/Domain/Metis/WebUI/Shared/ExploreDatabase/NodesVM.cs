using Metis.WebUI.Shared.Nodes;

namespace Metis.WebUI.Shared.ExploreDatabase;

/// <summary>One page of nodes with the count over all pages; for a type, its name and description.</summary>
public class NodesVM
{
    public List<MNodeDto> Types { get; set; } = new();
    public int TotalItems { get; set; }
    public string Description { get; set; } = "";
    public string TypeName { get; set; } = "";
}
