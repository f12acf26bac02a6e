/*
 * Holds the signed-in user's name, full name and admin flag.
 */
namespace Metis.WebUI.Shared.Common;

/// <summary>The signed-in user's profile.</summary>
public class UserInfoDto
{
    public string Name { get; set; } = "";
    public string FullName { get; set; } = "";
    public bool IsAdmin { get; set; }

    /// <summary>
    /// Returns IsAdmin unchanged.
    /// </summary>
    public bool IsAdminUser() => IsAdmin;
}
