/*
 * Renders MainLayout and nearby controls, and checks what the frame shows: header, sidebar and
 * footer around the page for a signed-in user, and only the page body for a signed-out one. It
 * also covers the idle warning, the timed sign-out, the language menu, the debug checkbox and a
 * read-only field. Settings such as session timings or a JS result are set before RenderFrame,
 * because bUnit builds its service provider on the first render or lookup and then refuses new
 * registrations.
 */
using Bunit;
using Bunit.TestDoubles;
using Metis.Domain.Common.Controls;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Shared;
using SharedUI.Shared.Common;
using SharedUI.Shared.LeftSideMenu;
using SharedUI.Shared.Localization;
using System.Globalization;

namespace SharedUI.Tests;

/// <summary>The frame (MainLayout) with the program's sign-in, session worker and the API stand-in.</summary>
public class ShellTests : ProgramTest
{
    public ShellTests(ApiFactory api) : base(api)
    {
        // The program's own authorization over the sign-in stand-in, in place of bUnit's placeholder.
        Services.AddSingleton<IAuthorizationService, DefaultAuthorizationService>();
        // The New button is the home page's job, with its own tests.
        ComponentFactories.AddStub<NewActions>();
    }

    /// <summary>
    /// Wraps MainLayout in CascadingAuthenticationState so the layout can read who is signed in.
    /// Its body is a fixed paragraph with id page, which the tests look for either inside
    /// .content-wrapper or on its own.
    /// </summary>
    private IRenderedComponent<CascadingAuthenticationState> RenderFrame() =>
        Render<CascadingAuthenticationState>(p => p.AddChildContent<MainLayout>(l => l
            .Add(x => x.Body, (RenderFragment)(b => b.AddMarkupContent(0, "<p id=\"page\">The page</p>")))));

    [Fact]
    public void TheFrameShowsTheSignedInUserAndTheSystemAlias()
    {
        var cut = RenderFrame();

        // Only this check waits, because the footer's alias shows up after the first render; the
        // checks after it read the markup as it stands once that text is there.
        cut.WaitForAssertion(() => Assert.Contains("Regulatory Records (stand-in)", cut.Find(".main-footer").TextContent), TimeSpan.FromSeconds(10));
        Assert.Equal("Ada Admin", cut.Find(".mm-user-name").TextContent.Trim());
        Assert.NotNull(cut.Find(".main-header input.mm-navbar-search"));
        Assert.Contains(cut.FindAll(".main-sidebar .nav-sidebar a"), a => a.GetAttribute("href") == "admin/cache");
        Assert.NotNull(cut.Find(".content-wrapper #page"));
    }

