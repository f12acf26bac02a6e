/*
 * Turns Permissions flags into policy names (Prefix plus the integer value) and back again.
 */
namespace Metis.WebUI.Shared.Authorization;

/// <summary>Policy names that carry permission flags: "Permissions:{flags as int}", both ways.</summary>
public static class PolicyNameHelper
{
    public const string Prefix = "Permissions:";

    /// <summary>
    /// Matching ignores case, and null is rejected.
    /// </summary>
    public static bool IsValidPolicyName(string policyName) => policyName != null && policyName.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase);

    public static string GeneratePolicyNameFor(Permissions permissions) => Prefix + (int)permissions;

    /// <summary>
    /// Example: "Permissions:3" yields flags 3; non-numeric text after the prefix makes int.Parse
    /// throw.
    /// </summary>
    public static Permissions GetPermissionsFrom(string policyName) => (Permissions)int.Parse(policyName.Substring(Prefix.Length));
}
