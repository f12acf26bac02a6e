// Stand-in for the back end's method service: method forms, field values, saves and their notifications.
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Metis.Domain.Common.Language;

namespace Api;

/// <summary>A method of the "methods" section: its menu entry, its form and the rules a save must keep.</summary>
public class MethodDef
{
    public int Oid { get; set; }
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string DisplayKey { get; set; } = "";
    public string ProcedureKey { get; set; } = "";
    public string Group { get; set; } = "";
    /// <summary>Listed in the New dialog.</summary>
    public bool Startable { get; set; }
    public string Acid { get; set; } = "";
    public bool Editable { get; set; } = true;
    public string SaveButtonText { get; set; } = "Save";
    public string? XmlConfig { get; set; }
    /// <summary>The type of the node a save creates when there is no context node (the New dialog).</summary>
    public string TypeKey { get; set; } = "";
    /// <summary>The workflow a created node enters, at its first step.</summary>
    public string ProcessKey { get; set; } = "";
    /// <summary>The fields, sent as they are, with their value for the context added.</summary>
    public List<JsonObject> Controls { get; set; } = new();
    public List<MethodRule> Rules { get; set; } = new();
}

/// <summary>A check of a field's saved value: a number outside Min..Max gives Status with Message.</summary>
public class MethodRule
{
    public string ControlKey { get; set; } = "";
    public decimal? Min { get; set; }
    public decimal? Max { get; set; }
    /// <summary>The field must be after (later than) this other date field.</summary>
    public string? After { get; set; }
    public string Status { get; set; } = "Validation";
    public string Message { get; set; } = "";
}

public class Notification
{
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    public string Metadata { get; set; } = "";
    public DateTime Created { get; set; }
}

public static class MethodEndpoints
{
    public static void MapMethods(this WebApplication app)
    {
        app.MapGet("api/method", (int? methodOid, int? nodeId, string? contextXpath, string? contextIdentity, Store store, NodeStore nodes) =>
        {
            var def = Methods(store).FirstOrDefault(m => m.Oid == methodOid);
            return def == null ? Results.NotFound() : Results.Json(Form(def, ContextNode(nodes, nodeId, contextIdentity), store), Store.Json);
        });

        app.MapGet("api/methodkey", (string? key, int? nodeId, string? contextXpath, string? contextIdentity, Store store, NodeStore nodes, IConfiguration config) =>
        {
            var def = Methods(store).FirstOrDefault(m => string.Equals(m.DisplayKey, key, StringComparison.OrdinalIgnoreCase));
            return def == null ? Results.NotFound()
                : Results.Json(Form(def, ContextNode(nodes, nodeId, contextIdentity) ?? RunNode(store, nodes, config.UserName(), def.DisplayKey), store), Store.Json);
        });

        app.MapGet("api/controlvalue", (int methodOid, int controlOid, string? filter, string? contextXpath, string? contextIdentity, Store store, NodeStore nodes) =>
        {
            var def = Methods(store).FirstOrDefault(m => m.Oid == methodOid);
            var control = def?.Controls.FirstOrDefault(c => (int?)c["oid"] == controlOid);
            if (control == null)
                return Results.Json(new { item = (object?)null }, Store.Json);
            return Results.Json(new { item = Value(def!, control, ContextNode(nodes, null, contextIdentity), filter) }, Store.Json);
        });

        app.MapGet("api/systeminfo/getdecimaldigits", (IConfiguration config) => Results.Text(config["System:DecimalDigits"] ?? "2"));

        app.MapPost("api/method/save", async (HttpRequest request, Store store, NodeStore nodes, IConfiguration config) =>
        {
            var form = await request.ReadFormAsync();
            var key = form["notificationUniqueKey"].ToString();
            int.TryParse(form["methodOid"], out var methodOid);
            var def = Methods(store).FirstOrDefault(m => m.Oid == methodOid);
            var result = def == null
                ? new { Status = "Error", Messages = new[] { new { Description = "The method does not exist.", Status = "Error" } } }
                : Save(def, form, store, nodes, form["contextXpath"].ToString(), form["contextIdentity"].ToString(), config.UserName());
            if (key != "")
                lock (store.Sync)
                    Notifications(store)[key] = new Notification { Key = key, Title = def?.Name ?? "", Metadata = JsonSerializer.Serialize(result), Created = DateTime.UtcNow };
            return Results.Ok();
        });

        app.MapGet("api/notifications/{key}", (string key, Store store) =>
        {
            lock (store.Sync)
                return Notifications(store).TryGetValue(key, out var n) ? Results.Json(n, Store.Json) : Results.Json<object?>(null);
        });
    }

