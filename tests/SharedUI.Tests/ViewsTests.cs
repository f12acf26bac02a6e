/*
 * Renders the node page, the workflow step page and two list pages against the API while signed in
 * as admin. Each test checks the markup and what the pages leave in the shared MMAppState:
 * breadcrumb items, the current context's section, identity or XPath, the current process name and
 * the debug flag. OpenNode sets the address before rendering, so each page sees the same route its
 * parameters come from. Assertions on parts that load separately are grouped in one
 * WaitForAssertion and retried together.
 */
using Blazored.Toast.Services;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;
using SharedUI.Pages.Views;

namespace SharedUI.Tests;

/// <summary>The node page and the workflow page with their views (issue "Node page and its views").</summary>
public class ViewsTests : ProgramTest
{
    public ViewsTests(ApiFactory api) : base(api)
    {
        AddAuthorization().SetAuthorized("admin");
    }

    /// <summary>
    /// Resolved on each use from the test's services, the same provider the rendered pages draw
    /// MMAppState from.
    /// </summary>
    private MMAppState State => Services.GetRequiredService<MMAppState>();

    private IRenderedComponent<NodeView> OpenNode(string url, Action<ComponentParameterCollectionBuilder<NodeView>> parameters)
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return Render(parameters);
    }

    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public void ANodeByOidShowsItsDefaultViewWithItsPartsAndBreadcrumb()
    {
        var cut = OpenNode("/explorer/types/PRODUCT/101", p => p.Add(c => c.TypeKey, "PRODUCT").Add(c => c.NodeOid, 101));

        // The view's parts load separately, so all four checks share one wait and are retried
        // together until each passes.
        cut.WaitForAssertion(() =>
        {
            Assert.Equal("PRODUCT_SUMMARY", cut.Find(".mm-view").GetAttribute("data-view"));
            Assert.Contains("Amoxicillin 500 mg capsules", cut.Find(".mm-on-node-info").TextContent);
            Assert.Contains("500 mg", cut.Find(".mm-on-node-attributes").TextContent);
            Assert.Equal(3, cut.FindAll(".mm-regulatory-project-roles tbody tr").Count);
        }, Wait);
        // The breadcrumb follows the route, Explorer then the type then the node, and its URLs
        // have no leading slash.
        Assert.Equal(new[] { "Explorer", "Product", "Amoxicillin 500 mg capsules" }, State.Breadcrumb.Items.Select(i => i.Name));
        Assert.Equal(new[] { "explorer/types", "explorer/types/PRODUCT", "explorer/types/PRODUCT/101" }, State.Breadcrumb.Items.Select(i => i.Url));
        Assert.Equal(("EXPLORER", "PRODUCT-101"), (State.CurrentContext!.SectionKey, State.CurrentContext.Identity));
        Assert.Equal("Regulatory process", State.CurrentProcessName);
    }

    [Fact]
    public void AViewKeyChoosesThatViewAndItsSectionsLimitTheRoles()
    {
        // The route carries a queue oid, a context identity and a view key; the context section
        // must come out as MYTASKS.
        var cut = OpenNode("/mytasks/4121/PRODUCT-101/PRODUCT_TEAM",
            p => p.Add(c => c.QueueOid, 4121).Add(c => c.ContextIdentity, "PRODUCT-101").Add(c => c.ViewKey, "PRODUCT_TEAM"));

        cut.WaitForAssertion(() =>
        {
            Assert.Equal("PRODUCT_TEAM", cut.Find(".mm-view").GetAttribute("data-view"));
            // The PRODUCT_TEAM view has two role sections, LEADS and REVIEWERS, and each must list
            // only its own roles.
            Assert.Equal(2, cut.FindAll(".mm-regulatory-project-roles").Count);
        }, Wait);
        var leads = cut.Find("[data-section=LEADS]").TextContent;
        var reviewers = cut.Find("[data-section=REVIEWERS]").TextContent;
        Assert.Contains("Regulatory lead", leads);
        Assert.DoesNotContain("Reviewer", leads.Replace("Regulatory leads", ""));
        Assert.DoesNotContain("Regulatory lead", reviewers);
        Assert.Equal("MYTASKS", State.CurrentContext!.SectionKey);
    }

    [Fact]
    public void AnotherViewKeyOnTheSamePageShowsTheOtherView()
    {
        var nav = Services.GetRequiredService<NavigationManager>();
        var cut = OpenNode("/explorer/PRODUCT-101/PRODUCT_TEAM", p => p.Add(c => c.ContextIdentity, "PRODUCT-101").Add(c => c.ViewKey, "PRODUCT_TEAM"));
        cut.WaitForAssertion(() => Assert.Equal("PRODUCT_TEAM", cut.Find(".mm-view").GetAttribute("data-view")), Wait);

        // Changes both the address and the parameters of the same rendered component, as a
        // navigation that stays on the page would.
        nav.NavigateTo("/explorer/PRODUCT-101/NO_SUCH_VIEW");
        cut.Render(p => p.Add(c => c.ContextIdentity, "PRODUCT-101").Add(c => c.ViewKey, "NO_SUCH_VIEW"));

        // An unknown key falls back to the default view, which the API sends last.
        cut.WaitForAssertion(() => Assert.Equal("PRODUCT_SUMMARY", cut.Find(".mm-view").GetAttribute("data-view")), Wait);
        // The node's crumb appears exactly once, so switching views does not add the node again.
        Assert.Single(State.Breadcrumb.Items.Where(i => i.Name == "Amoxicillin 500 mg capsules"));
    }

    [Fact]
    public void ASearchHitsBreadcrumbKeepsTheWordsOfThePhraseAndLinksTheSearches()
    {
        var cut = OpenNode("/searchresults/category/ALL/terms/mg+tablets/types/PRODUCT/105",
            p => p.Add(c => c.Category, "ALL").Add(c => c.Phrase, "mg+tablets").Add(c => c.TypeKey, "PRODUCT").Add(c => c.NodeOid, 105));

        cut.WaitForState(() => State.Breadcrumb.Items.Count == 3, Wait);
        // The route's phrase uses + between words; the first crumb shows it with a space and in
        // quotes.
        Assert.Equal(new[] { "\"mg tablets\"", "Product", "Atorvastatin 20 mg tablets" }, State.Breadcrumb.Items.Select(i => i.Name));
        // The type crumb links back to the search with PRODUCT as the category and the phrase with
        // a space.
        Assert.Equal("searchresults/category/PRODUCT/terms/mg tablets", State.Breadcrumb.Items[1].Url);
    }

    [Fact]
    public void NoCrumbLeadsToTheMyItemsSectionWhichHasNoPage()
    {
        var cut = OpenNode("/myitems/101", p => p.Add(c => c.NodeOid, 101));
        cut.WaitForState(() => State.Breadcrumb.Items.Any(), Wait);
        // The myitems route yields a single crumb, the node's own address, with no section crumb
        // before it.
        Assert.Equal(new[] { "myitems/101" }, State.Breadcrumb.Items.Select(i => i.Url));
    }

    [Fact]
    public void TheSearchAndMyTasksPagesStartTheirOwnBreadcrumbAfterANodePage()
    {
        // Seeds a crumb as a node page would; each page rendered after it must replace the
        // breadcrumb with its own single item.
        State.Breadcrumb.AddItem("Explorer", "explorer/types", true);
        Render<SharedUI.Pages.SearchGlobal.SearchResults>(p => p.Add(x => x.Category, "ALL").Add(x => x.Phrase, "mg+tablets"));
        Assert.Equal(new[] { "Search results" }, State.Breadcrumb.Items.Select(i => i.Name));
        Render<SharedUI.Pages.MyTasks.MyTasksPage>();
        Assert.Equal(new[] { "My Tasks" }, State.Breadcrumb.Items.Select(i => i.Name));
    }

    [Fact]
    public void ANodeWithNoViewShowsBrowseViewWithItsAttributes()
    {
        // SUBSTANCE-2104 has no view, so the page shows the browse view and no .mm-view element.
        var cut = OpenNode("/searchresults/SUBSTANCE-2104", p => p.Add(c => c.ContextIdentity, "SUBSTANCE-2104"));

        cut.WaitForAssertion(() => Assert.Contains("Clopidogrel bisulfate", cut.Find(".mm-browse-view").TextContent), Wait);
        Assert.Empty(cut.FindAll(".mm-view"));
    }

    [Fact]
    public void AHelpNodeShowsHelpInfoAndTheHelpPortalItsView()
    {
        var cut = OpenNode("/help/901", p => p.Add(c => c.NodeOid, 901));
        cut.WaitForAssertion(() => Assert.Contains("Type two or more characters", cut.Find(".mm-help-content").TextContent), Wait);

        // Node 900 is the help portal, whose view lists the help topics; rendering it sets the
        // context section to HELP.
        var portal = OpenNode("/help/900", p => p.Add(c => c.NodeOid, 900));
        portal.WaitForAssertion(() => Assert.Contains("How to search", portal.Find(".mm-help-topics").TextContent), Wait);
        Assert.Equal("HELP", State.CurrentContext!.SectionKey);
    }

    [Fact]
    public void ANodeWithNoProcessShowsTheNoInformationMessage()
    {
        var cut = OpenNode("/nodeview/125", p => p.Add(c => c.NodeOid, 125));

        // Node 125 has no process, so the page shows only the info alert, with neither a view nor
        // the browse view.
        cut.WaitForAssertion(() => Assert.Contains("There is no information to display", cut.Find("main .alert-info").TextContent), Wait);
        Assert.Empty(cut.FindAll(".mm-view, .mm-browse-view"));
    }

    [Fact]
    public void AnUnknownNodeShowsNothingAndLeavesARootContext()
    {
        var cut = OpenNode("/nodeview/NO-SUCH-NODE", p => p.Add(c => c.ContextIdentity, "NO-SUCH-NODE"));

        // An unknown identity leaves the main element empty and the breadcrumb without items, and
        // the context's XPath is SYSTEM_ROOT.
        cut.WaitForAssertion(() => Assert.Equal("SYSTEM_ROOT", State.CurrentContext?.XPath), Wait);
        Assert.Equal("", cut.Find("main").InnerHtml.Trim());
        Assert.Empty(State.Breadcrumb.Items);
    }

    [Fact]
    public void AWorkflowStepPageShowsTheStepWithItsWorkflowBreadcrumb()
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo("/wfview/REG_PROCESS/REVIEW");
        var cut = Render<WFView>(p => p.Add(c => c.WFKey, "REG_PROCESS").Add(c => c.WFStepKey, "REVIEW"));

        cut.WaitForAssertion(() =>
        {
            var detail = cut.Find(".mm-workflow-step-detail").TextContent;
            Assert.Contains("jsmith", detail);
            Assert.Contains("Dossier complete", detail);
        }, Wait);
        // Links between steps are relative, with no leading slash, and take the form wfview,
        // workflow key, step key.
        Assert.Equal("wfview/REG_PROCESS/DRAFT", cut.Find("a[href$=DRAFT]").GetAttribute("href"));
        Assert.Equal(new[] { "Regulatory process", "Review" }, State.Breadcrumb.Items.Select(i => i.Name));
        Assert.Equal("WORKFLOWS", State.CurrentContext!.SectionKey);
    }

    [Fact]
    public void DebugModeShowsTheViewPanelAndCopiesItsXmlConfigWithAToast()
    {
        RenderFragment? toast = null;
        // Keeps the toast's message fragment so it can be rendered at the end to read its text.
        Services.GetRequiredService<IToastService>().OnShow += (level, message, settings) => toast = message;
        State.IsDebugMode = true;
        var cut = OpenNode("/nodeview/113", p => p.Add(c => c.NodeOid, 113));

        cut.WaitForAssertion(() =>
        {
            Assert.Contains("REGISTRATION_SUMMARY", cut.Find(".mm-debug-widget").TextContent);
            Assert.Equal(2, cut.FindAll(".mm-regulatory-project-roles, .mm-on-node-attributes").Count);
        }, Wait);
        // The view's parts may still re-render the panel: click until the copy is made.
        cut.WaitForAssertion(() =>
        {
            cut.FindAll(".mm-debug-widget .dropdown-item").Single(a => a.TextContent == "Copy XML config").Click();
            Assert.NotEmpty(JSInterop.Invocations["generics.copyClipboard"]);
        }, Wait);
        // The first argument of the first copy call is the XML text that was copied.
        var xml = Assert.IsType<string>(JSInterop.Invocations["generics.copyClipboard"][0].Arguments[0]);
        // The toast comes after the copy.
        cut.WaitForAssertion(() => Assert.NotNull(toast), Wait);
        Assert.StartsWith("<View Key=\"REGISTRATION_SUMMARY\">", xml);
        Assert.Equal("XML config copied", Render(toast!).Markup);

        State.IsDebugMode = false;
        // StateChanged is invoked through the renderer's dispatcher so the page renders again with
        // debug mode off and the panel goes.
        cut.InvokeAsync(State.StateChanged);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mm-debug-widget")));
    }
}
