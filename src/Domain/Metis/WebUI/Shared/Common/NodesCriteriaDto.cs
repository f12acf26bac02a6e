/*
 * Carries a paged node search's query and its paginator's state: page, size, search text, filter,
 * sort, item counts and busy flags.
 */
namespace Metis.WebUI.Shared.Common;

public class NodesCriteriaDto
{
    /// <summary>
    /// A new search starts at page 1 with six items per page.
    /// </summary>
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 6;
    public string SearchToken { get; set; } = "";
    public string FilterBy { get; set; } = "";
    public int CurrentPageItems { get; set; }
    public int TotalItems { get; set; }
    public bool NewFilter { get; set; }
    public bool NewOrder { get; set; }
    public bool LoadingFlag { get; set; }
    public bool isLoadingSearch { get; set; }
    public bool isSearchButtonDisabled { get; set; }
    public bool Processing { get; set; }
    public OrderBy? OrderBy { get; set; } = new();
}
