namespace Metis.WebUI.Shared.Dashboard;

/// <summary>
/// A dashboard (a BI report, ReportId set, opened by DisplayKey) or a web report (Url set: its display key;
/// Key is the report view sent to the report service).
/// </summary>
public class DashboardDto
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
