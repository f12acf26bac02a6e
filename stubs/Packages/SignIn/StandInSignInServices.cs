// Stand-in for the sign-in service's registration (AddOidcAuthentication and the like).
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;

namespace Packages.SignIn;

public static class StandInSignInServices
{
    public static IServiceCollection AddStandInSignIn(this IServiceCollection services)
    {
        services.AddScoped<StandInSignIn>();
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<StandInSignIn>());
        services.AddScoped<IRemoteAuthenticationService<RemoteAuthenticationState>>(sp => sp.GetRequiredService<StandInSignIn>());
        services.AddScoped<IAccessTokenProvider>(sp => sp.GetRequiredService<StandInSignIn>());
        // The rest of remote authentication (the default paths authentication/login, .../logout, ...)
        // as the real registration has it; the services above are kept, the options are unused.
        services.AddRemoteAuthentication<RemoteAuthenticationState, RemoteUserAccount, OidcProviderOptions>(_ => { });
        return services;
    }
}
