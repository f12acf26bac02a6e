/*
 * Drives method wizard 7001 through its controls, step by step, and checks the step list, the
 * current step, the Previous button and the wizard state the API stores. Open navigates, renders
 * and waits for the first field of the step the test expects, so each caller names where the
 * wizard should land. SaveAndGo clicks Next or Finish and keeps confirming the saving dialog until
 * the next step's check passes. ProductType fills the first step and can tick the device box. The
 * final test reads nodes and attributes straight from the API client to check what Finish created.
 */
using System.Net;
using System.Net.Http.Json;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Metis.WebUI.Shared.Nodes;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Shared.Wizard;

namespace SharedUI.Tests;

/// <summary>
/// The method wizard of the seed (7001): Product type, Active substance (hidden for a medical
/// device), Approval, Confirm. Each test has an API of its own, so no wizard state leaks between them.
/// </summary>
public class WizardTests : ProgramTest
{
    /// <summary>
    /// Upper bound for each wait here; a wait returns as soon as its assertion holds.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    public WizardTests() : base(new ApiFactory())
    {
        AddAuthorization().SetAuthorized("admin");
    }

    /// <summary>Opens the wizard at the root, or on the item of this identity (the identity route).</summary>
    private IRenderedComponent<MethodWizard> Open(string firstField, string? identity = null)
    {
        // The identity route puts the item before the wizard path: PRODUCT-101 gives
        // mytasks/PRODUCT-101/wizard/7001.
        Services.GetRequiredService<NavigationManager>().NavigateTo(identity == null ? "wizard/7001" : $"mytasks/{identity}/wizard/7001");
        var cut = Render<MethodWizard>(p => p.Add(w => w.MethodOid, 7001).Add(w => w.ContextIdentity, identity));
        cut.WaitForAssertion(() => cut.Find(firstField), Wait);
        return cut;
    }

    /// <summary>
    /// Step keys in list order, read from data-key; a hidden step has no entry here.
    /// </summary>
    private static string[] Steps(IRenderedComponent<MethodWizard> cut) =>
        cut.FindAll("#wizardSteps li").Select(li => li.GetAttribute("data-key")!).ToArray();

    private static string Current(IRenderedComponent<MethodWizard> cut) =>
        cut.Find("#wizardSteps li.active").GetAttribute("data-key")!;

    private static IElement Button(IRenderedComponent<MethodWizard> cut, string text) =>
        cut.FindAll("#containerMethodControlsManager button").First(b => b.TextContent.Trim() == text);

    /// <summary>Saves the step with Next (or Finish), confirms the saving dialog, and waits for the step it leads to.</summary>
    private static void SaveAndGo(IRenderedComponent<MethodWizard> cut, Action arrived, string button = "Next")
    {
        Button(cut, button).Click();
        cut.WaitForAssertion(() =>
        {
            // The saving dialog's Ok may not be shown yet, or may already be gone, so it is
            // clicked only when found; the block repeats until arrived passes.
            cut.FindAll("#mm-method-loading-modal button").FirstOrDefault(b => b.TextContent.Trim().StartsWith("Ok"))?.Click();
            arrived();
        }, Wait);
    }

    private static void Fill(IRenderedComponent<MethodWizard> cut, string id, string value)
    {
        // Input and then Change, so bindings on either event receive the value.
        cut.Find(id).Input(value);
        cut.Find(id).Change(value);
    }

    private void ProductType(IRenderedComponent<MethodWizard> cut, bool device)
    {
        // Ticking the device box hides the Active substance step, so the save lands on Approval
        // instead.
        if (device)
            cut.Find("#m7002_IS_DEVICE").Input(true);
        Fill(cut, "#m7002_PACK_SIZE", "12");
        // The field awaited depends on the branch: the approval date of 7004 for a device, the
        // active percentage of 7003 otherwise.
        SaveAndGo(cut, () => cut.Find(device ? "#m7004_APPROVAL_DATE" : "#m7003_ACTIVE_PCT"));
    }

