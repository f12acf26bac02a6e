/*
 * Two test classes over the My Tasks page and the workflow history, each run against its own API
 * instance. TasksTests checks listing, search, reset, paging, recovery after a failed load, the
 * history's current step and the step selector's comment box. TasksMoveTests ticks tasks, drives
 * the Done, Send Back and Reassign dialogs, saves method forms, then renders a node's workflow
 * history to see which step and user it reached. TasksMoveTests reuses Titles and Wait from
 * TasksTests. Open sorts the list by title before ticking, so the named tasks are found on the
 * first page.
 */
using Api;
using AngleSharp.Dom;
using Bunit;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.MyTasks;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;
using SharedUI.Pages.Methods;
using SharedUI.Pages.MyTasks;
using SharedUI.Shared.Methods.Controls;
using SharedUI.Shared.Views.Nodes;
using SharedUI.Shared.Workflow;

namespace SharedUI.Tests;

/// <summary>The My Tasks list (each test class has its own API, so moves elsewhere do not change these counts).</summary>
public class TasksTests(ApiFactory api) : ProgramTest(api)
{
    /// <summary>
    /// Upper bound for each asynchronous wait in both classes; a wait returns as soon as its
    /// assertion passes.
    /// </summary>
    internal static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// A task's title is the text of the aria-labelled .col-12 element inside its card, trimmed so
    /// markup whitespace does not affect comparisons.
    /// </summary>
    internal static IReadOnlyList<string> Titles(IRenderedComponent<MyTasksPage> page) =>
        page.FindAll(".card .col-12[aria-label]").Select(e => e.TextContent.Trim()).ToList();

    [Fact]
    public void TheListShowsTheUsersTasks_SearchesAndPages()
    {
        var page = Render<MyTasksPage>();
        // Six cards on the first page out of ten items in all, per the shared criteria, so page 2
        // should hold the remaining four.
        page.WaitForAssertion(() => Assert.Equal(6, Titles(page).Count), Wait);
        Assert.Equal(10, Services.GetRequiredService<MMAppState>().TasksCriteria.TotalItems);
        Assert.DoesNotContain("Salbutamol inhaler", Titles(page)); // jsmith's task

        // The search result is sorted before comparing, so the four titles may arrive in any
        // order.
        page.Find("#mytasks-search").Change("amoxicillin");
        page.Find("form[role=search]").Submit();
        page.WaitForAssertion(() => Assert.Equal(
            new[] { "Amoxicillin 500 mg capsules", "Amoxicillin registration Canada", "Amoxicillin registration Mexico", "Amoxicillin renewal dossier" },
            Titles(page).OrderBy(t => t)), Wait);

        page.FindAll("form[role=search] button")[1].Click(); // Reset
        page.WaitForAssertion(() => Assert.Equal(6, Titles(page).Count), Wait);
        // Ten items at six per page leave four on page 2.
        page.Find("button[aria-label='Page 2']").Click();
        page.WaitForAssertion(() => Assert.Equal(4, Titles(page).Count), Wait);
    }

    [Fact]
    public async Task AfterALoadThatFailedTheNextSearchLoadsTheList()
    {
        // The failing path is set up so the first load throws; the renderer reports the
        // HttpRequestException as unhandled, and the test awaits it before searching again. The
        // search that follows must load the list.
        FailingPath.Use(this, Api, "/api/mytasks/");
        var page = Render<MyTasksPage>();
        Assert.IsType<HttpRequestException>(await Renderer.UnhandledException.WaitAsync(Wait));

        page.Find("form[role=search]").Submit();
        page.WaitForAssertion(() => Assert.Equal(6, Titles(page).Count), Wait);
    }

