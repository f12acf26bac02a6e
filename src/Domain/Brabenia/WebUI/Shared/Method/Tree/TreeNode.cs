namespace Brabenia.WebUI.Shared.Method.Tree;

/// <summary>A node of a tree field as the field shows it: its loaded children and its tick.</summary>
public class TreeNode
{
    public string Key { get; set; }
    public string Description { get; set; }
    public bool IsSelected { get; set; }
    public List<TreeNode> Nodes { get; set; } = new();
    public int Level { get; set; }
}
