/*
 * Starts the Blazor WebAssembly client. Main mounts the root components and registers services
 * through ConfigureServices. It then builds the host and applies a stored culture before running
 * it. ConfigureServices is public and static, so the same registrations can be reused with a
 * substitute HTTP handler.
 */
using System.Globalization;
using Blazor.AdminLte;
using Blazored.LocalStorage;
using Blazored.Toast;
using Metis.WebUI.Shared.Authorization;
using Metis.WebUI.Shared.Workers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Packages.SignIn;
using SharedUI.Helpers;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using SharedUI.Repositories;

namespace Client;

public class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("#app");
        builder.RootComponents.Add<HeadOutlet>("head::after");
        ConfigureServices(builder.Services, builder.HostEnvironment.BaseAddress);
        // The host must be built before the JS runtime can be resolved from its services.
        var host = builder.Build();
        // The culture chosen in SelectCulture (kept by cultura.set) applies from the start.
        var culture = await host.Services.GetRequiredService<IJSRuntime>().InvokeAsync<string?>("cultura.get");
        // A null or empty result keeps the default culture.
        if (!string.IsNullOrEmpty(culture))
        {
            // These are set before RunAsync, so components rendered afterwards format and localize
            // with this culture.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(culture);
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(culture);
        }
        await host.RunAsync();
    }

    /// <summary>
    /// Every service that the SharedUI components inject; the tests call this too.
    /// </summary>
    public static void ConfigureServices(IServiceCollection services, string baseAddress, Func<HttpMessageHandler>? handler = null)
    {
        var api = services.AddHttpClient("Brabenia.WebUI.ServerAPI", client => client.BaseAddress = new Uri(baseAddress));
        // When a handler is supplied, the named client's requests go through it instead of the
        // default primary handler.
        if (handler != null)
            api.ConfigurePrimaryHttpMessageHandler(handler);
        // Components that inject HttpClient directly get the named client, so its base address
        // applies.
        services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("Brabenia.WebUI.ServerAPI"));
        services.AddScoped<IHttpWrapper, HttpWrapper>();
        services.AddLocalization();
        services.AddScoped<MMAppState>();
        services.AddScoped<ISessionWorker, SessionWorker>();
        services.AddBlazoredLocalStorage();
        services.AddBlazoredToast();
        // The method form's local draft of unsaved values.
        services.AddScoped<SharedUI.Shared.MLocalStorage>();
        services.AddAdminLte();
        // Supers: users with the role Super.
        services.AddAuthorizationCore(options => options.AddPolicy("OnlySupersAllowed", policy => policy.RequireRole("Super")));
        // This is registered after AddAuthorizationCore, so it is the provider resolved for policy
        // names.
        services.AddSingleton<IAuthorizationPolicyProvider, PermissionsPolicyProvider>();
        services.AddStandInSignIn();
    }
}
