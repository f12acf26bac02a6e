namespace Brabenia.WebUI.Shared.ExploreDatabase;

/// <summary>The node types for the explorer, and the colour of their cards.</summary>
public class NodesByTypesVM
{
    public List<NodeTypeDto> Nodes { get; set; } = new();
    public string Color { get; set; } = "";
}