    [Fact]
    public void AWizardOpensAtItsFirstStepWithPreviousOff()
    {
        var cut = Open("#m7002_PACK_SIZE");

        Assert.Equal("New product wizard", cut.Find("#titleWizard").TextContent);
        Assert.Equal(new[] { "WIZ_PRODUCT_TYPE", "WIZ_PRODUCT_SUBSTANCE", "WIZ_PRODUCT_APPROVAL", "WIZ_PRODUCT_CONFIRM" }, Steps(cut));
        Assert.Equal("WIZ_PRODUCT_TYPE", Current(cut));
        // At the first step, Previous is present but disabled.
        Assert.True(Button(cut, "Previous").HasAttribute("disabled"));
        Assert.Contains(cut.FindAll("#containerMethodControlsManager button"), b => b.TextContent.Trim() == "Next");
    }

    [Fact]
    public async Task NextAfterAValidSaveMovesOnAndTheStateIsStored()
    {
        var cut = Open("#m7002_PACK_SIZE");

        ProductType(cut, device: false);

        cut.WaitForAssertion(() => Assert.Equal("WIZ_PRODUCT_SUBSTANCE", Current(cut)), Wait);
        Assert.NotNull(cut.Find("#wizardSteps li[data-key='WIZ_PRODUCT_TYPE'] button .fa-check"));
        // The root wizard's state is read straight from the API with nodeID=0 and the wizard's
        // key.
        var state = await Api.CreateClient().GetStringAsync("api/method/wizardstate?nodeID=0&dKey=NEW_PRODUCT_WIZARD");
        Assert.Contains("\"key\":\"PACK_SIZE\",\"name\":null,\"value\":\"12\"", state);
        // After the first step is saved, CurrentIndex holds 0, its index; reopening resumes at the
        // step after it.
        Assert.Contains("\"key\":\"CurrentIndex\",\"name\":null,\"value\":\"0\"", state);
    }

