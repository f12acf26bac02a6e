// Stand-in for the back end's global search: a free-text search over node names and attribute values, and each user's search history.
namespace Api;

public static class SearchEndpoints
{
    /// <summary>Words the free-text index leaves out.</summary>
    private static readonly HashSet<string> StopWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "the", "a", "is", "of", "to", "an", "for", "with", "as", "at", "by", "in", "like", "into", "out", "after", "over", "onto", "near", "and", "or"
    };

    public class SearchHistoryItem
    {
        public string Title { get; set; } = "";
        public string CategoryKey { get; set; } = "";
        public string CategoryName { get; set; } = "";
    }

    public static void MapSearch(this WebApplication app)
    {
        string User() => app.Configuration.UserName();

        app.MapGet("api/searchglobal/getsearchresults", (string? phrase, string? category, string? criteria, Store store, NodeStore nodes) =>
        {
            var query = NodeListCriteria.Parse(criteria);
            var categoryKey = string.IsNullOrWhiteSpace(query.FilterBy) ? (category ?? "ALL") : query.FilterBy;
            var words = (phrase ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                                      .Where(w => !StopWords.Contains(w)).ToList();
            lock (store.Sync)
            {
                Remember(store, User(), (phrase ?? "").Trim(), categoryKey, nodes);
                if (words.Count == 0)
                    return Results.Ok(NodeListQuery.Page(new List<Node>(), query, "FREE_TEXT_EMPTY"));
                var found = nodes.Nodes
                    .Where(n => categoryKey.Equals("ALL", StringComparison.OrdinalIgnoreCase) || n.TypeKey.Equals(categoryKey, StringComparison.OrdinalIgnoreCase))
                    .Where(n => words.All(w => n.Name.Contains(w, StringComparison.OrdinalIgnoreCase)
                                           || n.Attributes.Values.Any(v => v != null && v.Contains(w, StringComparison.OrdinalIgnoreCase))));
                return Results.Ok(NodeListQuery.Page(NodeListQuery.Order(found, query.OrderBy).ToList(), query));
            }
        });

        // The searches the signed-in user ran, the latest first.
        app.MapGet("api/searchglobal/history", (Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(History(store, User()).ToList());
        });
    }

    private static List<SearchHistoryItem> History(Store store, string user)
    {
        var all = store.Get<Dictionary<string, List<SearchHistoryItem>>>("searchHistory");
        if (!all.TryGetValue(user, out var list))
            all[user] = list = new();
        return list;
    }

    private static void Remember(Store store, string user, string phrase, string categoryKey, NodeStore nodes)
    {
        if (phrase == "")
            return;
        var list = History(store, user);
        list.RemoveAll(h => h.Title.Equals(phrase, StringComparison.OrdinalIgnoreCase) && h.CategoryKey.Equals(categoryKey, StringComparison.OrdinalIgnoreCase));
        var categoryName = categoryKey.Equals("ALL", StringComparison.OrdinalIgnoreCase)
            ? "All"
            : nodes.Types.FirstOrDefault(t => t.Key.Equals(categoryKey, StringComparison.OrdinalIgnoreCase))?.Name ?? categoryKey;
        list.Insert(0, new SearchHistoryItem { Title = phrase, CategoryKey = categoryKey, CategoryName = categoryName });
        if (list.Count > 8)
            list.RemoveRange(8, list.Count - 8);
    }
}
