namespace Metis.WebUI.Shared.Common;

/// <summary>The installation's settings the client uses.</summary>
public class SystemInfoDto
{
    public string Alias { get; set; } = "";
    public bool AutoSaveEnabled { get; set; } = true;
    public int DecimalDigits { get; set; } = 2;
}