    [Fact]
    public void ATasksHistoryShowsItsCurrentStepWithTheUserWithoutTheSystemSteps()
    {
        // ApplyWfHistory turns on the steps tab; the current step is the card carrying the
        // mm-history-active-no-admin class.
        var history = Render<WorkflowHistoryAttributes>(p => p.Add(c => c.NodeId, 105).Add(c => c.ApplyWfHistory, true));
        history.WaitForAssertion(() => Assert.Contains("Review", history.Find("#mm-tab-workflow-history .card-body.mm-history-active-no-admin").TextContent), Wait);
    }

    [Fact]
    public void PickingAnotherStepEmptiesTheCommentBox()
    {
        // Both steps require a comment, so the box shows for either choice; a comment typed under
        // the first step must be cleared from the textarea and from MMAppState.StepComment when
        // the second is picked.
        var steps = new List<TargetStep> { new() { StepKey = "REVIEW", Name = "Review", CommentRequired = true }, new() { StepKey = "DRAFT", Name = "Draft", CommentRequired = true } };
        var selector = Render<WorkflowStepsSelector>(p => p.Add(s => s.Steps, steps));
        selector.Find("select").Change("0");
        selector.Find("textarea").Change("Missing the stability data");
        // Leaving the box as a user would lets any blur handler run before the step changes.
        selector.Find("textarea").Blur();

        selector.Find("select").Change("1");
        Assert.Equal("", selector.Find("textarea").GetAttribute("value"));
        Assert.Equal("", Services.GetRequiredService<MMAppState>().StepComment);
    }
}

/// <summary>Done, Send Back and Reassign on the tasks of an API of its own, and the history they leave.</summary>
public class TasksMoveTests(ApiFactory api) : ProgramTest(api)
{
    /// <summary>
    /// Renders My Tasks, waits for the first load, sorts by title, ticks each named task and opens
    /// the chosen dialog. The sort is confirmed by comparing the titles with a sorted copy, so
    /// ticking starts only once the re-sorted list has rendered. Each tick is retried inside
    /// WaitForAssertion until its checkbox exists. Any direction other than Done or Send Back opens
    /// Reassign.
    /// </summary>
    private IRenderedComponent<MyTasksPage> Open(string direction, params string[] titles)
    {
        var page = Render<MyTasksPage>();
        page.WaitForAssertion(() => Assert.NotEmpty(TasksTests.Titles(page)), TasksTests.Wait);
        page.Find("#mytasks-order").Change("NAME|ASC"); // by title: the tasks used here are on the first page
        page.WaitForAssertion(() => Assert.Equal(TasksTests.Titles(page).OrderBy(t => t), TasksTests.Titles(page)), TasksTests.Wait);
        foreach (var title in titles)
            page.WaitForAssertion(() => page.Find($"input[aria-label='{title}']").Change(true), TasksTests.Wait);
        page.Find(direction switch { "Done" => "#mytasks-done", "Send Back" => "#mytasks-sendback", _ => "#mytasks-reassign" }).Click();
        // Returns only once the dialog body has rows, so callers can read its text at once.
        page.WaitForElement(".modal-body .row", TasksTests.Wait);
        return page;
    }

    private static void Ok(IRenderedComponent<MyTasksPage> page) => page.Find("#workflow-action-ok").Click();

    /// <summary>
    /// Renders one node's history with both the steps tab and the attributes tab turned on.
    /// </summary>
    private IRenderedComponent<WorkflowHistoryAttributes> History(int nodeId) =>
        Render<WorkflowHistoryAttributes>(p => p.Add(c => c.NodeId, nodeId).Add(c => c.ApplyWfHistory, true).Add(c => c.ApplyWfAttributes, true));

    private static string ActiveStep(IRenderedComponent<WorkflowHistoryAttributes> history) =>
        history.Find("#mm-tab-workflow-history .card-body.mm-history-active-no-admin").TextContent;

