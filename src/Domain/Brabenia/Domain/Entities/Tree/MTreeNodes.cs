namespace Brabenia.Domain.Entities.Tree;

/// <summary>The children of one tree node.</summary>
public class MTreeNodes
{
    public List<TreeNode> TreeNodes { get; set; } = new();
}
