using Metis.WebUI.Shared.Common.Models;
using Microsoft.AspNetCore.Components;
using SharedUI.Helpers;

namespace SharedUI.Shared.Common.Utilities;

/// <summary>Base of the routed pages: builds the breadcrumb and the page context.</summary>
public class MPageManager : ComponentBase
{
    [Inject]
    protected MMAppState PageState { get; set; } = null!;

    [Inject] private NavigationManager PageNavigation { get; set; } = null!;

    /// <summary>
    /// Starts the breadcrumb at the section page of the current address ("/" is HOME; "admin/cache" is
    /// "Admin › Cache") and makes the section root the current context.
    /// </summary>
    protected Task BuildSectionBreadcrum()
    {
        var path = PageNavigation.ToBaseRelativePath(PageNavigation.Uri).Split('?', '#')[0].Trim('/');
        var segments = (path.Length == 0 ? "home" : path).Split('/').Select(Uri.UnescapeDataString).ToArray();
        PageState.Breadcrumb.CurrentNode = new();
        PageState.Breadcrumb.AddItem(string.Join(" › ", segments.Select(s => char.ToUpperInvariant(s[0]) + s[1..])), string.Join("/", segments), true);
        PageState.CurrentContext = new PageContextInfo { SectionKey = segments[0].ToUpperInvariant(), XPath = "SYSTEM_ROOT" };
        PageState.StateChanged();
        return Task.CompletedTask;
    }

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
