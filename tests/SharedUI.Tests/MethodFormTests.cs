/*
 * Renders the method form against the in-process API and drives its fields with bUnit events. The
 * form is reached in two ways: directly as MMMethodControlsManager, after setting MMAppState's
 * current context to the same node, or through the WFMethodView route, which resolves the node
 * from its own parameters. Each field renders as an input with id m{oid}_{FIELD} plus a readonly
 * twin whose id ends in -m-readonly, and visibility is switched with the d-none class. Loading is
 * asynchronous, so every check is retried with WaitForAssertion. Drafts and page-script calls are
 * observed through the recorded JS interop invocations.
 */
using AngleSharp.Dom;
using Bunit;
using Metis.WebUI.Shared.Common.Models;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;
using SharedUI.Pages.Methods;
using SharedUI.Shared.Methods.Controls;

namespace SharedUI.Tests;

/// <summary>The method form: its fields, their values for the context node, their checks and cascades.</summary>
public class MethodFormTests : ProgramTest
{
    /// <summary>
    /// Upper bound for each retried assertion: method definitions and node values arrive over HTTP
    /// after the first render, so checks poll until they pass or this elapses.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    public MethodFormTests(ApiFactory api) : base(api)
    {
        // Authorization is registered in the constructor so that it is in place before any test
        // renders a form.
        AddAuthorization().SetAuthorized("admin");
    }

    /// <summary>The form as a node's page hosts it, in that node's context.</summary>
    private IRenderedComponent<MMMethodControlsManager> Open(int oid, string identity, string mode = "editable")
    {
        // The state's context and the parameters below name the same node, so the form and the
        // shared state agree; the XPath is WORKFLOW/ plus the identity, e.g. REG_PROCESS gives
        // WORKFLOW/REG_PROCESS.
        Services.GetRequiredService<MMAppState>().CurrentContext = new PageContextInfo { SectionKey = "MYTASKS", Identity = identity, XPath = "WORKFLOW/" + identity };
        var cut = Render<MMMethodControlsManager>(p => p.Add(m => m.Oid, oid).Add(m => m.ContextIdentity, identity)
            .Add(m => m.ContextXpath, "WORKFLOW/" + identity).Add(m => m.Mode, mode));
        // Returns only after a heading has rendered, which gives the method time to load; callers
        // still wait for the specific values they check.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("h1")), Wait);
        return cut;
    }

