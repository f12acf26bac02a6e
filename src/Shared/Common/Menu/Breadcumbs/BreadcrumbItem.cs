using Metis.WebUI.Shared.Common.Models;

namespace SharedUI.Shared.Common.Menu.Breadcumbs;

public class BreadcrumbItem
{
    public string Name { get; set; } = "";
    public string Url { get; set; } = "";
    public bool IsSectionRoot { get; set; }
    /// <summary>The context to restore when the user goes back to this page; null for plain links.</summary>
    public PageContextInfo? Context { get; set; }
}
