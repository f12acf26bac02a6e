// Stand-in for the sign-in service (the identity provider reached through RemoteAuthenticationService):
// signs in, without a password, the user that the API stand-in's settings name (GET signin/userinfo),
// and signs out. Whether the user signed out is kept in the browser's session storage (standins.js),
// as the real service keeps its session; a new session starts signed in.
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;

namespace Packages.SignIn;

public class StandInSignIn : AuthenticationStateProvider,
    IRemoteAuthenticationService<RemoteAuthenticationState>, IAccessTokenProvider
{
    private readonly HttpClient http;
    private readonly IJSRuntime js;
    private StandInUser? user;

    public StandInSignIn(HttpClient http, IJSRuntime js)
    {
        this.http = http;
        this.js = js;
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        if (await js.InvokeAsync<bool>("standIns.signedOut"))
            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
        user ??= await http.GetFromJsonAsync<StandInUser>("signin/userinfo") ?? new StandInUser();
        var claims = new List<Claim> { new(ClaimTypes.Name, user.Name), new("name", user.FullName), new("is_admin", user.IsAdmin ? "true" : "false") };
        claims.AddRange(user.Roles.Select(r => new Claim(ClaimTypes.Role, r)));
        return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "StandIn", ClaimTypes.Name, ClaimTypes.Role)));
    }

    public async Task<RemoteAuthenticationResult<RemoteAuthenticationState>> SignInAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
    {
        await js.InvokeVoidAsync("standIns.setSignedOut", false);
        NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        return new() { Status = RemoteAuthenticationStatus.Success, State = context.State };
    }

    public async Task<RemoteAuthenticationResult<RemoteAuthenticationState>> SignOutAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
    {
        await js.InvokeVoidAsync("standIns.setSignedOut", true);
        NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        return new() { Status = RemoteAuthenticationStatus.Success, State = context.State };
    }

    // No redirect to an outside page ever happens, so there is never a callback to complete.
    public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> CompleteSignInAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
        => Task.FromResult(new RemoteAuthenticationResult<RemoteAuthenticationState> { Status = RemoteAuthenticationStatus.OperationCompleted });

    public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> CompleteSignOutAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
        => Task.FromResult(new RemoteAuthenticationResult<RemoteAuthenticationState> { Status = RemoteAuthenticationStatus.OperationCompleted });

    // No access tokens: the API stand-in knows the user from its own settings.
    public ValueTask<AccessTokenResult> RequestAccessToken()
        => ValueTask.FromResult(new AccessTokenResult(AccessTokenResultStatus.Success, new AccessToken { Value = "", Expires = DateTimeOffset.MaxValue }, null, null));

    public ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options) => RequestAccessToken();

    private class StandInUser
    {
        public string Name { get; set; } = "";
        public string FullName { get; set; } = "";
        public string[] Roles { get; set; } = [];
        public bool IsAdmin { get; set; }
    }
}
