/*
 * Renders the method form against the in-process API, edits fields, clicks Save and checks what
 * reached the node, read from the API's NodeStore or by reopening the form. A draft is written to
 * localStorage under a key ending in _{oid}_{identity}; RestoreDraft finds that write in the
 * recorded JS calls, makes localStorage.getItem return it and reopens the form to accept the
 * offer. Other tests check the server's validation verdict and a failed save through FailingPath,
 * and saving through the workflow step route. Every wait is retried, since loads and saves
 * complete asynchronously.
 */
using Bunit;
using Metis.WebUI.Shared.Common.Models;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;
using SharedUI.Pages.Methods;
using SharedUI.Shared.Methods.Controls;

namespace SharedUI.Tests;

/// <summary>Saving the method form: the values reach the node, the server's verdict, the local draft.</summary>
public class MethodSaveTests : ProgramTest
{
    /// <summary>
    /// Longer than the form tests' timeout because a save adds a round trip and a result dialog.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    public MethodSaveTests(ApiFactory api) : base(api)
    {
        // Set before any render so every form opens as an authorized user.
        AddAuthorization().SetAuthorized("admin");
    }

    private IRenderedComponent<MMMethodControlsManager> Open(int oid, string identity)
    {
        // Context and parameters name the same node; the XPath here is PRODUCTS/ plus the
        // identity.
        Services.GetRequiredService<MMAppState>().CurrentContext = new PageContextInfo { SectionKey = "MYTASKS", Identity = identity, XPath = "PRODUCTS/" + identity };
        var cut = Render<MMMethodControlsManager>(p => p.Add(m => m.Oid, oid).Add(m => m.ContextIdentity, identity).Add(m => m.ContextXpath, "PRODUCTS/" + identity));
        // Inputs appear once the method has loaded, but the fields may still be hidden until the
        // autosave lookup finishes.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("input")), Wait);
        // The form shows itself (and turns autosave on), or offers a draft, only once its autosave lookup is done.
        cut.WaitForAssertion(() => Assert.True(cut.FindAll(".mm-unsaved-changes").Any() || cut.Find(".mm-method-fields").GetAttribute("style") == ""), Wait);
        return cut;
    }

