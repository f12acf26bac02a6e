using Bunit;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

// The pages share process-wide state (the current culture, static caches): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharedUI.Tests;

/// <summary>The back-end stand-in, run in-process.</summary>
public class ApiFactory : WebApplicationFactory<Api.Program>
{
}

/// <summary>
/// A bUnit context with the services of the client's own registration, whose HTTP calls reach
/// the in-process API.
/// </summary>
public abstract class ProgramTest : BunitContext, IClassFixture<ApiFactory>
{
    protected ProgramTest(ApiFactory api)
    {
        Api = api;
        Client.Program.ConfigureServices(Services, "http://localhost/", () => api.Server.CreateHandler());
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    protected ApiFactory Api { get; }
}
