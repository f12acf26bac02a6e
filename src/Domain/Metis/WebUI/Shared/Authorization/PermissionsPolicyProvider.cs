using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace Metis.WebUI.Shared.Authorization;

/// <summary>
/// Builds the policies that PolicyNameHelper names: a signed-in user whose "permissions" claims hold
/// every flag of the name. Other names are the registered policies.
/// </summary>
public class PermissionsPolicyProvider : DefaultAuthorizationPolicyProvider
{
    public const string ClaimType = "permissions";

    public PermissionsPolicyProvider(IOptions<AuthorizationOptions> options) : base(options) { }

    public override Task<AuthorizationPolicy?> GetPolicyAsync(string policyName)
    {
        if (!PolicyNameHelper.IsValidPolicyName(policyName))
            return base.GetPolicyAsync(policyName);
        var required = PolicyNameHelper.GetPermissionsFrom(policyName);
        var policy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser()
            .RequireAssertion(context =>
            {
                var held = context.User.FindAll(ClaimType).Aggregate(Permissions.None, (all, c) => int.TryParse(c.Value, out var v) ? all | (Permissions)v : all);
                return (held & required) == required;
            })
            .Build();
        return Task.FromResult<AuthorizationPolicy?>(policy);
    }
}
