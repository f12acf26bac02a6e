// Stand-in for the back end's start-up calls: the system and user info, the keep-alive, and the
// sign-in service's user info (the user in the settings' section User).
namespace Api;

public static class ShellEndpoints
{
    public static void MapShell(this WebApplication app)
    {
        var config = app.Configuration;

        // AppInfoDto: the installation's settings (section System) and the signed-in user.
        app.MapGet("api/systeminfo", () => new
        {
            config = new
            {
                alias = config["System:Alias"] ?? "",
                autoSaveEnabled = config.GetValue("System:AutoSaveEnabled", false),
                decimalDigits = config.GetValue("System:DecimalDigits", 2),
            },
            user = new
            {
                name = config.UserName(),
                fullName = config["User:FullName"] ?? "",
                isAdmin = config.GetValue("User:IsAdmin", false),
            },
        });

        // Keeps the server session alive; the client ignores the answer.
        app.MapGet("api/wakeup", () => Results.Json(DateTime.UtcNow.ToString("O")));

        // What the sign-in stand-in signs in: the same user, with the roles.
        app.MapGet("signin/userinfo", () => new
        {
            name = config.UserName(),
            fullName = config["User:FullName"] ?? "",
            roles = config.GetSection("User:Roles").Get<string[]>() ?? [],
            isAdmin = config.GetValue("User:IsAdmin", false),
        });
    }
}