    private static List<MethodDef> Methods(Store store) => store.Get<List<MethodDef>>("methods");

    private static Dictionary<string, Notification> Notifications(Store store) => store.Get<Dictionary<string, Notification>>("notifications");

    private static Node? ContextNode(NodeStore nodes, int? nodeId, string? identity) =>
        !string.IsNullOrEmpty(identity) ? nodes.FindByIdentity(identity) : nodeId > 0 ? nodes.Find(nodeId.Value) : null;

    /// <summary>The item of the user's run at the root of the wizard that has this step, while that run goes on.</summary>
    private static Node? RunNode(Store store, NodeStore nodes, string user, string stepKey) =>
        Methods(store).Where(m => m.XmlConfig?.Contains("<Wizard") == true && DisplayInfoManager.LoadXml(m.XmlConfig).Wizard.Steps.Any(s => s.Key == stepKey))
            .Select(m => WizardEndpoints.Runs(store).TryGetValue(WizardEndpoints.RunKey(user, m.DisplayKey), out var oid) ? nodes.Find(oid) : null)
            .FirstOrDefault(n => n != null);

    private static string Key(JsonObject control) => (string?)control["key"] ?? "";

    private static string AttributeKey(JsonObject control) => (string?)control["attributeKey"] is { Length: > 0 } a ? a : Key(control);

    /// <summary>The form for the context: each field with its client id and its stored value.</summary>
    private static JsonObject Form(MethodDef def, Node? node, Store store)
    {
        var prefix = $"m{def.Oid}";
        var controls = new JsonArray();
        foreach (var source in def.Controls)
        {
            var control = source.DeepClone().AsObject();
            control["methodOid"] = def.Oid;
            control["prefix"] = prefix;
            control["clientId"] = $"{prefix}_{Key(source)}";
            control["xpath"] ??= node == null ? "" : $"{node.TypeKey}/{AttributeKey(source)}";
            var item = Value(def, source, node, null);
            control["controlValue"] = new JsonObject { ["item"] = item == null ? null : JsonSerializer.SerializeToNode(item, Store.Json) };
            controls.Add(control);
        }
        return new JsonObject
        {
            ["oid"] = def.Oid, ["name"] = def.Name, ["description"] = def.Description, ["displayKey"] = def.DisplayKey,
            ["procedureKey"] = def.ProcedureKey, ["acid"] = def.Acid, ["prefix"] = prefix, ["saveButtonText"] = def.SaveButtonText,
            ["editable"] = def.Editable, ["xmlConfig"] = def.XmlConfig, ["controls"] = controls
        };
    }

    /// <summary>
    /// The field's value on the node; a field computed from another (factor) is that field's value
    /// (or the filter, the value the form has for it) times the factor.
    /// </summary>
    private static object? Value(MethodDef def, JsonObject control, Node? node, string? filter)
    {
        var factor = (decimal?)control["factor"];
        var trigger = control["triggers"]?.AsArray().Select(t => (string?)t?["controlKey"]).FirstOrDefault();
        if (factor != null && trigger != null)
        {
            var source = def.Controls.FirstOrDefault(c => Key(c) == trigger);
            var text = filter ?? (source != null && node != null && node.Attributes.TryGetValue(AttributeKey(source), out var s) ? s : null);
            if (ParseNumber(text, out var number))
                return new { value = (number * factor.Value).ToString(CultureInfo.InvariantCulture), sourceNodeOid = node?.Oid ?? 0 };
            return null;
        }
        if (node != null && node.Attributes.TryGetValue(AttributeKey(control), out var stored))
            return new { value = stored, sourceNodeOid = node.Oid };
        return null;
    }

