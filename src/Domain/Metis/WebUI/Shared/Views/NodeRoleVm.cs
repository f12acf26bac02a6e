namespace Metis.WebUI.Shared.Views;

/// <summary>A person in a role of a node's regulatory project.</summary>
public class NodeRoleVm
{
    public string Role { get; set; } = "";
    public string RoleName { get; set; } = "";
    public string User { get; set; } = "";
    public string FullName { get; set; } = "";
}
