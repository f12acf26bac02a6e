/*
 * Renders the home page, the New dialog, the Help page and the cache admin page against the
 * in-process API. Most expected values come from reading the same API endpoints through the test's
 * HttpClient, so assertions follow the seed rather than fixed counts. Navigation is checked
 * through the NavigationManager's Uri after a click, a key press or a page load. The Help test
 * renames a seeded node in the API's store and puts its key back in a finally block.
 */
using System.Net.Http.Json;
using Bunit;
using Metis.WebUI.Shared.Home;
using Metis.WebUI.Shared.Welcome;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Pages.Admin.Cache;
using SharedUI.Pages.Help;
using SharedUI.Pages.Home;
using SharedUI.Shared.LeftSideMenu;

namespace SharedUI.Tests;

public class HomeTests : ProgramTest
{
    public HomeTests(ApiFactory api) : base(api) { }

    /// <summary>
    /// The single timeout used by every wait in these tests.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The current address after any navigation made by the component under test.
    /// </summary>
    private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    [Fact]
    public async Task HomeShowsHeaderShortcutsRecentItemsAndMetrics()
    {
        AddAuthorization().SetAuthorized("admin");
        var cut = Render<SharedUI.Pages.Home.Index>();

        Assert.Equal("Home", cut.Find("h1").TextContent);
        // Five shortcut cards are expected in the block after #shortcuts.
        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll("#shortcuts ~ div .card").Count), Wait);
        Assert.Contains("Browse the database by item type.", cut.Find("#shortcuts ~ div").TextContent);

        // The user has more than eight items: the eight newest come back, cut to seven, then the My Tasks card.
        var recent = (await Services.GetRequiredService<HttpClient>().GetFromJsonAsync<WelcomePickupVm>("api/welcomepickup"))!.HomePickupDtos;
        Assert.Equal(8, recent.Count);
        cut.WaitForAssertion(() => Assert.Equal(8, cut.FindAll("#pickups ~ div .card").Count), Wait);
        var pickups = cut.FindAll("#pickups ~ div .card");
        // The first seven names, in the API's order, followed by the My Tasks card.
        Assert.Equal(recent.Take(7).Select(r => r.Name).Append("See more in My Tasks..."), pickups.Select(p => p.QuerySelector(".pickup-body")!.TextContent));
        // The last card, My Tasks, is clicked inside the dispatcher, and its navigation has
        // completed when the URI is checked.
        await cut.InvokeAsync(() => cut.FindAll("#pickups ~ div .card")[^1].Click());
        Assert.EndsWith("/mytasks", Uri);

        Assert.Contains("Your Metrics", cut.Find("#metrics").TextContent);
        Assert.Contains("Pending Approvals/Publishes", cut.Find(".mm-welcome-metrics").TextContent);
    }

    [Fact]
    public async Task NewDialogGroupsTheMethodsNarrowsOnEachSearchAndOpensTheChosenOne()
    {
        // The expected list of methods, read from the same endpoint the dialog loads.
        var methods = (await Services.GetRequiredService<HttpClient>().GetFromJsonAsync<MethodVm>("api/homemethods"))!.HomeMethodsDtos;
        var cut = Render<NewActions>();
        cut.WaitForAssertion(() => Assert.Contains("fa-plus", cut.Markup), Wait);
        cut.Find(".mm-btn-new").Click();

        cut.WaitForAssertion(() => Assert.Equal(methods.Count, cut.FindAll(".mm-card-new-item").Count), Wait);
        // Distinct keeps the order of first appearance, so the headings must follow the groups in
        // the order the API lists them.
        Assert.Equal(methods.Select(m => m.Group).Distinct(), cut.FindAll(".modal h2").Select(h => h.TextContent));
        // A method that only a wizard runs is not listed.
        Assert.DoesNotContain("New product wizard", Shown());

        string[] Shown() => cut.FindAll(".mm-card-new-item span:first-child").Select(s => s.TextContent).ToArray();
        void Search(string text)
        {
            cut.Find(".input-search").Input(text);
            cut.Find(".mm-btn-search").Click();
        }
        // Case-insensitive, and searches both name and description, the way the expected result is
        // computed for the dialog's search.
        bool Has(MethodDto m, string word) => (m.Name + " " + m.Description).Contains(word, StringComparison.OrdinalIgnoreCase);
        // Picks the longest word. On a tie, the first such word is chosen because
        // OrderByDescending keeps the original order.
        string Longest(string text) => text.Split(' ').OrderByDescending(w => w.Length).First();

        // A word of the first method's description, then a word of its name: each search narrows the one before.
        var first = Longest(methods[0].Description.ToUpperInvariant());
        // The first search word is upper-cased and this one lower-cased, so both searches also
        // test that matching ignores case.
        var second = Longest(methods[0].Name.ToLowerInvariant());
        var afterFirst = methods.Where(m => Has(m, first)).ToList();
        Search(first);
        Assert.Equal(afterFirst.Select(m => m.Name).OrderBy(n => n), Shown().OrderBy(n => n));
        // The result count and the search text are announced in an alert's aria-label.
        Assert.NotNull(cut.Find($"[role=alert][aria-label=\"{afterFirst.Count} items found for '{first}'\"]"));
        Search(second);
        Assert.Equal(afterFirst.Where(m => Has(m, second)).Select(m => m.Name).OrderBy(n => n), Shown().OrderBy(n => n));
        // An empty search lists every method again.
        Search("");
        Assert.Equal(methods.Count, cut.FindAll(".mm-card-new-item").Count);

        var chosen = cut.FindAll(".mm-card-new-item").Last();
        // The method behind the last card is found by its shown name, and its oid is the one the
        // navigation should carry.
        var oid = methods.Single(m => m.Name == chosen.QuerySelector("span")!.TextContent).Oid;
        await cut.InvokeAsync(() => cut.FindAll(".mm-card-new-item").Last().QuerySelector(".card")!.Click());
        Assert.EndsWith($"/new/{oid}", Uri);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal")), Wait);
    }

    [Fact]
    public void NewDialogCloseHidesIt()
    {
        var cut = Render<NewActions>();
        cut.Find(".mm-btn-new").Click();
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".mm-card-new-item")), Wait);
        cut.Find(".mm-btn-close").Click();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal")), Wait);
    }

    [Fact]
    public void EnterOnTheNewButtonOnceTheSignInHasExpiredGoesToSignIn()
    {
        // The exception built here asks for a redirect to "authentication/login". Failing is
        // turned off first, so the first load of the button succeeds.
        var failing = FailingPath.Use(this, Api, "/api/homemethods", () => new AccessTokenNotAvailableException(
            Services.GetRequiredService<NavigationManager>(), new AccessTokenResult(AccessTokenResultStatus.RequiresRedirect, null!, "authentication/login",
                new InteractiveRequestOptions { Interaction = InteractionType.GetToken, ReturnUrl = "/" }), null));
        failing.Failing = false;
        var cut = Render<NewActions>();
        cut.WaitForAssertion(() => Assert.Contains("fa-plus", cut.Markup), Wait);

        failing.Failing = true;
        // Uses the keyboard path, Enter on the button, rather than a click.
        cut.Find(".mm-btn-new").KeyDown(new KeyboardEventArgs { Code = "Enter" });
        cut.WaitForAssertion(() => Assert.EndsWith("/authentication/login", Uri), Wait);
    }

    [Fact]
    public void HelpGoesToTheHelpPortalNode()
    {
        AddAuthorization().SetAuthorized("admin");
        var cut = Render<Help>();
        Assert.Equal("Help", cut.Find("h1").TextContent);
        // The Help page navigates on to the node found for the help portal, 900 in the seed.
        cut.WaitForAssertion(() => Assert.EndsWith("/help/900", Uri), Wait);
    }

    [Fact]
    public void HelpWithoutItsNodeKeepsTheHeader()
    {
        AddAuthorization().SetAuthorized("admin");
        var portal = Api.Services.GetRequiredService<Api.NodeStore>().Nodes.Single(n => n.Key == "HELP_PORTAL");
        // With the key changed, the lookup by type and key finds no node.
        portal.Key = "HELP_PORTAL_MOVED";
        try
        {
            var asked = Api.Services.GetRequiredService<Api.Store>().Get<Api.ApiCaches>("apiCaches").Entries["Nodes"];
            var cut = Render<Help>();
            // The page did ask for the node by type and key, so the missing node is the only
            // reason nothing follows.
            cut.WaitForAssertion(() => Assert.Contains("/api/node/bytypeandkey?type=HELP_PORTAL&key=HELP_PORTAL", asked), Wait);
            cut.WaitForAssertion(() => Assert.Equal("Help", cut.Find("main h1").TextContent), Wait);
            // Without the node, the page keeps its header and does not navigate.
            Assert.DoesNotContain("/help/", Uri);
        }
        finally
        {
            // Puts the key back even if an assertion fails, so later tests see the seeded node.
            portal.Key = "HELP_PORTAL";
        }
    }

    [Fact]
    public async Task CacheShowsTheCountsAndClearEmptiesThem()
    {
        AddAuthorization().SetAuthorized("admin").SetPolicies("OnlySupersAllowed");
        // Requests the methods once before rendering, so the Methods cache holds entries.
        await Services.GetRequiredService<HttpClient>().GetStringAsync("api/homemethods");
        var cut = Render<Cache>();

        cut.WaitForAssertion(() => Assert.Equal(6, cut.FindAll(".card").Count), Wait);
        // Reads the number in a card's h4, found by the card's title.
        int Count(string type) => int.Parse(cut.FindAll(".card").Single(c => c.QuerySelector(".card-title")!.TextContent == type).QuerySelector("h4")!.TextContent);
        Assert.True(Count("Methods") > 0);

        cut.Find("button.btn-warning").Click();
        cut.WaitForAssertion(() => Assert.Contains("Cache cleared succefully", cut.Find(".alert-info").TextContent), Wait);
        // After the clear, every count shows 0.
        Assert.All(cut.FindAll(".card h4"), h => Assert.Equal("0", h.TextContent));
    }

    [Fact]
    public void CacheWarnsAUserWithoutThePolicy()
    {
        // Signed in, but without the OnlySupersAllowed policy.
        AddAuthorization().SetAuthorized("user");
        var cut = Render<Cache>();
        Assert.Contains("you don't have the right role", cut.Find(".alert-warning").TextContent);
        // Without the policy there is no clear button.
        Assert.Empty(cut.FindAll("button.btn-warning"));
    }
}
