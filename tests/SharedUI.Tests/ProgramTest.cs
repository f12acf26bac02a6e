using System.Net;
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

/// <summary>The API stand-in, with the next request to one path failing: thrown Error when given, else a server error.</summary>
internal class FailingPath(HttpMessageHandler api, string path, Func<Exception>? error) : DelegatingHandler(api)
{
    public bool Failing { get; set; } = true;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (!Failing || request.RequestUri!.AbsolutePath != path)
            return await base.SendAsync(request, cancellationToken);
        await Task.Yield(); // the failure comes after the request has gone, as over a network
        Failing = false;
        return error != null ? throw error() : new HttpResponseMessage(HttpStatusCode.InternalServerError);
    }

    /// <summary>The client's own registration again, with this handler: call it before the test renders.</summary>
    public static FailingPath Use(BunitContext test, ApiFactory api, string path, Func<Exception>? error = null)
    {
        var handler = new FailingPath(api.Server.CreateHandler(), path, error);
        Client.Program.ConfigureServices(test.Services, "http://localhost/", () => handler);
        return handler;
    }
}
