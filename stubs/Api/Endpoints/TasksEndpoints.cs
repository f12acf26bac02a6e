// Stand-in for the back end's task and workflow services: the signed-in user's tasks, the steps and queues a task
// can move to (from the workflow's definition), the move itself, and a node's workflow and attribute history.
namespace Api;

public static class TasksEndpoints
{
    private record TaskRow(int Oid, int QueueOid, string TypeName, string ProcessName, string Title, string StepName,
        string SentBy, DateTime SentAt, bool IsSelected, string TypeKey);

    private class MoveRequest
    {
        public string Direction { get; set; } = "";
        public List<int> NodeOids { get; set; } = new();
        public string? StepKey { get; set; }
        public int QueueOid { get; set; }
        public string? Comment { get; set; }
    }

    public static void MapTasks(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();
        var nodes = app.Services.GetRequiredService<NodeStore>();
        string user = app.Configuration.UserName();
        List<WorkflowDef> Workflows() => store.Get<List<WorkflowDef>>("workflows");
        List<QueueEntry> History() => store.Get<List<QueueEntry>>("workflowHistory");
        WorkflowDef? WorkflowOf(Node node) => Workflows().FirstOrDefault(w => w.Key == node.ProcessKey);
        QueueEntry? ActiveEntry(int nodeOid) => History().LastOrDefault(h => h.NodeOid == nodeOid && h.Active);

        lock (store.Sync)
        {
            // Each node stands where its active queue entry puts it; the values it holds now are its first attribute history.
            foreach (var node in nodes.Nodes)
            {
                if (ActiveEntry(node.Oid) is { } entry && WorkflowOf(node)?.Step(entry.StepKey) is { } step)
                {
                    node.StepKey = step.Key;
                    node.StepName = step.Name;
                    node.QueueOid = entry.QueueOid;
                    node.Owner = entry.Owner;
                    node.Sender = entry.Router;
                }
                nodes.RecordAttributeChanges(node, "System", node.Modified);
            }
        }

        app.MapGet("api/mytasks", (string? criteria) =>
        {
            var c = NodeListCriteria.Parse(criteria);
            lock (store.Sync)
            {
                var tasks = nodes.Nodes
                    .Where(n => n.QueueOid != 0 && string.Equals(n.Owner, user, StringComparison.OrdinalIgnoreCase))
                    .Select(n => new TaskRow(n.Oid, n.QueueOid, n.TypeName, n.ProcessName, n.Name, n.StepName, n.Sender,
                        ActiveEntry(n.Oid)?.Datetime ?? n.Modified, false, n.TypeKey));
                var token = c.SearchToken?.Trim() ?? "";
                if (token != "")
                    tasks = tasks.Where(t => new[] { t.Title, t.TypeName, t.ProcessName, t.StepName, t.SentBy }
                        .Any(v => v.Contains(token, StringComparison.OrdinalIgnoreCase)));
                var filter = c.FilterBy ?? "";
                if (filter != "" && !filter.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                    tasks = tasks.Where(t => t.TypeKey.Equals(filter, StringComparison.OrdinalIgnoreCase) || t.TypeName.Equals(filter, StringComparison.OrdinalIgnoreCase));
                var asc = string.Equals(c.OrderBy?.Direction, "ASC", StringComparison.OrdinalIgnoreCase);
                var desc = string.Equals(c.OrderBy?.Direction, "DESC", StringComparison.OrdinalIgnoreCase);
                Func<TaskRow, IComparable>? key = (c.OrderBy?.Column ?? "").ToUpperInvariant() switch
                {
                    "NAME" => t => t.ProcessName,
                    "TYPE" => t => t.TypeName,
                    "LASTUPDATE" => t => t.SentAt,
                    _ => null
                };
                var list = tasks.ToList();
                list = key != null && (asc || desc)
                    ? (asc ? list.OrderBy(key).ThenBy(t => t.Title) : list.OrderByDescending(key).ThenByDescending(t => t.Title)).ToList()
                    : list.OrderByDescending(t => t.SentAt).ToList();
                var size = c.PageSize > 0 ? c.PageSize : 6;
                var page = Math.Max(1, c.Page);
                return Results.Ok(new { tasks = list.Skip((page - 1) * size).Take(size), totalItems = list.Count });
            }
        });

        app.MapGet("api/mytasks/steps", (int nodeId, string? direction) =>
        {
            lock (store.Sync)
            {
                var node = nodes.Find(nodeId);
                var workflow = node == null ? null : WorkflowOf(node);
                var current = workflow?.Step(node!.StepKey);
                if (current == null)
                    return Results.Ok(new List<object>());
                var back = direction == "Send Back";
                var steps = (back ? current.Previous : current.Next)
                    .Select(k => workflow!.Step(k)).Where(s => s != null)
                    .Select(s => new { stepKey = s!.Key, name = s.Name, commentRequired = back });
                return Results.Ok(steps.ToList());
            }
        });

        // Without a step key: the other users of the task's current step (Reassign).
        app.MapGet("api/mytasks/queues", (int nodeId, string? stepKey) =>
        {
            lock (store.Sync)
            {
                var node = nodes.Find(nodeId);
                var workflow = node == null ? null : WorkflowOf(node);
                var reassign = string.IsNullOrEmpty(stepKey);
                var step = workflow?.Step(reassign ? node!.StepKey : stepKey!);
                if (step == null)
                    return Results.Ok(new List<object>());
                var queues = step.Queues
                    .Where(q => !reassign || !string.Equals(q.UserName, node!.Owner, StringComparison.OrdinalIgnoreCase))
                    .Select(q => new { queueOid = q.Oid, userName = q.UserName });
                return Results.Ok(queues.ToList());
            }
        });

        app.MapPost("api/mytasks/move", (MoveRequest move) =>
        {
            lock (store.Sync)
            {
                if (move.NodeOids.Count == 0)
                    return Results.BadRequest("No tasks selected.");
                var plan = new List<(Node Node, WorkflowStepDef Step, WorkflowQueueDef Queue)>();
                foreach (var oid in move.NodeOids)
                {
                    var node = nodes.Find(oid);
                    if (node == null || node.QueueOid == 0 || !string.Equals(node.Owner, user, StringComparison.OrdinalIgnoreCase))
                        return Results.BadRequest($"Task {oid} is not in your tasks.");
                    var workflow = WorkflowOf(node);
                    var current = workflow?.Step(node.StepKey);
                    if (current == null)
                        return Results.BadRequest($"Task {oid} has no workflow step.");
                    var allowed = move.Direction switch
                    {
                        "Done" => current.Next,
                        "Send Back" => current.Previous,
                        "Reassign" => new List<string> { current.Key },
                        _ => new List<string>()
                    };
                    var targetKey = move.Direction == "Reassign" ? current.Key : move.StepKey ?? "";
                    if (!allowed.Contains(targetKey))
                        return Results.BadRequest($"'{node.Name}' cannot move from {current.Name} to the step '{targetKey}'.");
                    var target = workflow!.Step(targetKey)!;
                    var queue = target.Queues.FirstOrDefault(q => q.Oid == move.QueueOid);
                    if (queue == null)
                        return Results.BadRequest($"The chosen user is not in the queues of the step {target.Name}.");
                    if (move.Direction == "Send Back" && string.IsNullOrWhiteSpace(move.Comment))
                        return Results.BadRequest("Comment is required");
                    plan.Add((node, target, queue));
                }

                var now = DateTime.UtcNow;
                foreach (var (node, step, queue) in plan)
                {
                    foreach (var entry in History().Where(h => h.NodeOid == node.Oid && h.Active))
                        entry.Active = false;
                    History().Add(new QueueEntry
                    {
                        NodeOid = node.Oid, StepKey = step.Key, QueueOid = queue.Oid, Owner = queue.UserName,
                        Router = user, Datetime = now, Active = true, Comment = move.Comment ?? ""
                    });
                    node.StepKey = step.Key;
                    node.StepName = step.Name;
                    node.QueueOid = queue.Oid;
                    node.Owner = queue.UserName;
                    node.Sender = user;
                    node.Modified = now;
                }
                return Results.Ok(new { moved = plan.Count });
            }
        });

        // Every queue entry of the node, newest first (one workflow per node, so the rows of a workflow stay together).
        app.MapGet("api/Workflow/WorkflowHistory", (int nodeId) =>
        {
            lock (store.Sync)
            {
                var node = nodes.Find(nodeId);
                var workflow = node == null ? null : WorkflowOf(node);
                var rows = History().Where(h => h.NodeOid == nodeId)
                    .OrderByDescending(h => h.Datetime)
                    .Select(h => new
                    {
                        workflow = workflow?.Name ?? node?.ProcessName ?? "",
                        step = workflow?.Step(h.StepKey)?.Name ?? h.StepKey,
                        owner = h.Owner,
                        router = h.Router,
                        datetime = h.Datetime,
                        active = h.Active,
                        queueOid = h.QueueOid
                    });
                return Results.Ok(new { data = rows.ToList() });
            }
        });

        // The values each attribute of the node has had, grouped by attribute, the current value first.
        app.MapGet("api/Workflow/WorkflowAttribute", (int nodeId) =>
        {
            lock (store.Sync)
            {
                var rows = nodes.AttributeHistory.Where(a => a.NodeOid == nodeId)
                    .Select((a, index) => (a, index))
                    .GroupBy(x => x.a.Name)
                    .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                    .SelectMany(g => g.OrderByDescending(x => x.index).Select((x, i) => new
                    {
                        name = x.a.Name,
                        value = x.a.Value,
                        modifiedBy = x.a.ModifiedBy,
                        modifiedOn = x.a.ModifiedOn,
                        active = i == 0
                    }));
                return Results.Ok(new { data = rows.ToList() });
            }
        });
    }
}
