using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using SharedUI.Shared.Common.Menu.Breadcumbs;

namespace SharedUI.Helpers;

/// <summary>
/// The app-wide UI state, one shared instance: every component that shows part of it subscribes
/// to ChangeState.
/// </summary>
public class MMAppState
{
    private readonly NavigationManager navigation;

    public MMAppState(NavigationManager navigation)
    {
        this.navigation = navigation;
        Breadcrumb = new Breadcrumb(navigation);
    }

    public event Action? ChangeState;

    public void StateChanged() => ChangeState?.Invoke();

    public bool IsDebugMode { get; set; }

    public Breadcrumb Breadcrumb { get; }

    public PageContextInfo? CurrentContext { get; set; }

    public NodesCriteriaDto SearchCriteria { get; set; } = new();
    public NodesCriteriaDto TasksCriteria { get; set; } = new();
    public NodesCriteriaDto NodesCriteria { get; set; } = new();

    public bool WorkflowChange { get; set; }

    /// <summary>Whether the method wizard shows its step list narrow (numbers only).</summary>
    public bool WizardStepsCollapsed { get; set; }

    /// <summary>The signed-in user's profile.</summary>
    public UserInfoDto UserInfo { get; set; } = new();

    /// <summary>Empties the breadcrumb and forgets the current node.</summary>
    public void CleanBreadCrum()
    {
        Breadcrumb.CurrentNode = new MNodeDto();
        Breadcrumb.Clean();
    }
    // The method form: the installation settings it reads, the method being shown and the draft key.
    public SystemInfoDto SystemInfo { get; set; } = new();
    public string AppName { get; set; } = "";
    public bool LoadingMethod { get; set; }
    public bool IsSavingGrid { get; set; }
    public string AutoSavedMethodOid { get; set; } = "";
    public int CurrentMethodOid { get; private set; }

    public void SetCurrentMethodOid(int oid)
    {
        CurrentMethodOid = oid;
    }
    /// <summary>Lets the views container render; a component that must hold it still clears it.</summary>
    public bool RenderViewsContainer { get; set; } = true;

    /// <summary>The process and step of the current node (set with the node's breadcrumb).</summary>
    public string CurrentProcessName { get; set; } = "";
    public string CurrentStepName { get; set; } = "";

    public void SetCurrentNode(MNodeDto node)
    {
        Breadcrumb.CurrentNode = node;
        StateChanged();
    }

    /// <summary>Makes the page the current context, and adds it to the breadcrumb (or starts a new trail).</summary>
    public void SetCurrentContext(InfoPageVm page)
    {
        CurrentContext = new PageContextInfo { SectionKey = page.SectionKey, XPath = page.Xpath, Identity = page.Identity, RegionKey = page.RegionKey };
        var url = navigation.ToBaseRelativePath(navigation.Uri);
        Breadcrumb.AddItem(string.IsNullOrEmpty(page.Title) ? page.Name : page.Title, url, page.ReplaceBreadcrum || page.IsSection);
        StateChanged();
    }
}