    private static bool ParseNumber(string? text, out decimal number) =>
        decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number);

    /// <summary>Checks the values against the method's fields and rules, then stores them on the node.</summary>
    private static object Save(MethodDef def, IFormCollection form, Store store, NodeStore nodes, string xpath, string identity, string user)
    {
        var messages = new List<object>();
        var values = new Dictionary<string, string>();
        var status = "Success";
        void Add(string s, string text)
        {
            messages.Add(new { Description = WebUtility.HtmlEncode(text), Status = s });
            if (s == "Error" || (s == "Validation" && status != "Error") || (s == "Warning" && status == "Success"))
                status = s;
        }

        foreach (var control in def.Controls)
        {
            var key = Key(control);
            var type = (string?)control["type"] ?? "";
            if (type == "Heading" || !form.ContainsKey(key))
                continue;
            var value = form[key].ToString();
            if (type is "Xml" or "Html" or "File")
                value = WebUtility.UrlDecode(value);
            var name = (string?)control["displayName"] ?? key;
            if ((bool?)control["required"] == true && string.IsNullOrWhiteSpace(value))
                Add("Validation", $"{name} is required.");
            if (type is "Numeric" or "Money" && value != "")
            {
                if (!ParseNumber(value, out var n))
                    Add("Validation", $"{name} must be a number.");
                else
                {
                    if ((decimal?)control["minValue"] is decimal min && n < min || (decimal?)control["maxValue"] is decimal max && n > max)
                        Add("Validation", $"{name} is out of range.");
                    value = n.ToString(CultureInfo.InvariantCulture);
                }
            }
            values[AttributeKey(control)] = value;
        }

        foreach (var rule in def.Rules)
        {
            var control = def.Controls.FirstOrDefault(c => Key(c) == rule.ControlKey);
            if (control == null || !values.TryGetValue(AttributeKey(control), out var value) || value == "")
                continue;
            var broken = false;
            if (ParseNumber(value, out var n))
                broken = rule.Min.HasValue && n < rule.Min || rule.Max.HasValue && n > rule.Max;
            if (rule.After != null && def.Controls.FirstOrDefault(c => Key(c) == rule.After) is { } other
                && values.TryGetValue(AttributeKey(other), out var otherValue)
                && DateOnly.TryParse(value, CultureInfo.InvariantCulture, out var date) && DateOnly.TryParse(otherValue, CultureInfo.InvariantCulture, out var otherDate))
                broken |= date <= otherDate;
            if (broken)
                Add(rule.Status, rule.Message);
        }

        if (status is "Validation" or "Error")
            return new { Status = status, Messages = messages, Oid = (int?)null, QueueOid = 0, RefreshContext = false, CanNavigateToAssignedTask = false };

        lock (store.Sync)
        {
            // A wizard's step at the root writes to the item of the wizard's run.
            var node = ContextNode(nodes, null, identity) ?? RunNode(store, nodes, user, def.DisplayKey);
            var created = node == null;
            if (node == null)
            {
                var type = nodes.Types.FirstOrDefault(t => t.Key == def.TypeKey);
                var process = store.Get<List<WorkflowDef>>("workflows").FirstOrDefault(w => w.Key == def.ProcessKey);
                var step = process?.Steps.OrderBy(st => st.Sequence).FirstOrDefault();
                var queue = step?.Queues.FirstOrDefault(q => q.UserName == user) ?? step?.Queues.FirstOrDefault();
                node = nodes.Add(new Node
                {
                    Identity = xpath == "SYSTEM_ROOT" ? "" : identity,
                    TypeKey = def.TypeKey, TypeName = type?.Name ?? def.TypeKey,
                    Name = $"{def.Name} {DateTime.UtcNow:yyyy-MM-dd HH:mm}", Description = def.Description,
                    ProcessKey = process?.Key ?? "", ProcessName = process?.Name ?? "", StepKey = step?.Key ?? "", StepName = step?.Name ?? "",
                    QueueOid = queue?.Oid ?? 0, Owner = queue?.UserName ?? "", Sender = user
                });
                if (form.ContainsKey("wizardDisplayKey"))
                    WizardEndpoints.Runs(store)[WizardEndpoints.RunKey(user, form["wizardDisplayKey"].ToString())] = node.Oid;
                if (step != null)
                    store.Get<List<QueueEntry>>("workflowHistory").Add(new QueueEntry { NodeOid = node.Oid, StepKey = step.Key, QueueOid = node.QueueOid, Owner = node.Owner, Router = user, Datetime = node.Modified, Active = true });
            }
            foreach (var (key, value) in values)
                node.Attributes[key] = value;
            node.Modified = DateTime.UtcNow;
            nodes.RecordAttributeChanges(node, user, node.Modified);
            Add(status, created ? $"{node.Name} was created." : $"The values of {node.Name} were saved.");
            // The form then goes to the item's page, which shows the values saved.
            return new { Status = status, Messages = messages, Oid = (int?)node.Oid, node.QueueOid, RefreshContext = true, CanNavigateToAssignedTask = true };
        }
    }
}
