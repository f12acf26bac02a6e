using Metis.WebUI.Shared.Common.Models;
using Microsoft.AspNetCore.Components;
using SharedUI.Helpers;

namespace SharedUI.Shared.Common.Utilities;

/// <summary>Base of the routed pages: builds the breadcrumb and the page context.</summary>
public class MPageManager : ComponentBase
{
    [Inject]
    protected MMAppState PageState { get; set; } = null!;

    /// <summary>
    /// Makes the workflow (or its step or rule) the current context: the section is the workflow
    /// key, the trail starts at the workflow's page.
    /// </summary>
    protected async Task BuildWFBreadcrum(string wfKey, string wfStepKey, string wfRuleKey)
    {
        await Task.Yield();
        var path = string.Join("/", new[] { wfKey, wfStepKey, wfRuleKey }.Where(k => !string.IsNullOrEmpty(k)));
        PageState.Breadcrumb.AddItem(wfKey, "wfview/" + path, true);
        PageState.CurrentContext = new PageContextInfo { SectionKey = wfKey, XPath = "WORKFLOW/" + path, Identity = wfKey, RegionKey = "ITEMMENU" };
        PageState.StateChanged();
    }

    public void Dispose()
    {
    }
}
