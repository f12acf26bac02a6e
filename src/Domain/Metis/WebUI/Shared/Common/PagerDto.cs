namespace Metis.WebUI.Shared.Common;

/// <summary>The page a paginator moved to.</summary>
public class PagerDto
{
    public int Page { get; set; }
}
