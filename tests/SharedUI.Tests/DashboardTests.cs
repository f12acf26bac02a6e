/*
 * Renders the dashboard list, DashboardView and ReportsView for an authorized "admin" user and
 * checks what each one shows, where it navigates and what it hands to the browser. Embedding calls
 * are caught by a loose bUnit module for interop.js, so their names and arguments can be read
 * back. A test that expects a message instead checks that no call was made at all. Some tests
 * fetch the issued address or iframe source through the API factory's client to prove it leads to
 * the right report. Others pass an API path to FailingPath.Use before rendering and expect the
 * view's failure message.
 */
using System.Text.RegularExpressions;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using SharedUI.Pages.Views;

namespace SharedUI.Tests;

public class DashboardTests : ProgramTest
{
    /// <summary>
    /// Upper bound for every WaitForAssertion and WaitForElement here, because the markup changes
    /// only after rendering, as the data arrives.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    public DashboardTests(ApiFactory api) : base(api)
    {
        // Every test in this class runs as "admin", because the constructor sets this up before
        // any Render.
        AddAuthorization().SetAuthorized("admin");
    }

    [Fact]
    public void TheListLinksDashboardsAndReports()
    {
        var cut = Render<SharedUI.Pages.Dashboard.Dashboard>();
        Assert.Equal("Dashboards & Reports", cut.Find("h1").TextContent);
        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll(".mm-dashboard-item").Count), Wait);

        // Each card is picked by its text, and the route segment that follows shows whether that
        // item opens as a dashboard or as a report.
        cut.FindAll(".mm-dashboard-item .card").Single(c => c.TextContent.Contains("My workload")).Click();
        cut.WaitForAssertion(() => Assert.EndsWith("/dashboards/dashboard/MY_WORKLOAD", Services.GetRequiredService<NavigationManager>().Uri), Wait);
        cut.FindAll(".mm-dashboard-item .card").Single(c => c.TextContent.Contains("Product sheet")).Click();
        cut.WaitForAssertion(() => Assert.EndsWith("/dashboards/report/PRODUCT_SHEET", Services.GetRequiredService<NavigationManager>().Uri), Wait);
    }

    private BunitJSModuleInterop Interop()
    {
        // Loose mode makes calls with no planned result return default values instead of failing,
        // and every call is still recorded in Invocations.
        var module = JSInterop.SetupModule("./_content/SharedUI/interop.js");
        module.Mode = JSRuntimeMode.Loose;
        return module;
    }

    /// <summary>Opens the dashboard and waits for the message it shows instead; nothing was embedded.</summary>
    private IRenderedComponent<DashboardView> ShowsMessage(string key, string message)
    {
        var module = Interop();
        var cut = Render<DashboardView>(p => p.Add(v => v.Key, key));
        cut.WaitForAssertion(() => Assert.Contains(message, cut.Markup), Wait);
        // An empty Invocations list proves that neither embedReport nor embedReportFilters ran for
        // a dashboard that shows a message.
        Assert.Empty(module.Invocations);
        return cut;
    }

    [Fact]
    public async Task ABiDashboardIsEmbeddedWithTheReportsIdAddressAndToken()
    {
        var module = Interop();
        var cut = Render<DashboardView>(p => p.Add(v => v.Key, "PORTFOLIO"));

        cut.WaitForAssertion(() => module.VerifyInvoke("embedReport"), Wait);
        var call = module.Invocations["embedReport"].Single();
        // The arguments by position are: the container id, the report id, the embed address, the
        // token and a flag that is true here. An unfiltered dashboard must not call
        // embedReportFilters.
        Assert.Equal("embed-container", call.Arguments[0]);
        Assert.Equal("6f1c2a10-0b7e-4c55-9d4a-2201a0000001", call.Arguments[1]);
        Assert.Equal(true, call.Arguments[4]);
        Assert.Empty(module.Invocations["embedReportFilters"]);
        Assert.NotNull(cut.Find("#embed-container"));

        // The address and token are the ones the BI service issued: its page shows the report with them.
        var page = await Api.CreateClient().GetAsync($"{call.Arguments[2]}&token={call.Arguments[3]}");
        // The embed address already carries a query string, so the token is appended with '&'
        // rather than '?'.
        Assert.True(page.IsSuccessStatusCode);
        Assert.Contains("Regulatory portfolio", await page.Content.ReadAsStringAsync());
    }

    [Fact]
    public void ADashboardWithTableAndColumnIsEmbeddedFiltered()
    {
        var module = Interop();
        var cut = Render<DashboardView>(p => p.Add(v => v.Key, "MY_WORKLOAD"));

        cut.WaitForAssertion(() => module.VerifyInvoke("embedReportFilters"), Wait);
        var call = module.Invocations["embedReportFilters"].Single();
        Assert.Equal("6f1c2a10-0b7e-4c55-9d4a-2202a0000002", call.Arguments[1]);
        // The token at index 3 must be present, even though its value cannot be predicted.
        Assert.False(string.IsNullOrEmpty((string?)call.Arguments[3]));
        // From index 4 onward, the filtered call carries 1, the table "Tasks", the column
        // "UserOid" and false. Index 2, the address, is not checked here.
        Assert.Equal(new object?[] { 1, "Tasks", "UserOid", false }, call.Arguments.Skip(4));
        Assert.Empty(module.Invocations["embedReport"]);
    }

    [Fact]
    public void AnUnknownDashboardSaysItDoesNotExist()
    {
        var cut = ShowsMessage("NO_SUCH_DASHBOARD", "The specified dashboard does not exist or cannot be displayed");
        Assert.Empty(cut.FindAll("#embed-container"));
    }

    [Fact]
    public void ADashboardWhoseReportTheBiServiceRefusesShowsTheMessage()
    {
        // A key whose report the BI service refuses gets a different text from an unknown key, and
        // the loader must be gone by then.
        var cut = ShowsMessage("LEGACY_KPI", "The dashboard selected does not exist");
        Assert.Empty(cut.FindAll(".mm-loader-generic"));
    }

    [Fact]
    public async Task AWebReportFramesTheReportServiceWithTheNodesAndAOneTimeKey()
    {
        var cut = Render<ReportsView>(p => p.Add(v => v.DisplayKey, "PRODUCT_SHEET").Add(v => v.NodeId, "2101"));
        var src = cut.WaitForElement("iframe", Wait).GetAttribute("src")!;

        // The source must be exactly the report service page with node 2101, coNodes=1, view 2203
        // for this key and a one-time key made of word characters. Fetching that source returns
        // the product's sheet.
        var match = Regex.Match(src, @"^http://localhost/fenix/WebReport\.aspx\?iNodeId=2101&coNodes=1&coViewId=2203&otk=(\w+)$");
        Assert.True(match.Success, src);
        var page = await Api.CreateClient().GetAsync(src);
        Assert.Contains("Clopidogrel 75 mg tablets", await page.Content.ReadAsStringAsync());

        var unknown = Render<ReportsView>(p => p.Add(v => v.DisplayKey, "NO_SUCH_REPORT"));
        unknown.WaitForAssertion(() => Assert.Contains("The specified report does not exist or cannot be displayed", unknown.Markup), Wait);
    }

    [Fact]
    public void AnotherReportRouteOnTheSamePageFramesThatReport()
    {
        var cut = Render<ReportsView>(p => p.Add(v => v.DisplayKey, "PRODUCT_SHEET").Add(v => v.NodeId, "2101"));
        var first = cut.WaitForElement("iframe", Wait).GetAttribute("src")!;

        // Rerendering the same component with new parameters checks that it reloads for the new
        // route instead of keeping the first frame.
        cut.Render(p => p.Add(v => v.DisplayKey, "SUBMISSION_STATUS").Add(v => v.NodeId, "2102"));

        cut.WaitForAssertion(() => Assert.Matches(@"\?iNodeId=2102&coNodes=1&coViewId=2204&otk=\w+$", cut.Find("iframe").GetAttribute("src")), Wait);
        // Compares the last 32 characters of the two sources, each of which ends in its one-time
        // key.
        Assert.NotEqual(first[^32..], cut.Find("iframe").GetAttribute("src")![^32..]);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ADashboardWhoseLookupFailsSaysItCannotBeDisplayed(bool throws)
    {
        // Runs twice: once with no exception factory and once with one that throws
        // HttpRequestException. Both kinds of lookup failure must lead to the same message.
        FailingPath.Use(this, Api, "/api/dashboard/viewbydk", throws ? () => new HttpRequestException("No connection") : null);
        var cut = ShowsMessage("PORTFOLIO", "The specified dashboard does not exist or cannot be displayed");
        Assert.Empty(cut.FindAll(".mm-loader-generic"));
    }

    [Fact]
    public void ADashboardWhoseEmbedLookupFailsShowsTheMessage()
    {
        FailingPath.Use(this, Api, "/api/powerbi/report");
        var cut = ShowsMessage("PORTFOLIO", "The dashboard selected does not exist");
        Assert.Empty(cut.FindAll(".mm-loader-generic"));
    }

    [Fact]
    public async Task AnEmbedThatFailsInTheBrowserIsAFailureOfThePage()
    {
        // Every embedReport call fails with a JSException, which must surface as an unhandled
        // renderer exception rather than as a message on the page.
        Interop().SetupVoid("embedReport", _ => true).SetException(new JSException("The report could not be embedded"));
        Render<DashboardView>(p => p.Add(v => v.Key, "PORTFOLIO"));
        // The renderer logs it and the app goes on (the browser's .NET runtime is not stopped).
        var failure = await Renderer.UnhandledException.WaitAsync(Wait);
        Assert.IsType<JSException>(failure);
    }

    [Fact]
    public void AReportWhoseServiceAddressCannotBeReachedSaysItCannotBeDisplayed()
    {
        // Only the path for the report service address fails, and no NodeId is passed, so the view
        // must show its message and draw no iframe.
        FailingPath.Use(this, Api, "/api/fenix/baseurl", () => new HttpRequestException("No connection"));
        var cut = Render<ReportsView>(p => p.Add(v => v.DisplayKey, "PRODUCT_SHEET"));
        cut.WaitForAssertion(() => Assert.Contains("The specified report does not exist or cannot be displayed", cut.Markup), Wait);
        Assert.Empty(cut.FindAll("iframe"));
    }
}