    [Fact]
    public async Task AnEmptyRequiredFieldKeepsTheWizardOnItsStepAndStoresNothing()
    {
        var cut = Open("#m7002_PACK_SIZE");

        Button(cut, "Next").Click();

        cut.WaitForAssertion(() => Assert.DoesNotContain("d-none", cut.Find(".mm-messagebox-error").ClassName), Wait);
        Assert.Equal("WIZ_PRODUCT_TYPE", Current(cut));
        var response = await Api.CreateClient().GetAsync("api/method/wizardstate?nodeID=0&dKey=NEW_PRODUCT_WIZARD");
        // A refused step stores nothing, so the API answers 404 Not Found for this wizard's state.
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public void AStepHiddenByAnEarlierValueIsSkipped()
    {
        var cut = Open("#m7002_PACK_SIZE");

        ProductType(cut, device: true);

        cut.WaitForAssertion(() => Assert.Equal("WIZ_PRODUCT_APPROVAL", Current(cut)), Wait);
        // The hidden Active substance step drops out of the list, leaving three steps.
        Assert.Equal(new[] { "WIZ_PRODUCT_TYPE", "WIZ_PRODUCT_APPROVAL", "WIZ_PRODUCT_CONFIRM" }, Steps(cut));
        cut.WaitForAssertion(() => cut.Find("#m7004_APPROVAL_DATE"), Wait);
    }

    [Fact]
    public void PreviousAndAClickOnASavedStepGoBack()
    {
        var cut = Open("#m7002_PACK_SIZE");
        ProductType(cut, device: false);
        cut.WaitForAssertion(() => cut.Find("#m7003_ACTIVE_PCT"), Wait);

        Button(cut, "Previous").Click();

        // Previous reloads the saved value 12 into the first step's field.
        cut.WaitForAssertion(() => Assert.Equal("12", cut.Find("#m7002_PACK_SIZE").GetAttribute("value")), Wait);
        Assert.Equal("WIZ_PRODUCT_TYPE", Current(cut));
        // A step ahead of the current one has no button, so only saved steps can be clicked.
        Assert.Empty(cut.FindAll("#wizardSteps li[data-key='WIZ_PRODUCT_SUBSTANCE'] button"));

        ProductType(cut, device: false);
        cut.WaitForAssertion(() => cut.Find("#m7003_ACTIVE_PCT"), Wait);
        cut.Find("#wizardSteps li[data-key='WIZ_PRODUCT_TYPE'] button").Click();

        cut.WaitForAssertion(() => cut.Find("#m7002_PACK_SIZE"), Wait);
        Assert.Equal("WIZ_PRODUCT_TYPE", Current(cut));
    }

    [Fact]
    public void ReopeningTheWizardResumesAfterTheLastSavedStep()
    {
        var first = Open("#m7002_PACK_SIZE");
        ProductType(first, device: true);
        first.WaitForAssertion(() => Assert.Equal("WIZ_PRODUCT_APPROVAL", Current(first)), Wait);

        // A second wizard rendered against the same API must resume at Approval from the stored
        // state, with Previous enabled.
        var again = Open("#m7004_APPROVAL_DATE");

        Assert.Equal("WIZ_PRODUCT_APPROVAL", Current(again));
        Assert.Equal(new[] { "WIZ_PRODUCT_TYPE", "WIZ_PRODUCT_APPROVAL", "WIZ_PRODUCT_CONFIRM" }, Steps(again));
        Assert.False(Button(again, "Previous").HasAttribute("disabled"));
    }

    [Fact]
    public void TheIdentityRouteResumesTheStateOfItsOwnItem()
    {
        var first = Open("#m7002_PACK_SIZE", "PRODUCT-101");
        ProductType(first, device: false);
        first.WaitForAssertion(() => Assert.Equal("WIZ_PRODUCT_SUBSTANCE", Current(first)), Wait);

        // Reopening on the same identity restores that item's own state, not the root wizard's.
        var again = Open("#m7003_ACTIVE_PCT", "PRODUCT-101");

        Assert.Equal("WIZ_PRODUCT_SUBSTANCE", Current(again));
        Button(again, "Previous").Click();
        again.WaitForAssertion(() => Assert.Equal("12", again.Find("#m7002_PACK_SIZE").GetAttribute("value")), Wait);
    }

    [Fact]
    public async Task FinishLeavesTheWizardWithOneItemHoldingEveryStepAndTheNextVisitStartsAnew()
    {
        var api = Api.CreateClient();
        // Listing PRODUCT nodes before and after lets the test find the new item as the one Oid
        // missing from the first list.
        var before = await api.GetFromJsonAsync<List<MNodeDto>>("api/node/bytype?type=PRODUCT");
        var cut = Open("#m7002_PACK_SIZE");
        ProductType(cut, device: true);
        cut.WaitForAssertion(() => cut.Find("#m7004_APPROVAL_DATE"), Wait);
        // The date picker gets only Change, as in the other date fields of these tests.
        cut.Find("#m7004_APPROVAL_DATE").Change("2025-01-15");
        SaveAndGo(cut, () => cut.Find("#m7005_SHELF_LIFE_YEARS"));
        Fill(cut, "#m7005_SHELF_LIFE_YEARS", "5");

        var navigation = Services.GetRequiredService<NavigationManager>();
        // Finish counts as done once the address no longer contains /wizard.
        SaveAndGo(cut, () => Assert.DoesNotContain("/wizard", navigation.Uri), "Finish Wizard");

        var after = await api.GetFromJsonAsync<List<MNodeDto>>("api/node/bytype?type=PRODUCT");
        var item = Assert.Single(after!, n => before!.All(b => b.Oid != n.Oid));
        Assert.Equal("Regulatory process", item.ProcessName);
        var values = await api.GetStringAsync($"api/node/attributes?oid={item.Oid}");
        // The attributes JSON is matched as text, so the key must come before the value in each
        // entry.
        Assert.Contains("{\"key\":\"PACK_SIZE\",\"value\":\"12\"}", values);
        Assert.Contains("\"key\":\"APPROVAL_DATE\"", values);
        Assert.Contains("{\"key\":\"SHELF_LIFE_YEARS\",\"value\":\"5\"}", values);
        var next = Open("#m7002_PACK_SIZE");
        Assert.Equal("WIZ_PRODUCT_TYPE", Current(next));
        // A fresh open starts again at the first step with an empty field, so finishing cleared
        // the stored state; a missing value attribute counts as empty.
        Assert.Equal("", next.Find("#m7002_PACK_SIZE").GetAttribute("value") ?? "");
    }
}