    /// <summary>Types the values into the shown form (a date picker is only changed) and saves; the address the form goes to next.</summary>
    private string Save<T>(IRenderedComponent<T> form, params (string Id, string Value)[] values) where T : IComponent
    {
        // The tests take an empty style attribute on the fields container as the sign that the
        // form is ready to be filled.
        form.WaitForAssertion(() => Assert.Equal("", form.Find(".mm-method-fields").GetAttribute("style")), TasksTests.Wait);
        foreach (var (id, value) in values)
        {
            // Date pickers get only Change. Other fields get Input and then Change, so bindings on
            // either event receive the value.
            if (!form.Find(id).ClassList.Contains("e-datepicker"))
                form.Find(id).Input(value);
            form.Find(id).Change(value);
        }
        // Save and the confirming Ok are each clicked inside WaitForAssertion, so the click is
        // retried until the button exists; any label starting with Ok counts.
        form.WaitForAssertion(() => form.FindAll("button").First(b => b.TextContent.Trim() == "Save").Click(), TasksTests.Wait);
        form.WaitForAssertion(() => form.FindAll("button").First(b => b.TextContent.Trim().StartsWith("Ok")).Click(), TasksTests.Wait);
        return Services.GetRequiredService<NavigationManager>().Uri;
    }

    [Fact]
    public void ANewItemsHistoryShowsItsEntryIntoItsFirstStep()
    {
        AddAuthorization().SetAuthorized("ada");
        var uri = Save(Render<WFMethodView>(p => p.Add(v => v.MethodOid, 2003)), ("#m2003_SUBMISSION_DATE", "2027-01-15"), ("#m2003_COUNTRIES", "2"));
        // The saved item's id is the last path segment of the address Save returns; an address
        // ending in /5123 would give 5123.
        var history = History(int.Parse(uri.Split('/').Last()));
        history.WaitForAssertion(() => Assert.Contains("Draft", ActiveStep(history)), TasksTests.Wait);
        Assert.Contains("mgarcia", ActiveStep(history));
    }

    [Fact]
    public void TwoSavesOfAFieldBothStayInItsAttributeHistory()
    {
        AddAuthorization().SetAuthorized("ada");
        // Sets the page context to match the identity and XPath that each form below is given.
        Services.GetRequiredService<MMAppState>().CurrentContext = new PageContextInfo { SectionKey = "MYTASKS", Identity = "PRODUCT-5002", XPath = "PRODUCTS/PRODUCT-5002" };
        // A fresh form is rendered for each save, so the second save starts from a newly loaded
        // form.
        IRenderedComponent<MMMethodControlsManager> Form() => Render<MMMethodControlsManager>(p => p.Add(m => m.Oid, 2001).Add(m => m.ContextIdentity, "PRODUCT-5002").Add(m => m.ContextXpath, "PRODUCTS/PRODUCT-5002"));
        Save(Form(), ("#m2001_SHELF_LIFE_YEARS", "4"));
        Save(Form(), ("#m2001_SHELF_LIFE_YEARS", "5"));

        var history = History(5002);
        // Each label reads like Attribute: SHELF_LIFE_YEARS, active value: 5. Splitting on a comma
        // and space and taking part 1 keeps the state and value. The later save must be listed
        // first and active, with the earlier one kept as inactive.
        history.WaitForAssertion(() => Assert.Equal(new[] { "active value: 5", "inactive value: 4" }, history.FindAll("[aria-label^='Attribute: SHELF_LIFE_YEARS,']")
            .Select(c => c.GetAttribute("aria-label")!.Split(", ")[1])), TasksTests.Wait);
    }

