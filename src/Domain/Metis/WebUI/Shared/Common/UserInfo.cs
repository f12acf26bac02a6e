namespace Metis.WebUI.Shared.Common;

/// <summary>The signed-in user's profile.</summary>
public class UserInfo
{
    public bool IsAdmin { get; set; }

    public bool IsAdminUser() => IsAdmin;
}
