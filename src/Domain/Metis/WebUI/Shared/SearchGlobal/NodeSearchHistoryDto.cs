namespace Metis.WebUI.Shared.SearchGlobal;

/// <summary>A search the user ran: the phrase and the category it ran in.</summary>
public class NodeSearchHistoryDto
{
    public string Title { get; set; } = "";
    public string CategoryKey { get; set; } = "";
    public string CategoryName { get; set; } = "";
}