    /// <summary>Clicks the button once it is there (and wired).</summary>
    private static void Click(IRenderedComponent<MMMethodControlsManager> cut, string text) =>
        cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Trim().StartsWith(text)).Click(), Wait);

    /// <summary>
    /// Input followed by Change mirrors typing then committing, so handlers on both events run.
    /// </summary>
    private static void Type(IRenderedComponent<MMMethodControlsManager> cut, string id, string value)
    {
        cut.Find(id).Input(value);
        cut.Find(id).Change(value);
    }

    /// <summary>Waits for the form's one draft, then opens the method again, as a reload would, and answers Yes to restore it; the reopened form and the draft's key.</summary>
    private (IRenderedComponent<MMMethodControlsManager>, string) RestoreDraft(IRenderedComponent<MMMethodControlsManager> cut, int oid, string identity)
    {
        // Exactly one draft write for this method and node is expected; a second or missing write
        // fails here.
        cut.WaitForAssertion(() => Assert.Single(JSInterop.Invocations["localStorage.setItem"], i => ((string)i.Arguments[0]!).EndsWith($"_{oid}_{identity}")), Wait);
        var draft = JSInterop.Invocations["localStorage.setItem"].Single(i => ((string)i.Arguments[0]!).EndsWith($"_{oid}_{identity}"));
        var key = (string)draft.Arguments[0]!;
        // In loose JS interop mode an unconfigured getItem returns null, meaning no draft, so this
        // setup is what makes the reopened form find the saved text.
        JSInterop.Setup<string>("localStorage.getItem", i => (string?)i.Arguments[0] == key).SetResult((string)draft.Arguments[1]!);
        // Opening again renders a new form, which now sees the draft and offers it; Yes accepts.
        var reopened = Open(oid, identity);
        Click(reopened, "Yes");
        return (reopened, key);
    }

    /// <summary>
    /// Reads the API's own store directly, bypassing the client, to see what a save wrote; the
    /// null-forgiving operator assumes the node exists.
    /// </summary>
    private Api.Node Node(string identity) => Api.Services.GetRequiredService<Api.NodeStore>().FindByIdentity(identity)!;

    [Fact]
    public void ASaveStoresTheTypedValuesAndTheReopenedMethodShowsThem()
    {
        var cut = Open(2001, "PRODUCT-5002");
        cut.WaitForAssertion(() => Assert.Equal("3", cut.Find("#m2001_SHELF_LIFE_YEARS").GetAttribute("value")), Wait);

        // Shelf life goes from 3 to 5 years, the box is toggled by an input event and the expiry
        // date is changed.
        Type(cut, "#m2001_SHELF_LIFE_YEARS", "5");
        cut.Find("#m2001_RX_ONLY").Input();
        cut.Find("#m2001_EXPIRY_DATE").Change("2029-01-31");
        Click(cut, "Save");

        // A successful save reports in the loading dialog with the node's name, and Ok closes it.
        cut.WaitForAssertion(() => Assert.Contains("The values of Losartan 50 mg tablets were saved.", cut.Find("#mm-method-loading-modal").TextContent), Wait);
        Click(cut, "Ok");
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("#mm-method-loading-modal")), Wait);

        var reopened = Open(2001, "PRODUCT-5002");
        reopened.WaitForAssertion(() => Assert.Equal("5", reopened.Find("#m2001_SHELF_LIFE_YEARS").GetAttribute("value")), Wait);
        // The months field is derived from the years: 5 times 12 gives 60.
        Assert.Equal("60", reopened.Find("#m2001_SHELF_LIFE_MONTHS").GetAttribute("value"));
        Assert.Equal("2029-01-31", reopened.Find("#m2001_EXPIRY_DATE").GetAttribute("value"));
        // The toggled box reopens unticked and the untouched percentage keeps 40.
        Assert.Null(reopened.Find("#m2001_RX_ONLY").GetAttribute("checked"));
        Assert.Equal("40", reopened.Find("#m2001_ACTIVE_PCT").GetAttribute("value"));
    }

    [Fact]
    public void AValueThatBreaksTheServersRuleComesBackAsValidationAndNothingIsStored()
    {
        var cut = Open(2001, "PRODUCT-5002");
        cut.WaitForAssertion(() => Assert.Equal("40", cut.Find("#m2001_ACTIVE_PCT").GetAttribute("value")), Wait);

        // 95 passes the form's own checks but breaks the server's 90 % ceiling.
        cut.Find("#m2001_ACTIVE_PCT").Change("95");
        Click(cut, "Save");

        // The refusal shows as a warning in the dialog, and Back returns to the form with the
        // typed 95 still in place.
        cut.WaitForAssertion(() => Assert.Contains("The active ingredient cannot exceed 90 %.", cut.Find("#mm-method-loading-modal .alert-warning").TextContent), Wait);
        Click(cut, "Back");
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("#mm-method-loading-modal")), Wait);
        Assert.Equal("95", cut.Find("#m2001_ACTIVE_PCT").GetAttribute("value"));

        // Reopening shows the stored 40, so the refused value was not written.
        var reopened = Open(2001, "PRODUCT-5002");
        reopened.WaitForAssertion(() => Assert.Equal("40", reopened.Find("#m2001_ACTIVE_PCT").GetAttribute("value")), Wait);
    }

    [Fact]
    public void ValuesTypedAndNotSavedAreOfferedAgainRestoredAndClearedBySaving()
    {
        var cut = Open(2090, "REG_PROCESS");
        // The fields show (and drafts start) once no earlier draft was found.
        cut.WaitForAssertion(() => Assert.DoesNotContain("display:none", cut.Find(".mm-method-fields").GetAttribute("style")), Wait);
        Assert.Equal("4", cut.Find("#m2090_CYCLE_WEEKS").GetAttribute("value"));
        // Typing 8 writes the one draft RestoreDraft then finds.
        Type(cut, "#m2090_CYCLE_WEEKS", "8");
        var (reopened, key) = RestoreDraft(cut, 2090, "REG_PROCESS");

        // The restored value shows with two decimals, formatted as the number field formats it.
        reopened.WaitForAssertion(() => Assert.Equal("8.00", reopened.Find("#m2090_CYCLE_WEEKS").GetAttribute("value")), Wait);
        // A successful save removes the draft under the same key, so it is not offered again.
        Click(reopened, "Save");
        reopened.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations["localStorage.removeItem"], i => (string?)i.Arguments[0] == key), Wait);
    }

    [Fact]
    public void ASavedPercentageReopensAsTheNumberTyped()
    {
        var cut = Open(2090, "REG_PROCESS");
        cut.WaitForAssertion(() => Assert.Equal("25", cut.Find("#m2090_PROGRESS").GetAttribute("value")), Wait);

        // The field shows 57 for a stored 0.57: the save divides by 100 and the reopened form
        // multiplies back, showing 57 in the input and "57 %" in the readonly twin.
        cut.Find("#m2090_PROGRESS").Change("57");
        Click(cut, "Save");
        cut.WaitForAssertion(() => Assert.Contains("were saved", cut.Find("#mm-method-loading-modal").TextContent), Wait);
        Assert.Equal("0.57", Node("REG_PROCESS").Attributes["PROGRESS"]);

        var reopened = Open(2090, "REG_PROCESS");
        reopened.WaitForAssertion(() => Assert.Equal("57", reopened.Find("#m2090_PROGRESS").GetAttribute("value")), Wait);
        Assert.Contains("57 %", reopened.Find("#m2090_PROGRESS-m-readonly").TextContent);
    }

    [Fact]
    public void ARestoredDraftShowsItsUntickedBoxAndSavesFalse()
    {
        var cut = Open(2090, "REG_PROCESS");
        // The box starts ticked, and the input event unticks it, so the draft holds it unticked.
        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("#m2090_REVIEW_DONE").GetAttribute("checked")), Wait);
        cut.Find("#m2090_REVIEW_DONE").Input();
        var (reopened, _) = RestoreDraft(cut, 2090, "REG_PROCESS");
        // After restoring, the form asks the page script to fire a change on the box; the test
        // waits for that request.
        reopened.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations["mmJs.dotNetHelper.trigger"], i => (string?)i.Arguments[0] == "#m2090_REVIEW_DONE"), Wait);
        // The change that the page script fires reaches the box while it still shows the stored tick.
        reopened.Find("#m2090_REVIEW_DONE").Change(true);

        // Although the change event carries true, the box must stay unticked as the draft says,
        // and the save must store false.
        reopened.WaitForAssertion(() => Assert.Null(reopened.Find("#m2090_REVIEW_DONE").GetAttribute("checked")), Wait);
        Click(reopened, "Save");
        reopened.WaitForAssertion(() => Assert.Equal("false", Node("REG_PROCESS").Attributes["REVIEW_DONE"]), Wait);
    }

    [Fact]
    public void ASaveThatTheServerRefusesClosesTheSavingDialogAndOffersSaveAgain()
    {
        // Installed before Open so the form's HTTP client goes through the failing handler; the
        // first save request gets a server error.
        var failing = FailingPath.Use(this, Api, "/api/method/save");
        var cut = Open(2001, "PRODUCT-5002");

        Click(cut, "Save");

        // Failing turns false only once the save request has reached the handler.
        cut.WaitForAssertion(() => Assert.False(failing.Failing), Wait);
        // After the refusal the saving dialog is gone and the buttons are visible, so Save can be
        // clicked again.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("#mm-method-loading-modal")), Wait);
        Assert.DoesNotContain("d-none", cut.Find(".mm-method-buttons").ClassName);
    }

    [Fact]
    public void ARestoredDraftOfAnEmptiedDateEmptiesTheFieldAndChecksIt()
    {
        var cut = Open(2090, "REG_PROCESS");
        cut.WaitForAssertion(() => Assert.Equal("2026-06-30", cut.Find("#m2090_REVIEW_DUE").GetAttribute("value")), Wait);
        // Emptying the date writes a draft in which it is empty.
        cut.Find("#m2090_REVIEW_DUE").Change("");
        var (reopened, _) = RestoreDraft(cut, 2090, "REG_PROCESS");

        // Restoring the emptied date must run the field's checks, so the required message shows
        // with the field empty.
        reopened.WaitForAssertion(() => Assert.Contains("required", reopened.Find("[id='Review due date-error']").TextContent), Wait);
        Assert.Equal("", reopened.Find("#m2090_REVIEW_DUE").GetAttribute("value"));
    }

    [Fact]
    public void ASaveUnderAStepRouteWritesToTheStepsNode()
    {
        // Renders the route with a workflow, a step and the method, waits until the fields show,
        // and returns the inner form.
        IRenderedComponent<MMMethodControlsManager> Step()
        {
            var page = Render<WFMethodView>(p => p.Add(v => v.WFKey, "REG_PROCESS").Add(v => v.WFStepKey, "REVIEW").Add(v => v.MethodOid, 2090));
            page.WaitForAssertion(() => Assert.Equal("", page.Find(".mm-method-fields").GetAttribute("style")), Wait);
            return page.FindComponent<MMMethodControlsManager>();
        }
        // The node count before saving, for checking that no node is created.
        var count = Api.Services.GetRequiredService<Api.NodeStore>().Nodes.Count;
        var cut = Step();

        cut.Find("#m2090_REVIEW_DUE").Change("2027-02-01");
        Type(cut, "#m2090_CYCLE_WEEKS", "6");
        Click(cut, "Save");

        // The message names the step, so the save went to the step's node, not the workflow's.
        cut.WaitForAssertion(() => Assert.Contains("The values of Review were saved.", cut.Find("#mm-method-loading-modal").TextContent), Wait);
        // An unchanged count shows the save updated the existing step node rather than adding one.
        Assert.Equal(count, Api.Services.GetRequiredService<Api.NodeStore>().Nodes.Count);
        // Reopening through the same route shows the saved week count and date.
        var reopened = Step();
        reopened.WaitForAssertion(() => Assert.Equal("6", reopened.Find("#m2090_CYCLE_WEEKS").GetAttribute("value")), Wait);
        Assert.Equal("2027-02-01", reopened.Find("#m2090_REVIEW_DUE").GetAttribute("value"));
    }
}
