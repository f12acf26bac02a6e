// Stand-in for the back end's node list queries (search and explorer): criteria, filter, order and page.
using System.Text.Json;

namespace Api;

/// <summary>The criteria JSON the client sends (NodesCriteriaDto); the busy flags in it are ignored.</summary>
public class NodeListCriteria
{
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 6;
    public string? SearchToken { get; set; }
    public string? FilterBy { get; set; }
    public NodeListOrder? OrderBy { get; set; }

    public static NodeListCriteria Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new NodeListCriteria();
        return JsonSerializer.Deserialize<NodeListCriteria>(json, Store.Json) ?? new NodeListCriteria();
    }
}

public class NodeListOrder
{
    public string? Column { get; set; }
    public string? Direction { get; set; }
}

public static class NodeListQuery
{
    /// <summary>Orders by NAME, TYPE or LASTUPDATE, ASC or DESC; no column or NONE gives the default order (by name).</summary>
    public static IEnumerable<Node> Order(IEnumerable<Node> nodes, NodeListOrder? order)
    {
        var direction = (order?.Direction ?? "").ToUpperInvariant();
        bool desc = direction == "DESC";
        if (direction is "" or "NONE")
            return nodes.OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase);
        IOrderedEnumerable<Node> sorted = (order?.Column ?? "").ToUpperInvariant() switch
        {
            "TYPE" => desc ? nodes.OrderByDescending(n => n.TypeName, StringComparer.OrdinalIgnoreCase) : nodes.OrderBy(n => n.TypeName, StringComparer.OrdinalIgnoreCase),
            "LASTUPDATE" => desc ? nodes.OrderByDescending(n => n.Modified) : nodes.OrderBy(n => n.Modified),
            "NAME" => desc ? nodes.OrderByDescending(n => n.Name, StringComparer.OrdinalIgnoreCase) : nodes.OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase),
            _ => nodes.OrderBy(n => 0)
        };
        return sorted.ThenBy(n => n.Name, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>One page of the ordered nodes, as NodesVM with the count over all pages.</summary>
    public static object Page(List<Node> nodes, NodeListCriteria criteria, string description = "")
    {
        int size = criteria.PageSize > 0 ? criteria.PageSize : 6;
        int page = Math.Max(1, criteria.Page);
        var types = nodes.Skip((page - 1) * size).Take(size).Select(n => new
        {
            n.Oid,
            n.Identity,
            n.Name,
            n.Description,
            n.TypeKey,
            n.TypeName,
            ModifiedTimeZone = n.Modified.ToLocalTime()
        }).ToList();
        return new { types, totalItems = nodes.Count, description };
    }
}
