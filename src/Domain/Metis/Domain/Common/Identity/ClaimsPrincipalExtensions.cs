using System.Security.Claims;

namespace Metis.Domain.Common.Identity;

public static class ClaimsPrincipalExtensions
{
    /// <summary>True for a signed-in user in an administrator role.</summary>
    public static bool IsAdministratorUser(this ClaimsPrincipal user) =>
        user?.Identity?.IsAuthenticated == true && (user.IsInRole("Admin") || user.IsInRole("Administrator") || user.IsInRole("SuperAdmin"));
}