    [Fact]
    public void DoneMovesTheTicked_TasksToTheNextStep()
    {
        var page = Open("Done", "Amoxicillin 500 mg capsules", "Amoxicillin registration Mexico");
        var text = page.Find(".modal-body").TextContent;
        Assert.Contains("Amoxicillin 500 mg capsules", text);
        Assert.Contains("Amoxicillin registration Mexico", text);
        Assert.Contains("next step of the process:\u00A0Approval", text);

        page.Find(".modal-body select").Change("0"); // lgomez
        Ok(page);
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")), TasksTests.Wait);
        page.WaitForAssertion(() => Assert.DoesNotContain("Amoxicillin 500 mg capsules", TasksTests.Titles(page)), TasksTests.Wait);

        // Node 101 is the first ticked task; its history shows the step it moved to and the user
        // picked in the dialog.
        var history = History(101);
        history.WaitForAssertion(() => Assert.Contains("Approval", ActiveStep(history)), TasksTests.Wait);
        Assert.Contains("lgomez", ActiveStep(history));
    }

    [Fact]
    public void SendBackRefusesAnEmptyComment()
    {
        var page = Open("Send Back", "Atorvastatin 20 mg tablets");
        Assert.Contains("mgarcia", page.Find(".modal-body").TextContent);
        // Ok with an empty comment is refused with an error, and the dialog stays open for the
        // comment to be typed.
        Ok(page);
        page.WaitForAssertion(() => Assert.Equal("Comment is required", page.Find("#workflow-action-error").TextContent), TasksTests.Wait);

        page.Find(".modal-body textarea").Change("Missing the stability data");
        page.Find(".modal-body textarea").Blur();
        Ok(page);
        page.WaitForAssertion(() => Assert.DoesNotContain("Atorvastatin 20 mg tablets", TasksTests.Titles(page)), TasksTests.Wait);
        // Node 105 was in Review, as the history test in TasksTests shows; sending it back leaves
        // Draft as its current step.
        var history = History(105);
        history.WaitForAssertion(() => Assert.Contains("Draft", ActiveStep(history)), TasksTests.Wait);
    }

    [Fact]
    public void ReassignGivesTheTaskToAnotherUser()
    {
        // Reassign changes only the user: the history afterwards still shows Review, now with the
        // new user.
        var page = Open("Reassign", "Amoxicillin registration Canada");
        Assert.Contains("reassign to the user:", page.Find(".modal-body").TextContent);
        Assert.Contains("jsmith", page.Find(".modal-body").TextContent);
        Ok(page);
        page.WaitForAssertion(() => Assert.DoesNotContain("Amoxicillin registration Canada", TasksTests.Titles(page)), TasksTests.Wait);
        var history = History(113);
        history.WaitForAssertion(() => Assert.Contains("jsmith", ActiveStep(history)), TasksTests.Wait);
        Assert.Contains("Review", ActiveStep(history));
    }

