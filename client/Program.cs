using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Blazored.LocalStorage;
using Blazored.Toast;
using SharedUI.Helpers;
using SharedUI.Repositories;
using SharedUI.Shared;

namespace Client;

public class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("#app");
        builder.RootComponents.Add<HeadOutlet>("head::after");
        ConfigureServices(builder.Services, builder.HostEnvironment.BaseAddress);
        var host = builder.Build();
        await host.RunAsync();
    }

    /// <summary>
    /// Every service that the SharedUI components inject; the tests call this too.
    /// </summary>
    public static void ConfigureServices(IServiceCollection services, string baseAddress, Func<HttpMessageHandler>? handler = null)
    {
        var api = services.AddHttpClient("Brabenia.WebUI.ServerAPI", client => client.BaseAddress = new Uri(baseAddress));
        if (handler != null)
            api.ConfigurePrimaryHttpMessageHandler(handler);
        services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("Brabenia.WebUI.ServerAPI"));
        services.AddScoped<IHttpWrapper, HttpWrapper>();
        services.AddLocalization();
        // The method form: app state, toasts, and the local draft of unsaved values.
        services.AddScoped<MMAppState>();
        services.AddBlazoredToast();
        services.AddBlazoredLocalStorage();
        services.AddScoped<MLocalStorage>();
    }
}
