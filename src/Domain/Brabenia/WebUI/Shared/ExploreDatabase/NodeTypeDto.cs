namespace Brabenia.WebUI.Shared.ExploreDatabase;

/// <summary>A node type of the database with the number of its nodes.</summary>
public class NodeTypeDto
{
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public int Count { get; set; }
}
