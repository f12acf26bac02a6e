// Stand-in for the back end's dashboard services, the BI service (embed tokens and the report page its browser
// library frames) and the web-report service (WebReport.aspx, signed in by a one-time key).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Api;

public class DashboardDef
{
    public string Key { get; set; } = "";
    public string DisplayKey { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string ReportId { get; set; } = "";
    public string Table { get; set; } = "";
    public string Column { get; set; } = "";
    public bool FilterPaneEnabled { get; set; }
    public string Url { get; set; } = "";
}

/// <summary>A BI report: its data set (one table).</summary>
public class BiReport
{
    public string ReportId { get; set; } = "";
    public string Name { get; set; } = "";
    public string Table { get; set; } = "";
    public List<string> Columns { get; set; } = new();
    public List<Dictionary<string, JsonElement>> Rows { get; set; } = new();
}

/// <summary>Keys and tokens the stand-in services issued: embed token -> report and expiry; one-time key -> user and redeemed flag.</summary>
public class IssuedKeys
{
    public Dictionary<string, (string ReportId, DateTime Expires)> EmbedTokens { get; } = new();
    public Dictionary<string, (string User, bool Redeemed)> OneTimeKeys { get; } = new();

    public static string NewKey() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
}

public static class DashboardEndpoints
{
    private static string Origin(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    private static string Page(string title, string body) =>
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title>" +
        "<style>body{font-family:sans-serif;margin:1rem}table{border-collapse:collapse}td,th{border:1px solid #ccc;padding:.3rem .6rem}" +
        ".pane{float:right;border:1px solid #ccc;padding:.5rem;margin-left:1rem}.refused{color:#b71c1c}</style></head>" +
        $"<body>{body}</body></html>";

    private static IResult Html(string title, string body, int status = 200) =>
        Results.Content(Page(title, body), "text/html", Encoding.UTF8, status);

    private static string Table(IEnumerable<string> columns, IEnumerable<IEnumerable<string>> rows)
    {
        var html = new StringBuilder("<table><thead><tr>");
        foreach (var c in columns) html.Append($"<th>{WebUtility.HtmlEncode(c)}</th>");
        html.Append("</tr></thead><tbody>");
        foreach (var row in rows)
            html.Append("<tr>").Append(string.Concat(row.Select(v => $"<td>{WebUtility.HtmlEncode(v)}</td>"))).Append("</tr>");
        return html.Append("</tbody></table>").ToString();
    }

    public static void MapDashboards(this WebApplication app)
    {
        var config = app.Configuration;
        int userOid = config.GetValue("User:Oid", 1);
        // The web-report service: an absolute address, or a path on this API (then the address is the request's origin plus the path).
        var baseUrl = config["Fenix:BaseUrl"] ?? "/fenix";
        var absolute = Uri.TryCreate(baseUrl, UriKind.Absolute, out var parsed) && parsed.Scheme.StartsWith("http") ? parsed : null;
        var fenixPath = absolute != null ? absolute.AbsolutePath.TrimEnd('/') : "/" + baseUrl.Trim('/');

        app.MapGet("/api/dashboards", (Store store) =>
            store.Get<List<DashboardDef>>("dashboards").OrderBy(d => d.Name).ToList());

        app.MapGet("/api/dashboard/viewbydk", (string? displaykey, Store store) =>
            HomeEndpoints.JsonOrNull(store.Get<List<DashboardDef>>("dashboards").FirstOrDefault(d =>
                string.Equals(d.DisplayKey, displaykey, StringComparison.OrdinalIgnoreCase))));

        // The BI service: an embed address and a short-lived token for the report, and the value its rows are filtered on.
        app.MapGet("/api/powerbi/report", (string? reportId, HttpRequest request, Store store) =>
        {
            var report = store.Get<List<BiReport>>("biReports").FirstOrDefault(r => string.Equals(r.ReportId, reportId, StringComparison.OrdinalIgnoreCase));
            if (report == null)
                return Results.Json(new { ReportId = Guid.Empty, EmbedUrl = "", AccessToken = "", Oid = 0, Error = $"The report '{reportId}' does not exist." }, Store.Json);
            var token = IssuedKeys.NewKey();
            var keys = store.Get<IssuedKeys>("issuedKeys");
            lock (store.Sync)
                keys.EmbedTokens[token] = (report.ReportId, DateTime.UtcNow.AddHours(1));
            return Results.Json(new
            {
                ReportId = Guid.Parse(report.ReportId),
                EmbedUrl = $"{Origin(request)}/bi/reportEmbed?reportId={report.ReportId}",
                AccessToken = token,
                Oid = userOid,
                Error = "",
            }, Store.Json);
        });

        // The page the BI browser library frames: the report's table, filtered on table.column = value when asked.
        app.MapGet("/bi/reportEmbed", (string? reportId, string? token, string? table, string? column, string? value, bool? filterPane, Store store) =>
        {
            var keys = store.Get<IssuedKeys>("issuedKeys");
            bool valid;
            lock (store.Sync)
                valid = token != null && keys.EmbedTokens.TryGetValue(token, out var issued) && issued.ReportId == reportId && issued.Expires > DateTime.UtcNow;
            var report = store.Get<List<BiReport>>("biReports").FirstOrDefault(r => r.ReportId == reportId);
            if (!valid || report == null)
                return Html("Not authorized", "<p class=\"refused\">This report cannot be shown: the embed token is not valid.</p>", 403);
            var rows = report.Rows.AsEnumerable();
            var filtered = !string.IsNullOrEmpty(column) && string.Equals(table, report.Table, StringComparison.OrdinalIgnoreCase);
            if (filtered)
                rows = rows.Where(r => r.TryGetValue(column!, out var v) && (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()) == value);
            var pane = filterPane == true
                ? $"<div class=\"pane\"><b>Filters</b><br>{(filtered ? WebUtility.HtmlEncode($"{table}.{column} = {value}") : "None")}</div>" : "";
            var body = $"{pane}<h2>{WebUtility.HtmlEncode(report.Name)}</h2>" +
                       (filtered ? $"<p class=\"filter\">Filtered: {WebUtility.HtmlEncode($"{table}.{column} = {value}")}</p>" : "") +
                       Table(report.Columns, rows.Select(r => report.Columns.Select(c => r.TryGetValue(c, out var v) ? (v.ValueKind == JsonValueKind.String ? v.GetString()! : v.GetRawText()) : "")));
            return Html(report.Name, body);
        });

        app.MapGet("/api/fenix/baseurl", (HttpRequest request) =>
            Results.Text(absolute != null ? baseUrl.TrimEnd('/') : Origin(request) + fenixPath));

        app.MapGet("/api/onetimekey", (Store store) =>
        {
            var key = IssuedKeys.NewKey();
            var keys = store.Get<IssuedKeys>("issuedKeys");
            lock (store.Sync)
                keys.OneTimeKeys[key] = (config.UserName(), false);
            return new { Key = key };
        });

        // The web-report service: redeems the one-time key once, then shows the report view for the nodes.
        app.MapGet(fenixPath + "/WebReport.aspx", (string? iNodeId, string? coNodes, string? coViewId, string? otk, Store store, NodeStore nodes) =>
        {
            var keys = store.Get<IssuedKeys>("issuedKeys");
            lock (store.Sync)
            {
                if (otk == null || !keys.OneTimeKeys.TryGetValue(otk, out var issued) || issued.Redeemed)
                    return Html("Refused", "<p class=\"refused\">Access refused: the one-time key is not valid or has already been used.</p>", 403);
                keys.OneTimeKeys[otk] = (issued.User, true);
            }
            var view = store.Get<List<DashboardDef>>("dashboards").FirstOrDefault(d => d.Key == coViewId && d.Url != "");
            if (view == null)
                return Html("Not found", $"<p>The report view '{WebUtility.HtmlEncode(coViewId)}' does not exist.</p>", 404);
            var ids = new[] { iNodeId }.Concat((coNodes ?? "").Split(',')).Select(s => int.TryParse(s, out var oid) ? oid : 0).Where(o => o > 0).Distinct();
            var found = ids.Select(nodes.Find).Where(n => n != null).Select(n => n!).ToList();
            var body = $"<h2>{WebUtility.HtmlEncode(view.Name)}</h2><p>{WebUtility.HtmlEncode(view.Description)}</p>" +
                       (found.Count == 0 ? "<p>No items for these ids.</p>"
                           : Table(new[] { "Oid", "Identity", "Name", "Type", "Process", "Step", "Modified" },
                               found.Select(n => new[] { n.Oid.ToString(), n.Identity, n.Name, n.TypeName, n.ProcessName, n.StepName, n.Modified.ToString("yyyy-MM-dd") })));
            return Html(view.Name, body);
        });
    }
}
