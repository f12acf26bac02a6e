namespace Metis.WebUI.Shared.Views;

/// <summary>One stored attribute value of a node.</summary>
public class NodeAttributeVm
{
    public string Key { get; set; } = "";
    public string Value { get; set; } = "";
}
