// Stand-in for the back end's home, help and cache services: shortcuts, recent items, startable methods,
// nodes by type and key, and the server caches (a bucket per kind of data, filled by the API's own requests).
namespace Api;

public class Shortcut
{
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public string Uri { get; set; } = "";
    public string Color { get; set; } = "";
    public string ColorTetxFooter { get; set; } = "";
    public bool AdminOnly { get; set; }
}

/// <summary>The API's caches: the distinct requests answered per kind of data since the last clear.</summary>
public class ApiCaches
{
    public static readonly string[] Types = { "Nodes", "Methods", "Views", "Workflow", "Dashboards", "Users" };
    public Dictionary<string, HashSet<string>> Entries { get; } = Types.ToDictionary(t => t, _ => new HashSet<string>());

    public static string? TypeOf(string path)
    {
        var segment = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Skip(1).FirstOrDefault()?.ToLowerInvariant() ?? "";
        return segment switch
        {
            "node" or "nodes" or "exploredatabase" or "searchglobal" or "types" or "welcomepickup" => "Nodes",
            "method" or "methodkey" or "homemethods" or "notifications" or "grid" or "treenodes" or "controlvalue" => "Methods",
            "views" => "Views",
            "mytasks" or "workflow" or "workflows" => "Workflow",
            "dashboards" or "dashboard" or "powerbi" or "fenix" => "Dashboards",
            "systeminfo" or "welcomeshortcuts" or "users" => "Users",
            _ => null,
        };
    }
}

public static class HomeEndpoints
{
    public static string UserName(this IConfiguration config) => config["User:Name"] ?? "admin";

    public static bool UserIsAdmin(this IConfiguration config) => config.GetValue("User:IsAdmin", true);

    /// <summary>Supers: the user has the role Super (the client's policy OnlySupersAllowed).</summary>
    public static bool UserIsSuper(this IConfiguration config) => config.GetSection("User:Roles").Get<string[]>()?.Contains("Super") == true;

    /// <summary>The value as JSON, and a "nothing" answer as 200 with the body null.</summary>
    public static IResult JsonOrNull(object? value) => value == null ? Results.Content("null", "application/json") : Results.Json(value, Store.Json);

    public static void MapHome(this WebApplication app)
    {
        var config = app.Configuration;

        // Every answered api request fills its cache bucket.
        app.Use(async (context, next) =>
        {
            await next();
            var path = context.Request.Path.Value ?? "";
            var type = path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) && context.Response.StatusCode < 400 ? ApiCaches.TypeOf(path) : null;
            if (type != null)
            {
                var store = context.RequestServices.GetRequiredService<Store>();
                var caches = store.Get<ApiCaches>("apiCaches");
                lock (store.Sync)
                    caches.Entries[type].Add(path.ToLowerInvariant() + context.Request.QueryString);
            }
        });

        app.MapGet("/api/WelcomeShortcuts", (Store store) =>
            store.Get<List<Shortcut>>("shortcuts").Where(s => !s.AdminOnly || config.UserIsAdmin())
                .Select(s => new { s.Title, s.Description, s.Uri, s.Color, s.ColorTetxFooter }));

        app.MapGet("/api/welcomepickup", (NodeStore nodes) =>
        {
            var user = config.UserName();
            var recent = nodes.Nodes
                .Where(n => string.Equals(n.Owner, user, StringComparison.OrdinalIgnoreCase) || string.Equals(n.Sender, user, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(n => n.Modified).Take(8)
                .Select(n => new { n.Oid, n.Name, UriPath = n.QueueOid > 0 ? $"/mytasks/{n.QueueOid}/{n.Oid}" : $"/nodeview/{n.Oid}", n.TypeName });
            return new { HomePickupDtos = recent.ToList() };
        });

        app.MapGet("/api/homemethods", (Store store) => new
        {
            // The methods a user may start.
            HomeMethodsDtos = store.Get<List<MethodDef>>("methods").Where(m => m.Startable)
                .Select(m => new { m.Oid, m.Name, m.Description, m.Group }).ToList(),
        });

        app.MapGet("/api/node/bytypeandkey", (string? type, string? key, NodeStore nodes) =>
        {
            var node = nodes.Nodes.FirstOrDefault(n =>
                string.Equals(n.TypeKey, type, StringComparison.OrdinalIgnoreCase) && string.Equals(n.Key, key, StringComparison.OrdinalIgnoreCase));
            return JsonOrNull(node == null ? null : ViewsEndpoints.NodeDto(node, nodes));
        });

        app.MapGet("/api/admin/cache", (Store store) =>
        {
            if (!config.UserIsSuper())
                return Results.Json(Array.Empty<object>());
            var caches = store.Get<ApiCaches>("apiCaches");
            lock (store.Sync)
                return Results.Json(ApiCaches.Types.Select(t => new { KeyType = t, caches.Entries[t].Count }).ToList(), Store.Json);
        });

        app.MapGet("/api/admin/cache/clear", (Store store) =>
        {
            if (!config.UserIsSuper())
                return Results.Text("false");
            var caches = store.Get<ApiCaches>("apiCaches");
            lock (store.Sync)
                foreach (var entries in caches.Entries.Values)
                    entries.Clear();
            return Results.Text("true");
        });
    }
}