    /// <summary>
    /// Matches the trimmed text exactly, so "Edit" never picks "Cancel Edit"; First throws if no
    /// such button has rendered yet.
    /// </summary>
    private static IElement Button(IRenderedComponent<MMMethodControlsManager> cut, string text) =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text);

    [Fact]
    public void AMethodOpensReadOnlyWithTheNodesValuesAndEditMakesItsFieldsEditable()
    {
        var cut = Open(2090, "REG_PROCESS", "readonly");

        // Readonly twins show formatted values: the boolean as Yes and the percentage with a " %"
        // suffix, while the editable input stays hidden under a d-none ancestor.
        cut.WaitForAssertion(() => Assert.Contains("2026-06-30", cut.Find("#m2090_REVIEW_DUE-m-readonly").TextContent), Wait);
        Assert.Contains("Yes", cut.Find("#m2090_REVIEW_DONE-m-readonly").TextContent);
        Assert.Contains("4", cut.Find("#m2090_CYCLE_WEEKS-m-readonly").TextContent);
        Assert.Contains("25 %", cut.Find("#m2090_PROGRESS-m-readonly").TextContent);
        Assert.NotNull(cut.Find("#m2090_CYCLE_WEEKS").Closest(".d-none"));

        // Edit swaps the two: the readonly twin gains d-none, the input's ancestors lose it, the
        // input keeps the node's value and a Save button appears.
        Button(cut, "Edit").Click();

        cut.WaitForAssertion(() => Assert.Contains("d-none", cut.Find("#m2090_CYCLE_WEEKS-m-readonly").ClassName), Wait);
        Assert.Null(cut.Find("#m2090_CYCLE_WEEKS").Closest(".d-none"));
        Assert.Equal("4", cut.Find("#m2090_CYCLE_WEEKS").GetAttribute("value"));
        Assert.Contains(cut.FindAll("button"), b => b.TextContent.Trim() == "Save");

        // Cancel Edit followed by Edit again proves the toggle works repeatedly in both
        // directions.
        Button(cut, "Cancel Edit").Click();
        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("#m2090_CYCLE_WEEKS").Closest(".d-none")), Wait);
        Button(cut, "Edit").Click();
        cut.WaitForAssertion(() => Assert.Null(cut.Find("#m2090_CYCLE_WEEKS").Closest(".d-none")), Wait);
    }

    [Fact]
    public void TheWorkflowRouteOpensTheFormOnTheWorkflowsNodeAndNewOpensItEmpty()
    {
        // No context is set here: the WFKey parameter alone must bring the workflow node's values
        // into the fields.
        var wf = Render<WFMethodView>(p => p.Add(v => v.WFKey, "REG_PROCESS").Add(v => v.MethodOid, 2090));
        wf.WaitForAssertion(() => Assert.Equal("Review timelines", wf.Find("h1").TextContent), Wait);
        wf.WaitForAssertion(() => Assert.Equal("2026-06-30", wf.Find("#m2090_REVIEW_DUE").GetAttribute("value")), Wait);

        // Without WFKey the route opens the method for a new node, so the date is empty, and a
        // section renders as an accordion headed by its title.
        var created = Render<WFMethodView>(p => p.Add(v => v.MethodOid, 2001));
        created.WaitForAssertion(() => Assert.Equal("New product", created.Find("h1").TextContent), Wait);
        Assert.Equal("", created.Find("#m2001_APPROVAL_DATE").GetAttribute("value"));
        Assert.Equal("Shelf life and composition", created.Find("#accordion-button-id-STOCK").TextContent);
    }

    [Fact]
    public void TheWorkflowRouteReachedFromAnotherPageOpensTheFormOnTheWorkflowsNode()
    {
        // The page before (home) left its own context current.
        Services.GetRequiredService<MMAppState>().CurrentContext = new PageContextInfo { SectionKey = "HOME", XPath = "SYSTEM_ROOT" };
        // The stale HOME context points at SYSTEM_ROOT, yet the route's WFKey must decide the
        // node, so the workflow's date still appears.
        var wf = Render<WFMethodView>(p => p.Add(v => v.WFKey, "REG_PROCESS").Add(v => v.MethodOid, 2090));
        wf.WaitForAssertion(() => Assert.Equal("2026-06-30", wf.Find("#m2090_REVIEW_DUE").GetAttribute("value")), Wait);
    }

    [Fact]
    public void AnEmptyRequiredFieldAndANumberOutOfRangeShowTheirMessagesAndTheSummary()
    {
        var cut = Open(2090, "REG_PROCESS");
        cut.WaitForAssertion(() => cut.Find("#m2090_REVIEW_DUE"), Wait);

        // Emptying the required date and entering 60, above the 1 to 52 range, raises one message
        // each; the number gets Input then Change, as typing and leaving the field would.
        cut.Find("#m2090_REVIEW_DUE").Change("");
        cut.Find("#m2090_CYCLE_WEEKS").Input("60");
        cut.Find("#m2090_CYCLE_WEEKS").Change("60");

        // An attribute selector is needed because the error ids are the field labels, whose spaces
        // and parentheses a #id selector cannot hold.
        cut.WaitForAssertion(() => Assert.Contains("required", cut.Find("[id='Review due date-error']").TextContent), Wait);
        Assert.Contains("between 1 and 52", cut.Find("[id='Review cycle (weeks)-error']").TextContent);

        // Save with invalid fields reveals the error message box and the summary instead of
        // saving.
        Button(cut, "Save").Click();

        cut.WaitForAssertion(() => Assert.DoesNotContain("d-none", cut.Find(".mm-messagebox-error").ClassName), Wait);
        // Only visible summary items count; each links to its field's input id, listed in form
        // order, with the label prefixed to the message.
        var summary = cut.FindAll(".mm-summary-error-item:not(.d-none) a");
        Assert.Equal(new[] { "#m2090_REVIEW_DUE", "#m2090_CYCLE_WEEKS" }, summary.Select(a => a.GetAttribute("href")));
        Assert.Contains("Review cycle (weeks): The value must be between 1 and 52.", summary[1].TextContent);
    }

    [Fact]
    public void AFieldThatObservesAnotherFollowsItsValue()
    {
        var cut = Open(2090, "REG_PROCESS");
        // The follower starts at 28, the source's 4 weeks times 7.
        cut.WaitForAssertion(() => Assert.Equal("28", cut.Find("#m2090_CYCLE_DAYS").GetAttribute("value")), Wait);

        // Typed in its formatted form, as the field shows it.
        cut.Find("#m2090_CYCLE_WEEKS").Input("6.00");
        cut.Find("#m2090_CYCLE_WEEKS").Change("6.00");

        // 6.00 weeks times 7 gives 42, written back with two decimals, unlike the initial 28.
        cut.WaitForAssertion(() => Assert.Equal("42.00", cut.Find("#m2090_CYCLE_DAYS").GetAttribute("value")), Wait);
    }

    [Fact]
    public void EmptyingAFieldThatAnotherFollowsLeavesTheFollowerEmpty()
    {
        var cut = Open(2090, "REG_PROCESS");
        cut.WaitForAssertion(() => Assert.Equal("28", cut.Find("#m2090_CYCLE_DAYS").GetAttribute("value")), Wait);

        // Counts requests to the page script to fire a change on the follower; the first argument
        // is the follower's selector.
        int Triggers() => JSInterop.Invocations["mmJs.dotNetHelper.trigger"].Count(i => (string?)i.Arguments[0] == "#m2090_CYCLE_DAYS");
        var before = Triggers();
        cut.Find("#m2090_CYCLE_WEEKS").Input("");
        cut.Find("#m2090_CYCLE_WEEKS").Change("");
        // Emptying the source must ask the script to notify the follower; the count rising past
        // its earlier value proves the request was made.
        cut.WaitForAssertion(() => Assert.True(Triggers() > before), Wait);
        // The change that the page script then fires on the follower, as the browser delivers it.
        cut.Find("#m2090_CYCLE_DAYS").Change("");

        // The follower ends empty rather than keeping its old 28 or getting a computed zero.
        cut.WaitForAssertion(() => Assert.Equal("", cut.Find("#m2090_CYCLE_DAYS").GetAttribute("value")), Wait);
    }

    [Fact]
    public void TwoFormsThatLoadAnotherMethodAtTheSameTimeBothShowIt()
    {
        // Two forms share one context with different methods, and each waits until its fields'
        // style attribute is empty, i.e. the fields are shown.
        var first = Open(2090, "REG_PROCESS");
        var second = Open(2091, "REG_PROCESS");
        foreach (var form in new[] { first, second })
            form.WaitForAssertion(() => Assert.Equal("", form.Find(".mm-method-fields").GetAttribute("style")), Wait);

        // Both are re-rendered with swapped methods before either finishes loading, and each must
        // end on its own method's values rather than the other's.
        first.Render(p => p.Add(m => m.Oid, 2001).Add(m => m.ContextIdentity, "PRODUCT-5002").Add(m => m.ContextXpath, "PRODUCTS/PRODUCT-5002"));
        second.Render(p => p.Add(m => m.Oid, 2090));

        first.WaitForAssertion(() => Assert.Equal("3", first.Find("#m2001_SHELF_LIFE_YEARS").GetAttribute("value")), Wait);
        second.WaitForAssertion(() => Assert.Equal("4", second.Find("#m2090_CYCLE_WEEKS").GetAttribute("value")), Wait);
    }

    [Fact]
    public void AFormGivenAnotherMethodAndContextKeepsItsDraftUnderTheNewContext()
    {
        var cut = Open(2090, "REG_PROCESS");
        cut.WaitForAssertion(() => Assert.Equal("", cut.Find(".mm-method-fields").GetAttribute("style")), Wait);

        // The method and context change together, so the draft key must follow both new
        // parameters.
        cut.Render(p => p.Add(m => m.Oid, 2091).Add(m => m.ContextIdentity, "PRODUCT-5002").Add(m => m.ContextXpath, "PRODUCTS/PRODUCT-5002"));
        cut.WaitForAssertion(() => Assert.Equal("", cut.Find(".mm-method-fields").GetAttribute("style")), Wait);
        // An input event on the field marks the form changed, which writes a draft keyed by method
        // and context.
        cut.Find("#m2091_PASSED").Input();

        // The key ends with the new oid and identity, not with the 2090 and REG_PROCESS the form
        // opened with.
        cut.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations["localStorage.setItem"], i => ((string)i.Arguments[0]!).EndsWith("_2091_PRODUCT-5002")), Wait);
    }

    [Fact]
    public void ANumberTypedWithTwoDecimalsIsNotNotifiedAgainWhenTheFieldLosesFocus()
    {
        var cut = Open(2090, "REG_PROCESS");
        cut.WaitForAssertion(() => Assert.Equal("", cut.Find(".mm-method-fields").GetAttribute("style")), Wait);
        // Each handled change of the field writes the form's draft.
        int Handled() => JSInterop.Invocations["localStorage.setItem"].Count(i => ((string)i.Arguments[0]!).EndsWith("_2090_REG_PROCESS"));

        // Entering 6.25 is one handled change, hence one draft write.
        cut.Find("#m2090_CYCLE_WEEKS").Input("6.25");
        cut.Find("#m2090_CYCLE_WEEKS").Change("6.25");
        cut.WaitForAssertion(() => Assert.Equal(1, Handled()), Wait);
        // Blur formats the value, but 6.25 already has two decimals, so the text is unchanged and
        // no second change may be handled.
        cut.Find("#m2090_CYCLE_WEEKS").Blur();

        Assert.Equal("6.25", cut.Find("#m2090_CYCLE_WEEKS").GetAttribute("value"));
        // 6.25 weeks times 7 gives 43.75 days.
        cut.WaitForAssertion(() => Assert.Equal("43.75", cut.Find("#m2090_CYCLE_DAYS").GetAttribute("value")), Wait);
        Assert.Equal(1, Handled());
    }

    [Fact]
    public void APercentageWithADefaultFractionOpensInPercent()
    {
        // A new node takes the method's default percentage, held as a fraction and shown
        // multiplied by 100 in both the input and the readonly twin.
        var created = Render<WFMethodView>(p => p.Add(v => v.MethodOid, 2006));

        created.WaitForAssertion(() => Assert.Equal("5", created.Find("#m2006_SALES_GROWTH").GetAttribute("value")), Wait);
        Assert.Contains("5 %", created.Find("#m2006_SALES_GROWTH-m-readonly").TextContent);
    }

    /// <summary>
    /// Each row lists the field ids that register with the page script through mmJs.addControl.
    /// </summary>
    [Theory]
    [InlineData(2090, "m2090_REVIEW_DONE m2090_REVIEW_DUE m2090_CYCLE_WEEKS m2090_PROGRESS")]
    [InlineData(6001, "m6001_DOCUMENTS")]
    [InlineData(6002, "m6002_ATC_TREE")]
    public void LeavingTheFormReleasesTheReferencesItsFieldsGaveThePageScript(int method, string fields)
    {
        var cut = Open(method, "REG_PROCESS");
        var ids = fields.Split(' ');
        // addControl's second argument is the field id and its first the .NET reference handed to
        // the script.
        cut.WaitForAssertion(() => Assert.All(ids, id => Assert.Contains(JSInterop.Invocations["mmJs.addControl"], i => (string?)i.Arguments[1] == id)), Wait);
        // dynamic lets the test read Value without naming the reference's generic type.
        var references = JSInterop.Invocations["mmJs.addControl"].Where(i => ids.Contains((string?)i.Arguments[1])).Select(i => (dynamic)i.Arguments[0]!).ToList();

        // Disposing every rendered component is what leaving the form does.
        DisposeComponentsAsync().GetAwaiter().GetResult();

        // Each reference's Value must throw ObjectDisposedException, showing that the form
        // disposed it.
        Assert.All(references, r => Assert.Throws<ObjectDisposedException>(() => (object)r.Value));
    }

    [Fact]
    public void AFieldOfAnUnknownTypeShowsTheNotImplementedControl()
    {
        // An empty identity still renders the method, and a field of type Signature gets the
        // placeholder control while the other fields render normally.
        var cut = Open(2091, "");

        cut.WaitForAssertion(() => Assert.Contains("\"Signature\" is not implemented", cut.Find("#m2091_INSPECTOR_SIGNATURE").TextContent), Wait);
        Assert.NotNull(cut.Find("#m2091_PASSED"));
    }
}
