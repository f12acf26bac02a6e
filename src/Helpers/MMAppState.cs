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

    // The method form: the method being shown and the draft key.
    public string AppName { get; set; } = "";
    public bool LoadingMethod { get; set; }
    public bool IsSavingGrid { get; set; }
    public string AutoSavedMethodOid { get; set; } = "";
    public int CurrentMethodOid { get; private set; }

    public void SetCurrentMethodOid(int oid)
    {
        CurrentMethodOid = oid;
    }

    /// <summary>The signed-in user (api/systeminfo); an empty one until it answers.</summary>
    public UserInfoDto UserInfo { get; set; } = new();

    /// <summary>The installation's settings (api/systeminfo); empty until it answers.</summary>
    public SystemInfoDto SystemInfo { get; set; } = new();

    /// <summary>The admins' state viewer, so that any component can open it.</summary>
    public SharedUI.Shared.Common.GenericModal? StateModalInfo { get; set; }

    /// <summary>The workflow action dialog's result: the target step key, the receiving queue (0 = none) and the step comment.</summary>
    public string TargetQueueKey { get; set; } = "";
    public int TargetQueueId { get; set; }
    public string StepComment { get; set; } = "";

    /// <summary>Whether node pages load the workflow and attribute history.</summary>
    public bool IsShowHistory { get; set; } = true;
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

    /// <summary>Empties the breadcrumb trail when it holds items, so a page can lay its own trail.</summary>
    public void InitBreadCrumIfApply()
    {
        if (Breadcrumb.Items.Count > 0)
            Breadcrumb.Clean();
    }

    /// <summary>Empties the breadcrumb: its items and the current node.</summary>
    public void CleanBreadCrum()
    {
        Breadcrumb.CurrentNode = new();
        Breadcrumb.Clean();
    }
}
