// Stand-in for the back end's node, view and workflow services used by the node pages.
namespace Api;

public class ViewDefinition
{
    public int Oid { get; set; }
    public string DisplayKey { get; set; } = "";
    public string Name { get; set; } = "";
    public string Acid { get; set; } = "";
    public bool Editable { get; set; }
    public int Sequence { get; set; }
    /// <summary>The sections (first URL segment of the page, upper case) that show this view.</summary>
    public List<string> Sections { get; set; } = new();
    /// <summary>The last step of the XPath context the view is for: the node's type.</summary>
    public string Context { get; set; } = "";
    public bool IsDefault { get; set; }
    public string XmlConfig { get; set; } = "";
}

public class NodeRole
{
    public int NodeOid { get; set; }
    public string Role { get; set; } = "";
    public string RoleName { get; set; } = "";
    public string User { get; set; } = "";
    public string FullName { get; set; } = "";
}

public static class ViewsEndpoints
{
    /// <summary>A node as the client's MNodeDto reads it, with the XPath of its place in the database.</summary>
    public static object NodeDto(Node n, NodeStore nodes) => new
    {
        n.Oid, n.Identity, n.Name, n.Description, n.TypeKey, n.TypeName, n.ProcessName, n.StepName,
        ModifiedTimeZone = n.Modified,
        XPath = $"SYSTEM_ROOT/{nodes.Types.FirstOrDefault(t => t.Key == n.TypeKey)?.Section ?? "NODES"}/{n.TypeKey}",
    };

    private static object WorkflowDto(int oid, string identity, string name, string description, string typeKey, string typeName, string process, string step) => new
    {
        Oid = oid, Identity = identity, Name = name, Description = description, TypeKey = typeKey, TypeName = typeName,
        ProcessName = process, StepName = step, XPath = $"SYSTEM_ROOT/WORKFLOWS/{typeKey}",
    };

    public static void MapViews(this WebApplication app)
    {
        app.MapGet("api/node/byoid", (int oid, NodeStore nodes, Store store) =>
        {
            lock (store.Sync) { var n = nodes.Find(oid); return HomeEndpoints.JsonOrNull(n == null ? null : NodeDto(n, nodes)); }
        });
        app.MapGet("api/node/byidentity", (string identity, NodeStore nodes, Store store) =>
        {
            lock (store.Sync) { var n = nodes.FindByIdentity(identity); return HomeEndpoints.JsonOrNull(n == null ? null : NodeDto(n, nodes)); }
        });
        app.MapGet("api/node/bytype", (string type, NodeStore nodes, Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(nodes.Nodes.Where(n => n.TypeKey.Equals(type, StringComparison.OrdinalIgnoreCase)).OrderBy(n => n.Name).Select(n => NodeDto(n, nodes)).ToList());
        });
        app.MapGet("api/node/attributes", (int oid, NodeStore nodes, Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(nodes.Find(oid)?.Attributes.OrderBy(a => a.Key).Select(a => new { a.Key, a.Value }).ToList() ?? new());
        });
        app.MapGet("api/node/roles", (int oid, Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.Get<List<NodeRole>>("nodeRoles").Where(r => r.NodeOid == oid).ToList());
        });

        // The views a section shows for a node type: the others by sequence, the default one last.
        app.MapGet("api/views/views", (string? section, string? region, string? xpathContext, Store store) =>
        {
            var context = (xpathContext ?? "").Split('/').Last();
            lock (store.Sync)
            {
                var views = store.Get<List<ViewDefinition>>("views")
                    .Where(v => v.Sections.Contains(section ?? "", StringComparer.OrdinalIgnoreCase)
                                && v.Context.Equals(context, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(v => v.IsDefault).ThenBy(v => v.Sequence)
                    .Select(v => new { v.Oid, v.DisplayKey, v.Acid, v.Editable, v.Sequence, v.Name, v.XmlConfig })
                    .ToList();
                return Results.Ok(new { Views = views });
            }
        });

        app.MapGet("api/workflows/{key}", (string key, Store store) =>
        {
            lock (store.Sync)
                return HomeEndpoints.JsonOrNull(store.Get<List<WorkflowDef>>("workflows").FirstOrDefault(w => w.Key.Equals(key, StringComparison.OrdinalIgnoreCase)));
        });

        // The path from a workflow down to its step and the step's rule, as nodes (empty when the workflow is unknown).
        app.MapGet("api/workflows/node", (string wf, string? step, string? rule, Store store) =>
        {
            var path = new List<object>();
            lock (store.Sync)
            {
                var w = store.Get<List<WorkflowDef>>("workflows").FirstOrDefault(x => x.Key.Equals(wf, StringComparison.OrdinalIgnoreCase));
                if (w == null)
                    return Results.Ok(path);
                path.Add(WorkflowDto(w.Oid, w.Key, w.Name, w.Description, "WORKFLOW", "Workflow", w.Name, ""));
                if (string.IsNullOrEmpty(step))
                    return Results.Ok(path);
                var s = w.Steps.FirstOrDefault(x => x.Key.Equals(step, StringComparison.OrdinalIgnoreCase));
                if (s == null)
                    return Results.Ok(new List<object>());
                path.Add(WorkflowDto(s.Oid, $"{w.Key}/{s.Key}", s.Name, $"Step {s.Sequence} of {w.Name}", "WORKFLOW_STEP", "Workflow step", w.Name, s.Name));
                if (string.IsNullOrEmpty(rule))
                    return Results.Ok(path);
                var r = s.Rules.FirstOrDefault(x => x.Key.Equals(rule, StringComparison.OrdinalIgnoreCase));
                if (r == null)
                    return Results.Ok(new List<object>());
                path.Add(WorkflowDto(r.Oid, $"{w.Key}/{s.Key}/{r.Key}", r.Name, r.Description, "WORKFLOW_RULE", "Workflow rule", w.Name, s.Name));
                return Results.Ok(path);
            }
        });
    }
}