    [Fact]
    public void AVisitorNotSignedInGetsTheBareBody()
    {
        // Answers the JS call standIns.signedOut with true, so this render has no signed-in user
        // and the layout has only the body to show.
        JSInterop.Setup<bool>("standIns.signedOut").SetResult(true);

        var cut = RenderFrame();

        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("#page")));
        Assert.Empty(cut.FindAll(".main-header"));
        Assert.Empty(cut.FindAll(".main-sidebar"));
        Assert.Empty(cut.FindAll(".main-footer"));
    }

    /// <summary>
    /// Registers an in-memory IConfiguration with two idle times in seconds: the first for the
    /// warning, the second for the end of the session.
    /// </summary>
    private void SessionTimes(string warning, string end) =>
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Session:IdleWarningSeconds"] = warning,
            ["Session:IdleEndSeconds"] = end,
        }).Build());

    [Fact]
    public void TheIdleWarningOpensAndExtendSessionClosesIt()
    {
        // Three seconds to the warning and 120 to the end leave room to see the countdown and
        // dismiss it long before any sign-out.
        SessionTimes("3", "120");

        var cut = RenderFrame();

        cut.WaitForAssertion(() => Assert.Contains("Extend or close your session", cut.Markup), TimeSpan.FromSeconds(10));
        Assert.NotNull(cut.Find("#mm-expired-modal-open"));
        // The countdown shows the time left, from its first tick.
        cut.WaitForAssertion(() => Assert.Matches(@"0[01]:\d\d Minutes to close the session", cut.Find("#mm-expired-modal .modal-body").TextContent), TimeSpan.FromSeconds(5));

        cut.FindAll("#mm-expired-modal button").Single(b => b.TextContent == "Extend session").Click();

        cut.WaitForAssertion(() => Assert.DoesNotContain("Extend or close your session", cut.Markup), TimeSpan.FromSeconds(2));
    }

    [Fact]
    public void ChoosingALanguageKeepsItAndReloadsUnlessItIsTheCurrentOne()
    {
        var before = CultureInfo.CurrentUICulture;
        // Pins the UI culture to en-CA, which the test expects to be the first menu entry; the
        // finally block restores the earlier culture for later code on this thread.
        CultureInfo.CurrentUICulture = new CultureInfo("en-CA");
        try
        {
            // The predicate accepts any arguments, so each cultura.set call is recorded in
            // Invocations whatever culture it carries.
            var kept = JSInterop.SetupVoid("cultura.set", _ => true);
            kept.SetVoidResult();
            var navigation = Services.GetRequiredService<BunitNavigationManager>();
            var cut = Render<SelectCulture>();

            cut.FindAll(".dropdown-menu button")[0].Click();
            Assert.Empty(kept.Invocations);
            Assert.Empty(navigation.History);

            // The second entry, es-MX, differs from the current culture. It is stored through JS
            // exactly once, and the navigation asks for ForceLoad, a full page reload.
            cut.FindAll(".dropdown-menu button")[1].Click();
            Assert.Equal("es-MX", kept.Invocations.Single().Arguments[0]);
            Assert.True(navigation.History.Single().Options.ForceLoad);
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
    }

    [Fact]
    public void AtTheEndOfAnIdleSessionTheUserIsSignedOutComingBackToThePage()
    {
        // One second to the warning and two to the end let the sign-out happen well inside the
        // ten-second wait; the address is set next so the sign-out can carry it as its return URL.
        SessionTimes("1", "2");
        var navigation = Services.GetRequiredService<BunitNavigationManager>();
        navigation.NavigateTo("explorer/types");

        var cut = RenderFrame();

        cut.WaitForState(() => navigation.History.Any(h => h.Uri == "authentication/logout"), TimeSpan.FromSeconds(10));
        var state = navigation.History.First(h => h.Uri == "authentication/logout").Options.HistoryEntryState;
        // HistoryEntryState is a JSON string, so the returnUrl property, with its leading slash,
        // is matched as text.
        Assert.Contains("\"returnUrl\":\"/explorer/types\"", state);
    }

    [Fact]
    public void TheAdminsDebugCheckboxTurnsDebugModeOnAndOff()
    {
        var cut = RenderFrame();
        var state = Services.GetRequiredService<SharedUI.Helpers.MMAppState>();

        // The checkbox shows only after the footer loads, so it is awaited first. Each click then
        // flips IsDebugMode on the MMAppState resolved above.
        cut.WaitForAssertion(() => cut.Find(".main-footer input[type=checkbox]"), TimeSpan.FromSeconds(10));
        cut.Find(".main-footer input[type=checkbox]").Click();
        cut.WaitForAssertion(() => Assert.True(state.IsDebugMode), TimeSpan.FromSeconds(10));
        cut.Find(".main-footer input[type=checkbox]").Click();
        cut.WaitForAssertion(() => Assert.False(state.IsDebugMode), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void AReadOnlyFieldShowsItsNameAsTextAndAValueOfATypeWithoutAViewOfItsOwnAsText()
    {
        // The display name holds angle brackets, so equality with TextContent shows it is written
        // as text rather than parsed as markup.
        var control = new NumericControl { Type = "Numeric", DataType = "DECIMAL", DisplayName = "Concentration <mg/mL>", ValueString = "12.5", ClientId = "CONCENTRATION" };

        var cut = Render<AttributeManagement>(p => p.Add(a => a.Control, control));

        Assert.Equal("Concentration <mg/mL>", cut.Find(".attribute-name").TextContent);
        Assert.Equal("12.5", cut.Find(".attribute-content").TextContent);
    }
}
