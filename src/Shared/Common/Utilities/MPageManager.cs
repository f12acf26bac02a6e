using Metis.WebUI.Shared.Common.Models;
using Microsoft.AspNetCore.Components;
using SharedUI.Helpers;

namespace SharedUI.Shared.Common.Utilities;

/// <summary>Base of the routed pages: builds the breadcrumb and the page context.</summary>
public class MPageManager : ComponentBase
{
    [Inject] private MMAppState PageState { get; set; } = null!;

    [Inject] private NavigationManager PageNavigation { get; set; } = null!;

    /// <summary>
    /// Starts the breadcrumb at the section of the current address (its first segment; "/" is HOME), one
    /// item per further segment, and makes the section root the current context.
    /// </summary>
    protected Task BuildSectionBreadcrum()
    {
        var path = PageNavigation.ToBaseRelativePath(PageNavigation.Uri).Split('?', '#')[0].Trim('/');
        var segments = path.Length == 0 ? new[] { "home" } : path.Split('/');
        PageState.Breadcrumb.CurrentNode = new();
        for (int i = 0; i < segments.Length; i++)
        {
            var name = Uri.UnescapeDataString(segments[i]);
            PageState.Breadcrumb.AddItem(char.ToUpperInvariant(name[0]) + name[1..], string.Join("/", segments.Take(i + 1)), i == 0);
        }
        PageState.CurrentContext = new PageContextInfo { SectionKey = segments[0].ToUpperInvariant(), XPath = "SYSTEM_ROOT" };
        PageState.StateChanged();
        return Task.CompletedTask;
    }

    /// <summary>Explorer > {type}: the explorer's types as the section root; the type's header (MMDynamicPageInfo) adds the type.</summary>
    protected Task BuildExplorerTypesSimpleBreadcrum()
    {
        PageState.Breadcrumb.CurrentNode = new();
        PageState.Breadcrumb.AddItem("Explorer", "explorer/types", true);
        return Task.CompletedTask;
    }

    public void Dispose()
    {
    }
}
