using System.Net;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Shared.Wizard;

namespace SharedUI.Tests;

/// <summary>
/// The method wizard of the seed (7001): Product type, Active substance (hidden for a medical
/// device), Approval, Confirm. Each test has an API of its own, so no wizard state leaks between them.
/// </summary>
public class WizardTests : ProgramTest
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    public WizardTests() : base(new ApiFactory())
    {
        AddAuthorization().SetAuthorized("admin");
    }

    private IRenderedComponent<MethodWizard> Open(string firstField)
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo("wizard/7001");
        var cut = Render<MethodWizard>(p => p.Add(w => w.MethodOid, 7001));
        cut.WaitForAssertion(() => cut.Find(firstField), Wait);
        return cut;
    }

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
            cut.FindAll("#mm-method-loading-modal button").FirstOrDefault(b => b.TextContent.Trim().StartsWith("Ok"))?.Click();
            arrived();
        }, Wait);
    }

    private static void Fill(IRenderedComponent<MethodWizard> cut, string id, string value)
    {
        cut.Find(id).Input(value);
        cut.Find(id).Change(value);
    }

    private void ProductType(IRenderedComponent<MethodWizard> cut, bool device)
    {
        if (device)
            cut.Find("#m7002_IS_DEVICE").Input(true);
        Fill(cut, "#m7002_PACK_SIZE", "12");
        SaveAndGo(cut, () => cut.Find(device ? "#m7004_APPROVAL_DATE" : "#m7003_ACTIVE_PCT"));
    }

    [Fact]
    public void AWizardOpensAtItsFirstStepWithPreviousOff()
    {
        var cut = Open("#m7002_PACK_SIZE");

        Assert.Equal("New product wizard", cut.Find("#titleWizard").TextContent);
        Assert.Equal(new[] { "WIZ_PRODUCT_TYPE", "WIZ_PRODUCT_SUBSTANCE", "WIZ_PRODUCT_APPROVAL", "WIZ_PRODUCT_CONFIRM" }, Steps(cut));
        Assert.Equal("WIZ_PRODUCT_TYPE", Current(cut));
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
        var state = await Api.CreateClient().GetStringAsync("api/method/wizardstate?nodeID=0&dKey=NEW_PRODUCT_WIZARD");
        Assert.Contains("\"key\":\"PACK_SIZE\",\"name\":null,\"value\":\"12\"", state);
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
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public void AStepHiddenByAnEarlierValueIsSkipped()
    {
        var cut = Open("#m7002_PACK_SIZE");

        ProductType(cut, device: true);

        cut.WaitForAssertion(() => Assert.Equal("WIZ_PRODUCT_APPROVAL", Current(cut)), Wait);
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

        cut.WaitForAssertion(() => cut.Find("#m7002_PACK_SIZE"), Wait);
        Assert.Equal("WIZ_PRODUCT_TYPE", Current(cut));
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

        var again = Open("#m7004_APPROVAL_DATE");

        Assert.Equal("WIZ_PRODUCT_APPROVAL", Current(again));
        Assert.Equal(new[] { "WIZ_PRODUCT_TYPE", "WIZ_PRODUCT_APPROVAL", "WIZ_PRODUCT_CONFIRM" }, Steps(again));
        Assert.False(Button(again, "Previous").HasAttribute("disabled"));
    }

    [Fact]
    public void FinishOnTheLastStepLeavesTheWizard()
    {
        var cut = Open("#m7002_PACK_SIZE");
        ProductType(cut, device: true);
        cut.WaitForAssertion(() => cut.Find("#m7004_APPROVAL_DATE"), Wait);
        cut.Find("#m7004_APPROVAL_DATE").Change("2025-01-15");
        SaveAndGo(cut, () => cut.Find("#m7005_SHELF_LIFE_YEARS"));
        Fill(cut, "#m7005_SHELF_LIFE_YEARS", "5");

        var navigation = Services.GetRequiredService<NavigationManager>();
        SaveAndGo(cut, () => Assert.DoesNotContain("/wizard", navigation.Uri), "Finish Wizard");
    }
}