    [Fact]
    public void SendBackGoesToTheUserItNames_AfterTheStepIsChanged()
    {
        // Approval goes back to Review (two users) or Draft (one user): pick Review and a user, then Draft.
        var page = Open("Send Back", "Ibuprofen registration Canada");
        page.Find(".modal-body select").Change("0"); // Review
        // Choosing Review adds a second select for its two users; the wait counts both selects
        // before picking from the second.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".modal-body select").Count), TasksTests.Wait);
        page.FindAll(".modal-body select")[1].Change("1"); // jsmith
        // Draft has a single user, so choosing it removes the user select and names that user in
        // the text.
        page.FindAll(".modal-body select")[0].Change("1"); // Draft
        page.WaitForAssertion(() => Assert.Contains("will be sent to the user:\u00A0mgarcia", page.Find(".modal-body").TextContent), TasksTests.Wait);
        page.Find(".modal-body select").Change("0"); // Review again: its users' box starts empty
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".modal-body select").Count), TasksTests.Wait);
        Ok(page);
        // The Review pick made before the switch is not kept, so Ok is refused until a user is
        // chosen again.
        page.WaitForAssertion(() => Assert.Equal("Select the user", page.Find("#workflow-action-error").TextContent), TasksTests.Wait);
        page.FindAll(".modal-body select")[0].Change("1"); // Draft
        page.WaitForAssertion(() => Assert.Single(page.FindAll(".modal-body select")), TasksTests.Wait);
        page.Find(".modal-body textarea").Change("Start again");
        page.Find(".modal-body textarea").Blur();
        Ok(page);
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")), TasksTests.Wait);

        // Node 115 must end in Draft with Draft's own user, not the user picked under Review.
        var history = History(115);
        history.WaitForAssertion(() => Assert.Contains("Draft", ActiveStep(history)), TasksTests.Wait);
        Assert.Contains("mgarcia", ActiveStep(history));
    }

    [Fact]
    public void TheHistoryTabSearchesAndShowsSystemStepsOnRequest()
    {
        // The search box's term comes from the JS call enterSelectFind, answered here with a user
        // name; the later setup for the same call answers with an empty term instead.
        JSInterop.Setup<string>("enterSelectFind", "mm-tab-workflow-history-search").SetResult("jsmith");
        var history = History(124);
        IReadOnlyList<IElement> Cards() => history.FindAll("#mm-tab-workflow-history .card");
        history.WaitForAssertion(() => Assert.Equal(3, Cards().Count), TasksTests.Wait); // the System row is hidden

        history.Find("#mm-tab-workflow-history-search-button").Click();
        history.WaitForAssertion(() => Assert.Equal(2, Cards().Count), TasksTests.Wait); // jsmith owned Review and routed to Approval

        JSInterop.Setup<string>("enterSelectFind", "mm-tab-workflow-history-search").SetResult("");
        // With the term cleared, ticking the checkbox brings back every row, the System row
        // included and listed last.
        history.Find("#mm-tab-workflow-history input[type=checkbox]").Click();
        history.WaitForAssertion(() => Assert.Equal(4, Cards().Count), TasksTests.Wait);
        Assert.Contains("System", Cards().Last().TextContent);
    }

    [Fact]
    public void TheAttributeHistoryShowsTheSavedValues()
    {
        // Writes two STRENGTH values straight into the API's NodeStore, each by a different user,
        // so the attributes tab has exactly two cards.
        var nodes = Api.Services.GetRequiredService<NodeStore>();
        var node = nodes.Find(104)!;
        nodes.SetAttribute(node, "STRENGTH", "850 mg", "jsmith");
        nodes.SetAttribute(node, "STRENGTH", "1000 mg", "mgarcia");

        // WorkflowHistoryView takes a node object rather than an id; only its Oid is set.
        var view = Render<WorkflowHistoryView>(p => p.Add(c => c.Node, new MNodeDto { Oid = 104 }));
        view.WaitForAssertion(() => Assert.Equal(2, view.FindAll("#mm-tab-workflow-attributes .card").Count), TasksTests.Wait);
        var cards = view.FindAll("#mm-tab-workflow-attributes .card");
        // The newest value comes first and carries the active class.
        Assert.Contains("mm-history-active", cards[0].ClassName);
        Assert.Contains("1000 mg", cards[0].TextContent);
        Assert.Contains("mgarcia", cards[0].TextContent);
    }

    [Fact]
    public void AnotherNodeOnTheSameHistoryShowsItsOwnStepsAndValues()
    {
        var nodes = Api.Services.GetRequiredService<NodeStore>();
        // Node 102 gets a COUNTRY value before rendering, so its attributes tab has a card once
        // the component switches to it.
        nodes.SetAttribute(nodes.Find(102)!, "COUNTRY", "Peru", "jsmith");
        var history = History(103);
        history.WaitForAssertion(() => Assert.Contains("Review", ActiveStep(history)), TasksTests.Wait);

        // Re-renders the same component with a new NodeId; both tabs must follow node 102 instead
        // of keeping node 103's steps.
        history.Render(p => p.Add(c => c.NodeId, 102));
        history.WaitForAssertion(() => Assert.Contains("Draft", ActiveStep(history)), TasksTests.Wait);
        Assert.Contains("Peru", history.Find("#mm-tab-workflow-attributes .card").TextContent);
    }
}
