namespace Metis.WebUI.Shared.Common;

/// <summary>What a paginator reports when a page is chosen.</summary>
public class PagerDto
{
    public int Page { get; set; }
}
