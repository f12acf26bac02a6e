using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using SharedUI.Helpers;
using SharedUI.Repositories;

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

    /// <summary>Explorer > {type}: the explorer's types as the section root; the type's header (MMDynamicPageInfo) adds the type.</summary>
    protected Task BuildExplorerTypesSimpleBreadcrum()
    {
        PageState.Breadcrumb.CurrentNode = new();
        PageState.Breadcrumb.AddItem("Explorer", "explorer/types", true);
        return Task.CompletedTask;
    }

    [Inject] private IHttpWrapper NodeRepository { get; set; } = null!;

    /// <summary>The sections of the node pages (first URL segment) that have a page of their own, with their breadcrumb names.</summary>
    private static readonly Dictionary<string, string> NodeSections = new(StringComparer.OrdinalIgnoreCase)
    {
        ["mytasks"] = "My Tasks", ["explorer"] = "Explorer", ["help"] = "Help",
    };

    /// <summary>
    /// Resolves the node of the current URL (a node page or a wizard route) from the API by its
    /// oid or identity, and makes it the current node, with its breadcrumb and context.
    /// </summary>
    protected async Task BuildConcreteBreadcrum()
    {
        var path = PageNavigation.ToBaseRelativePath(PageNavigation.Uri).Split('?', '#')[0];
        // Decoded as the search pages encode (HttpUtility.UrlEncode: a space is '+').
        var seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(System.Web.HttpUtility.UrlDecode).ToArray();
        var section = seg.FirstOrDefault() ?? "";
        // The pages between the section and the node; a type key shows as the node's type name.
        var trail = new List<(string Name, string Url, bool IsType)>();
        int nodeAt = -1;
        int wizardAt = Array.FindIndex(seg, s => s.Equals("wizard", StringComparison.OrdinalIgnoreCase));
        switch (section.ToLowerInvariant())
        {
            case "mytasks":
                nodeAt = wizardAt == 2 ? 1 : 2;
                break;
            case "explorer":
                if (seg.Length > 3 && seg[1].Equals("types", StringComparison.OrdinalIgnoreCase))
                {
                    trail.Add((seg[2], $"explorer/types/{seg[2]}", true));
                    nodeAt = 3;
                }
                else nodeAt = 1;
                break;
            case "searchresults":
                if (seg.Length > 5 && seg[1].Equals("category", StringComparison.OrdinalIgnoreCase))
                {
                    var search = $"searchresults/category/{seg[2]}/terms/{seg[4]}";
                    trail.Add(($"\"{seg[4]}\"", search, false));
                    nodeAt = 5;
                    if (seg.Length > 7 && seg[5].Equals("types", StringComparison.OrdinalIgnoreCase))
                    {
                        trail.Add((seg[6], $"searchresults/category/{seg[6]}/terms/{seg[4]}", true));
                        nodeAt = 7;
                    }
                }
                else nodeAt = 1;
                break;
            case "wizard":
                break;
            default:
                nodeAt = 1;
                break;
        }

        MNodeDto? node = null;
        if (nodeAt > 0 && nodeAt < seg.Length && (wizardAt < 0 || nodeAt < wizardAt))
        {
            var key = seg[nodeAt];
            var url = int.TryParse(key, out var oid) ? $"api/node/byoid?oid={oid}" : $"api/node/byidentity?identity={Uri.EscapeDataString(key)}";
            var result = await NodeRepository.Get<MNodeDto>(url);
            if (!result.Error)
                node = result.Response;
        }
        else
        {
            await Task.Yield();
        }

        var state = PageState;
        state.Breadcrumb.CurrentNode = node ?? new MNodeDto();
        state.CurrentProcessName = node?.ProcessName ?? "";
        state.CurrentStepName = node?.StepName ?? "";
        if (node == null || node.Oid <= 0)
        {
            // A wizard started outside any node (or a node that is not there) works at the root.
            state.CurrentContext = new PageContextInfo { SectionKey = "NEW", XPath = "SYSTEM_ROOT" };
            state.Breadcrumb.Clean();
            state.StateChanged();
            return;
        }

        state.CurrentContext = new PageContextInfo
        {
            SectionKey = section.ToUpperInvariant(),
            XPath = node.XPath,
            Identity = node.Identity,
            RegionKey = "BROWSE",
        };
        var nodeUrl = string.Join("/", seg.Take(nodeAt + 1));
        // A section with a page of its own starts the trail; otherwise (nodeview, myitems, searchresults) the trail's first page, or else the node, does.
        var hasSection = NodeSections.TryGetValue(section, out var sectionName);
        if (hasSection)
            state.Breadcrumb.AddItem(sectionName!, section.Equals("explorer", StringComparison.OrdinalIgnoreCase) ? "explorer/types" : section.ToLowerInvariant(), true);
        foreach (var (name, url, isType) in trail)
            state.Breadcrumb.AddItem(isType && name.Equals(node.TypeKey, StringComparison.OrdinalIgnoreCase) ? node.TypeName : name, url, !hasSection && url == trail[0].Url);
        state.Breadcrumb.AddItem(node.Name, nodeUrl, !hasSection && trail.Count == 0);
        state.StateChanged();
    }

    /// <summary>
    /// Resolves the workflow, or its step, or the step's rule, from the API and makes it the
    /// current node, with its breadcrumb (workflow > step > rule) and the WORKFLOWS context.
    /// </summary>
    protected async Task BuildWFBreadcrum(string wfKey, string? stepKey, string? ruleKey)
    {
        var url = $"api/workflows/node?wf={Uri.EscapeDataString(wfKey ?? "")}&step={Uri.EscapeDataString(stepKey ?? "")}&rule={Uri.EscapeDataString(ruleKey ?? "")}";
        var result = await NodeRepository.Get<List<MNodeDto>>(url);
        // The answer is the path from the workflow down to the item asked for.
        var path = result.Error || result.Response == null ? new List<MNodeDto>() : result.Response;
        var node = path.LastOrDefault() ?? new MNodeDto();

        var state = PageState;
        state.Breadcrumb.CurrentNode = node;
        state.CurrentProcessName = path.FirstOrDefault()?.Name ?? "";
        state.CurrentStepName = path.Count > 1 ? path[1].Name : "";
        state.CurrentContext = new PageContextInfo { SectionKey = "WORKFLOWS", XPath = node.XPath, Identity = node.Identity, RegionKey = "BROWSE" };
        var itemUrl = "wfview";
        for (int i = 0; i < path.Count; i++)
        {
            itemUrl += "/" + Uri.EscapeDataString(i == 0 ? wfKey : i == 1 ? stepKey! : ruleKey!);
            state.Breadcrumb.AddItem(path[i].Name, itemUrl, i == 0);
        }
        if (path.Count == 0)
            state.Breadcrumb.Clean();
        state.StateChanged();
    }

    /// <summary>The base holds nothing to release; pages that list IDisposable without a Dispose of their own use this one.</summary>
    public void Dispose()
    {
    }
}
