using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Pages.Admin.Cache;
using SharedUI.Pages.Help;
using SharedUI.Pages.Home;
using SharedUI.Shared.LeftSideMenu;

namespace SharedUI.Tests;

public class HomeTests : ProgramTest
{
    public HomeTests(ApiFactory api) : base(api) { }

    private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    [Fact]
    public void HomeShowsHeaderShortcutsRecentItemsAndMetrics()
    {
        AddAuthorization().SetAuthorized("admin");
        var cut = Render<SharedUI.Pages.Home.Index>();

        Assert.Equal("Home", cut.Find("h1").TextContent);
        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll("#shortcuts ~ div .card").Count));
        Assert.Contains("Browse the database by item type.", cut.Find("#shortcuts ~ div").TextContent);

        // Nine items are the user's; the eight newest come back, cut to seven, then the My Tasks card.
        cut.WaitForAssertion(() => Assert.Equal(8, cut.FindAll("#pickups ~ div .card").Count));
        var pickups = cut.FindAll("#pickups ~ div .card");
        Assert.Equal("Sertraline renewal dossier", pickups[0].QuerySelector(".pickup-body")!.TextContent);
        Assert.DoesNotContain("Clopidogrel registration Canada", cut.Find("#pickups ~ div").TextContent);
        pickups[^1].Click();
        Assert.EndsWith("/mytasks", Uri);

        Assert.Contains("Your Metrics", cut.Find("#metrics").TextContent);
        Assert.Contains("Pending Approvals/Publishes", cut.Find(".mm-welcome-metrics").TextContent);
    }

    [Fact]
    public void NewDialogGroupsTheMethodsNarrowsOnEachSearchAndOpensTheChosenOne()
    {
        var cut = Render<NewActions>();
        cut.WaitForAssertion(() => Assert.Contains("fa-plus", cut.Markup));
        cut.Find(".mm-btn-new").Click();

        cut.WaitForAssertion(() => Assert.Equal(7, cut.FindAll(".mm-card-new-item").Count));
        Assert.Equal(new[] { "Products", "Registrations", "Submissions", "Substances" }, cut.FindAll(".modal h2").Select(h => h.TextContent));

        void Search(string text)
        {
            cut.Find(".input-search").Input(text);
            cut.Find(".mm-btn-search").Click();
        }
        Search("new");
        Assert.Equal(6, cut.FindAll(".mm-card-new-item").Count);
        Assert.NotNull(cut.Find("[role=alert][aria-label=\"6 items found for 'new'\"]"));
        Search("product");
        Assert.Equal(new[] { "New product", "New product variation" }, cut.FindAll(".mm-card-new-item span:first-child").Select(s => s.TextContent));
        Search("");
        Assert.Equal(7, cut.FindAll(".mm-card-new-item").Count);

        cut.FindAll(".mm-card-new-item .card")[2].Click();
        Assert.EndsWith("/new/2003", Uri);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal")));
    }

    [Fact]
    public void NewDialogCloseHidesIt()
    {
        var cut = Render<NewActions>();
        cut.Find(".mm-btn-new").Click();
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".mm-card-new-item")));
        cut.Find(".mm-btn-close").Click();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal")));
    }

    [Fact]
    public void HelpGoesToTheHelpPortalNode()
    {
        AddAuthorization().SetAuthorized("admin");
        var cut = Render<Help>();
        Assert.Equal("Help", cut.Find("h1").TextContent);
        cut.WaitForAssertion(() => Assert.EndsWith("/help/900", Uri));
    }

    [Fact]
    public void HelpWithoutItsNodeKeepsTheHeader()
    {
        AddAuthorization().SetAuthorized("admin");
        var portal = Api.Services.GetRequiredService<Api.NodeStore>().Nodes.Single(n => n.Key == "HELP_PORTAL");
        portal.Key = "HELP_PORTAL_MOVED";
        try
        {
            var asked = Api.Services.GetRequiredService<Api.Store>().Get<Api.ApiCaches>("apiCaches").Entries["Nodes"];
            var cut = Render<Help>();
            cut.WaitForAssertion(() => Assert.Contains("/api/node/bytypeandkey?type=HELP_PORTAL&key=HELP_PORTAL", asked));
            cut.WaitForAssertion(() => Assert.Equal("Help", cut.Find("main h1").TextContent));
            Assert.DoesNotContain("/help/", Uri);
        }
        finally
        {
            portal.Key = "HELP_PORTAL";
        }
    }

    [Fact]
    public async Task CacheShowsTheCountsAndClearEmptiesThem()
    {
        AddAuthorization().SetAuthorized("admin").SetPolicies("OnlySupersAllowed");
        await Services.GetRequiredService<HttpClient>().GetStringAsync("api/homemethods");
        var cut = Render<Cache>();

        cut.WaitForAssertion(() => Assert.Equal(6, cut.FindAll(".card").Count));
        int Count(string type) => int.Parse(cut.FindAll(".card").Single(c => c.QuerySelector(".card-title")!.TextContent == type).QuerySelector("h4")!.TextContent);
        Assert.True(Count("Methods") > 0);

        cut.Find("button.btn-warning").Click();
        cut.WaitForAssertion(() => Assert.Contains("Cache cleared succefully", cut.Find(".alert-info").TextContent));
        Assert.All(cut.FindAll(".card h4"), h => Assert.Equal("0", h.TextContent));
    }

    [Fact]
    public void CacheWarnsAUserWithoutThePolicy()
    {
        AddAuthorization().SetAuthorized("user");
        var cut = Render<Cache>();
        Assert.Contains("you don't have the right role", cut.Find(".alert-warning").TextContent);
        Assert.Empty(cut.FindAll("button.btn-warning"));
    }
}
