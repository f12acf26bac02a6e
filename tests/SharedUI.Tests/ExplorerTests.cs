/*
 * Renders the explorer's type list, one type's items and a global search over the test API, and
 * checks counts, names, paging, sorting, navigation and the breadcrumb. Expected counts come from
 * the API's NodeStore, read through the API factory's services, so they follow that data. Item
 * names are taken from the part of each card's aria-label after the type. A search is a change on
 * the filter box followed by a form submit. Later tests swap the type on the same component, make
 * the fetch path fail, or add a node to the store for one test and remove it afterwards.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;
using SharedUI.Pages.ExploreDatabase;

namespace SharedUI.Tests;

public class ExplorerTests(ApiFactory api) : ProgramTest(api)
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private string Uri => Services.GetRequiredService<NavigationManager>().Uri;
    /// <summary>
    /// The API's own node store, so the expected counts and names come from the same data the API
    /// serves.
    /// </summary>
    private Api.NodeStore Store => Api.Services.GetRequiredService<Api.NodeStore>();

    /// <summary>
    /// Authorizes "admin", renders the type's item view and waits for at least one item footer, so
    /// callers start from a loaded first page.
    /// </summary>
    private IRenderedComponent<NodeByTypeView> OpenType(string typeKey)
    {
        AddAuthorization().SetAuthorized("admin");
        var cut = Render<NodeByTypeView>(p => p.Add(x => x.TypeKey, typeKey));
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".card-footer-node")), Wait);
        return cut;
    }

    /// <summary>
    /// Each aria-label has the form "Type, Name", and the split keeps what follows the first ", ".
    /// For example, "Product, Velotrazine injection" gives "Velotrazine injection", and ", Aaron
    /// test pack" still gives the name. The limit of 2 keeps any later commas inside the name.
    /// </summary>
    private static string[] Names(IRenderedComponent<NodeByTypeView> cut)
        => cut.FindAll(".card[role=group]").Select(c => c.GetAttribute("aria-label")!.Split(", ", 2)[1]).ToArray();

    private static async Task SearchItems(IRenderedComponent<NodeByTypeView> cut, string token)
    {
        // Both steps run through InvokeAsync so the page handles them on the renderer's
        // dispatcher, and the submit sees the changed filter text.
        await cut.InvokeAsync(() => cut.Find("#node-filter-ExploreDatabase").Change(token));
        await cut.InvokeAsync(() => cut.Find("form[role=search]").Submit());
    }

    [Fact]
    public async Task TheTypesPageShowsEveryTypeWithItsCount()
    {
        AddAuthorization().SetAuthorized("admin");
        var cut = Render<ExplorerDatabase>();

        // One card is expected per type in the store. The Product card's count text must use the
        // store's number of PRODUCT nodes.
        cut.WaitForAssertion(() => Assert.Equal(Store.Types.Count, cut.FindAll(".type-card-decor").Count), Wait);
        Assert.Equal("Explorer", cut.Find("h1").TextContent);
        var products = cut.Find(".type-card-decor[aria-label^='Product,']");
        Assert.Equal($"{Store.Nodes.Count(n => n.TypeKey == "PRODUCT")} item(s) found", products.QuerySelector(".mm-type-count")!.TextContent);
        await cut.InvokeAsync(() => cut.Find(".type-card-decor[aria-label^='Product,']").Click());
        Assert.EndsWith("/explorer/types/PRODUCT", Uri);
    }

    [Fact]
    public void ATypeShowsItsHeaderItsFirstPageAndItsCount()
    {
        var cut = OpenType("PRODUCT");

        Assert.Equal("Product", cut.Find("h1").TextContent);
        Assert.Contains("Medicinal products under regulatory control", cut.Find(".content-header").TextContent);
        // The first page holds 6 cards, while the paginator count covers the whole type; the
        // search test shows the same split, where 7 matches give a page of 6 plus 1.
        Assert.Equal(6, Names(cut).Length);
        Assert.Equal($"{Store.Nodes.Count(n => n.TypeKey == "PRODUCT")} item(s) found", cut.Find(".mm-paginator-count").TextContent);
        // The breadcrumb must read Explorer, then the type name.
        Assert.Equal(new[] { "Explorer", "Product" }, Services.GetRequiredService<MMAppState>().Breadcrumb.Items.Select(i => i.Name));
    }

    [Fact]
    public async Task ASearchNarrowsTheItemsAndTheSecondPageShowsTheRest()
    {
        var cut = OpenType("PRODUCT");

        await SearchItems(cut, "velotrazine");
        cut.WaitForAssertion(() => Assert.Equal("7 item(s) found", cut.Find(".mm-paginator-count").TextContent), Wait);
        // The expected page is in alphabetical order of name, so "10 mg" sorts before "5 mg". The
        // seventh match, the oral solution, falls to the second page.
        Assert.Equal(new[] { "Velotrazine 10 mg tablets", "Velotrazine 20 mg tablets", "Velotrazine 40 mg tablets", "Velotrazine 5 mg tablets", "Velotrazine chewable tablets", "Velotrazine injection" }, Names(cut));

        await cut.InvokeAsync(() => cut.Find("button[aria-label='Next page']").Click());
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Velotrazine oral solution" }, Names(cut)), Wait);
    }

    [Fact]
    public async Task SortingReordersTheItems()
    {
        var cut = OpenType("PRODUCT");
        await SearchItems(cut, "velotrazine");
        cut.WaitForAssertion(() => Assert.Equal("7 item(s) found", cut.Find(".mm-paginator-count").TextContent), Wait);

        // The order value joins a field and a direction with '|'. Sorted by last update with the
        // newest first, the oral solution moves onto the first page and the 10 mg tablets drop off
        // it.
        await cut.InvokeAsync(() => cut.Find("#nodes-order-Explorer").Change("LASTUPDATE|DESC"));
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Velotrazine chewable tablets", "Velotrazine 5 mg tablets", "Velotrazine 40 mg tablets", "Velotrazine 20 mg tablets", "Velotrazine injection", "Velotrazine oral solution" }, Names(cut)), Wait);
    }

    [Fact]
    public async Task ViewDetailsByClickOrEnterOpensTheItem()
    {
        var cut = OpenType("PRODUCT");
        await SearchItems(cut, "velotrazine");
        cut.WaitForAssertion(() => Assert.Equal("7 item(s) found", cut.Find(".mm-paginator-count").TextContent), Wait);

        await cut.InvokeAsync(() => cut.FindAll(".card-footer-node")[0].Click());
        // Clicking the first card opens node 3001 and makes it the breadcrumb's current node.
        Assert.EndsWith("/explorer/types/PRODUCT/3001", Uri);
        Assert.Equal(3001, Services.GetRequiredService<MMAppState>().Breadcrumb.CurrentNode.Oid);

        // The second card is opened by a key press whose Code is NumpadEnter, with no Key set.
        await cut.InvokeAsync(() => cut.FindAll(".card-footer-node")[1].KeyPress(new KeyboardEventArgs { Code = "NumpadEnter" }));
        Assert.EndsWith("/explorer/types/PRODUCT/3002", Uri);
    }

    [Fact]
    public async Task TheToolbarButtonCollapsesAndExpandsTheTools()
    {
        var cut = OpenType("SUBSTANCE");

        await cut.InvokeAsync(() => cut.Find(".navbar-toggler").Click());
        // The first click adds "collapse" and the second removes it, so the tools start out
        // expanded.
        Assert.Contains("collapse", cut.Find("#nodes-tools-container").ClassList);
        await cut.InvokeAsync(() => cut.Find(".navbar-toggler").Click());
        Assert.DoesNotContain("collapse", cut.Find("#nodes-tools-container").ClassList);
    }

    [Fact]
    public async Task AnotherTypeOnTheSamePageLoadsItsOwnItemsWithoutTheOldSearch()
    {
        var cut = OpenType("PRODUCT");
        await SearchItems(cut, "velotrazine");
        cut.WaitForAssertion(() => Assert.Equal("7 item(s) found", cut.Find(".mm-paginator-count").TextContent), Wait);

        // Rerendering the same component with a new TypeKey must drop the "velotrazine" search.
        // The count returns to all SUBSTANCE nodes, and every card label starts with "Substance,".
        cut.Render(p => p.Add(x => x.TypeKey, "SUBSTANCE"));

        cut.WaitForAssertion(() => Assert.Equal($"{Store.Nodes.Count(n => n.TypeKey == "SUBSTANCE")} item(s) found", cut.Find(".mm-paginator-count").TextContent), Wait);
        Assert.All(cut.FindAll(".card[role=group]"), c => Assert.StartsWith("Substance,", c.GetAttribute("aria-label")));
    }

    [Fact]
    public async Task AFailedFetchLeavesTheNextSearchFree()
    {
        var failing = FailingPath.Use(this, Api, "/api/exploredatabase/getnodesbytype");
        // The fetch path is kept working while the first page loads, and it is switched to failing
        // just before the search.
        failing.Failing = false;
        var cut = OpenType("PRODUCT");

        failing.Failing = true;
        await SearchItems(cut, "velotrazine");
        // The failed search fetch must reach the renderer as an HttpRequestException.
        Assert.IsType<HttpRequestException>(await Renderer.UnhandledException.WaitAsync(Wait));
        // The sort change after the failure must still produce the 7 velotrazine matches. This
        // shows that further fetches still run and that the typed search text still applies.
        await cut.InvokeAsync(() => cut.Find("#nodes-order-Explorer").Change("LASTUPDATE|DESC"));
        cut.WaitForAssertion(() => Assert.Equal("7 item(s) found", cut.Find(".mm-paginator-count").TextContent), Wait);
    }

    [Fact]
    public void AnItemWithNoTypeNameShowsInTheTypeAndTheSearch()
    {
        // The node is added to the store that the other tests read, and finally removes it again
        // even when an assertion fails.
        var node = Store.Add(new Api.Node { Name = "Aaron test pack", TypeKey = "PRODUCT", TypeName = "" });
        try
        {
            var cut = OpenType("PRODUCT");
            Assert.Contains("Aaron test pack", Names(cut));
            var search = Render<SharedUI.Pages.SearchGlobal.SearchResults>(p => p.Add(x => x.Category, "ALL").Add(x => x.Phrase, "Aaron"));
            // With an empty type name, the card label is ", Aaron test pack", and exactly one such
            // card must show in the ALL search for "Aaron".
            search.WaitForAssertion(() => Assert.Single(search.FindAll(".card[aria-label=', Aaron test pack']")), Wait);
        }
        finally { Store.Nodes.Remove(node); }
    }
}
