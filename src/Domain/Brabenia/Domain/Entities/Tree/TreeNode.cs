namespace Brabenia.Domain.Entities.Tree;

/// <summary>A child node as the API sends it: its key (a positive integer as text) and its text.</summary>
public class TreeNode
{
    public string Id { get; set; }
    public string Text { get; set; }
}
