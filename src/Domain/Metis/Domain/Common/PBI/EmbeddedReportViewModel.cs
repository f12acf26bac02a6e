namespace Metis.Domain.Common.PBI;

/// <summary>What the browser needs to embed a BI report: its embed address, a token, the filter value; Error when it cannot.</summary>
public class EmbeddedReportViewModel
{
    public Guid ReportId { get; set; }
    public string EmbedUrl { get; set; } = "";
    public string AccessToken { get; set; } = "";
    public int Oid { get; set; }
    public string Error { get; set; } = "";
}
