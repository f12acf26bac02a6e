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

/// <summary>Answers the next request to one path with a server error once armed; the rest reach the API.</summary>
internal sealed class FailOnce(string path) : DelegatingHandler
{
    public bool Armed;

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (!Armed || !request.RequestUri!.AbsolutePath.EndsWith(path))
            return base.SendAsync(request, cancellationToken);
        Armed = false;
        return Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError));
    }
}
