namespace Metis.WebUI.Shared.Common.Models;

/// <summary>Where the user is: the section, the XPath context, the node identity and the region.</summary>
public class PageContextInfo
{
    public string Identity { get; set; } = "";
    public string XPath { get; set; } = "";
    public string RegionKey { get; set; } = "";
    public string SectionKey { get; set; } = "";
}
