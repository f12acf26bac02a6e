namespace Metis.WebUI.Shared.Nodes;

/// <summary>One database item (node).</summary>
public class MNodeDto
{
    public int Oid { get; set; }
    public string Identity { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string TypeKey { get; set; } = "";
    public string TypeName { get; set; } = "";
    public string ProcessName { get; set; } = "";
    public string StepName { get; set; } = "";
    public DateTime ModifiedTimeZone { get; set; }
    /// <summary>The node's place in the database: the XPath context of its views and methods.</summary>
    public string XPath { get; set; } = "";
}
