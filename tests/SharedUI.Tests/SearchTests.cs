/*
 * Renders the global search results page against the in-process API and checks result cards,
 * counts, paging, sorting, category filtering, history cards and navigation. Result names come
 * from each card's aria-label and the current address from NavigationManager. Clicks run through
 * InvokeAsync on the renderer's dispatcher and results are awaited with WaitForAssertion, since
 * each search is an HTTP call. The last test uses FailingPath to make one search request fail and
 * checks the next one still runs.
 */
using System.Net.Http.Json;
using Bunit;
using Metis.WebUI.Shared.SearchGlobal;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;
using SharedUI.Pages.SearchGlobal;

namespace SharedUI.Tests;

public class SearchTests(ApiFactory api) : ProgramTest(api)
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// NavigationManager's address, which changes when a click navigates.
    /// </summary>
    private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    /// <summary>
    /// Renders the results page straight from its route parameters; the category defaults to ALL.
    /// </summary>
    private IRenderedComponent<SearchResults> Search(string phrase, string category = "ALL")
        => Render<SearchResults>(p => p.Add(x => x.Category, category).Add(x => x.Phrase, phrase));

    /// <summary>
    /// Each result card's aria-label holds a prefix, ", ", then the name; splitting into at most
    /// two parts keeps commas inside the name.
    /// </summary>
    private static string[] Names(IRenderedComponent<SearchResults> cut)
        => cut.FindAll(".card[role=group]").Select(c => c.GetAttribute("aria-label")!.Split(", ", 2)[1]).ToArray();

    [Fact]
    public void TwoWordsFindTheNodesWithBothInTheNameOrAnAttributeValueWithTheCount()
    {
        var cut = Search("Velotrazine tablets");

        // The alert is in the one render that brings the results: it is checked with them.
        cut.WaitForAssertion(() =>
        {
            // Results come in ascending name order by default, which the later descending sort
            // reverses.
            Assert.Equal(6, Names(cut).Length);
            Assert.Equal("6 item(s) found", cut.Find(".mm-paginator-count").TextContent);
            Assert.NotNull(cut.Find("[role=alert][aria-label=\"6 items found for 'Velotrazine tablets'.\"]"));
        }, Wait);
        Assert.Equal(new[] { "Quarterly safety update", "Velotrazine 10 mg tablets", "Velotrazine 20 mg tablets", "Velotrazine 40 mg tablets", "Velotrazine 5 mg tablets", "Velotrazine chewable tablets" }, Names(cut));
    }

    [Fact]
    public async Task NextPageSortAndCategoryReloadTheRightNodes()
    {
        // 11 results at six per page leave five on page 2.
        var cut = Search("Velotrazine");
        cut.WaitForAssertion(() => Assert.Equal("11 item(s) found", cut.Find(".mm-paginator-count").TextContent), Wait);

        await cut.InvokeAsync(() => cut.Find("button[aria-label='Page 2']").Click());
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Velotrazine hydrochloride", "Velotrazine injection", "Velotrazine new application", "Velotrazine oral solution", "Velotrazine registration Canada" }, Names(cut)), Wait);

        // Sorting keeps page 2: in descending order of all 11, items 7 to 11 are the five shown.
        await cut.InvokeAsync(() => cut.Find("#nodes-order-Search").Change("NAME|DESC"));
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Velotrazine 5 mg tablets", "Velotrazine 40 mg tablets", "Velotrazine 20 mg tablets", "Velotrazine 10 mg tablets", "Quarterly safety update" }, Names(cut)), Wait);

        // The category filter leaves 7 results and returns to page 1, where six show, still in
        // descending order.
        await cut.InvokeAsync(() => cut.Find("#search-category").Change("PRODUCT"));
        cut.WaitForAssertion(() => Assert.Equal("7 item(s) found", cut.Find(".mm-paginator-count").TextContent), Wait);
        Assert.Equal(new[] { "Velotrazine oral solution", "Velotrazine injection", "Velotrazine chewable tablets", "Velotrazine 5 mg tablets", "Velotrazine 40 mg tablets", "Velotrazine 20 mg tablets" }, Names(cut));
    }

    [Fact]
    public async Task AOneLetterPhraseSendsNoRequestAndANoMatchSaysSo()
    {
        // A one-letter phrase sends no request, so the API's history, read with its own client,
        // holds no entry titled q.
        var cut = Search("q");
        cut.WaitForAssertion(() => Assert.Contains("No results found.", cut.Find(".alert-warning").TextContent), Wait);
        var history = await Api.CreateClient().GetFromJsonAsync<List<NodeSearchHistoryDto>>("api/searchglobal/history");
        Assert.DoesNotContain(history!, h => h.Title == "q");

        // A phrase with no matches shows the same no-results warning.
        var none = Search("zzqqxx");
        none.WaitForAssertion(() => Assert.Contains("No results found.", none.Find(".alert-warning").TextContent), Wait);
    }

    [Fact]
    public void StopWordsAloneShowTheHint()
    {
        // A phrase of only stop words shows a hint listing them instead of results.
        var cut = Search("the of");
        cut.WaitForAssertion(() => Assert.Contains("should not contain the following standalone words", cut.Find(".alert-warning").TextContent), Wait);
        Assert.Contains("the, a, is, of", cut.Find(".alert-warning").TextContent);
    }

    [Fact]
    public async Task AHistoryCardRunsItsSearchAgainWithBothWords()
    {
        var first = Search("Velotrazine tablets", "PRODUCT");
        first.WaitForAssertion(() => Assert.Contains(first.FindAll(".card[role=button]"), c => c.GetAttribute("aria-label")!.StartsWith("Search results for: 'Velotrazine tablets', category Product.")), Wait);

        // A history card repeats its search by navigating, with the space in the phrase written as
        // +.
        await first.InvokeAsync(() => first.FindAll(".card[role=button]").First(c => c.GetAttribute("aria-label")!.StartsWith("Search results for: 'Velotrazine tablets', category Product.")).Click());
        Assert.EndsWith("/searchresults/category/PRODUCT/terms/Velotrazine+tablets", Uri);

        // Splitting "/searchresults/category/PRODUCT/terms/Velotrazine+tablets" on '/' gives an
        // empty first part, so index 3 is the category and 5 the phrase.
        var segments = new System.Uri(Uri).AbsolutePath.Split('/');
        var again = Search(segments[5], segments[3]);
        // The phrase still carries its +, yet the heading shows a space, so the page decodes it;
        // the product category leaves five of the six results.
        again.WaitForAssertion(() => Assert.Equal(5, Names(again).Length), Wait);
        Assert.Equal("Search results for: Velotrazine tablets", again.Find("h1").TextContent);
    }

    [Fact]
    public async Task ViewDetailsSetsTheCurrentNodeAndOpensItsPage()
    {
        var cut = Search("Velotrazine tablets");
        cut.WaitForAssertion(() => Assert.Equal(6, Names(cut).Length), Wait);

        // The second card's details footer navigates to its node's page and makes that node
        // current in the breadcrumb.
        await cut.InvokeAsync(() => cut.FindAll(".card-footer-search-results")[1].Click());

        Assert.EndsWith("/searchresults/category/ALL/terms/Velotrazine+tablets/types/PRODUCT/3001", Uri);
        Assert.Equal(3001, Services.GetRequiredService<MMAppState>().Breadcrumb.CurrentNode.Oid);
    }

    [Fact]
    public async Task AFailedSearchLeavesTheNextSearchFree()
    {
        // The handler is installed disarmed, so the first search succeeds.
        var failing = FailingPath.Use(this, Api, "/api/searchglobal/getsearchresults");
        failing.Failing = false;
        var cut = Search("Velotrazine");
        cut.WaitForAssertion(() => Assert.Equal("11 item(s) found", cut.Find(".mm-paginator-count").TextContent), Wait);

        // Armed, the next request, caused by the sort change, fails, and the HttpRequestException
        // reaches the renderer as unhandled.
        failing.Failing = true;
        await cut.InvokeAsync(() => cut.Find("#nodes-order-Search").Change("NAME|DESC"));
        Assert.IsType<HttpRequestException>(await Renderer.UnhandledException.WaitAsync(Wait));
        // A later category change must still search and show 7 results, so the failure left no
        // search in progress.
        await cut.InvokeAsync(() => cut.Find("#search-category").Change("PRODUCT"));
        cut.WaitForAssertion(() => Assert.Equal("7 item(s) found", cut.Find(".mm-paginator-count").TextContent), Wait);
    }
}
