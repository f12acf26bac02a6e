// Stand-in for the back end's database explorer: the node types with their counts, and a type's nodes.
namespace Api;

public static class ExploreEndpoints
{
    public static void MapExplore(this WebApplication app)
    {
        app.MapGet("api/exploredatabase", (Store store, NodeStore nodes) =>
        {
            lock (store.Sync)
            {
                var types = nodes.Types.Select(t => new
                {
                    t.Key,
                    t.Name,
                    t.Description,
                    Count = nodes.Nodes.Count(n => n.TypeKey == t.Key)
                }).ToList();
                return Results.Ok(new { nodes = types, color = "#B975B7" });
            }
        });

        // The nodes of a type whose name or an attribute value holds the search token; null order = default order.
        app.MapGet("api/exploredatabase/getnodesbytype", (string? typekey, string? criteria, Store store, NodeStore nodes) =>
        {
            var query = NodeListCriteria.Parse(criteria);
            var token = (query.SearchToken ?? "").Trim();
            lock (store.Sync)
            {
                var found = nodes.Nodes
                    .Where(n => n.TypeKey.Equals(typekey ?? "", StringComparison.OrdinalIgnoreCase))
                    .Where(n => token == "" || n.Name.Contains(token, StringComparison.OrdinalIgnoreCase)
                                || n.Attributes.Values.Any(v => v != null && v.Contains(token, StringComparison.OrdinalIgnoreCase)));
                return Results.Ok(NodeListQuery.Page(NodeListQuery.Order(found, query.OrderBy).ToList(), query));
            }
        });

        // A type's name and description.
        app.MapGet("api/types", (string? typekey, Store store, NodeStore nodes) =>
        {
            lock (store.Sync)
            {
                var type = nodes.Types.FirstOrDefault(t => t.Key.Equals(typekey ?? "", StringComparison.OrdinalIgnoreCase));
                return type == null ? Results.NotFound() : Results.Ok(new { typeName = type.Name, description = type.Description });
            }
        });
    }
}
