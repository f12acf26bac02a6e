namespace Metis.WebUI.Shared.Common;

/// <summary>What GET api/systeminfo answers: the installation's settings and the signed-in user.</summary>
public class AppInfoDto
{
    public SystemInfoDto Config { get; set; } = new();
    public UserInfoDto User { get; set; } = new();
}
