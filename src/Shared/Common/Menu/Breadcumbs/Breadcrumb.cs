using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;

namespace SharedUI.Shared.Common.Menu.Breadcumbs;

/// <summary>The trail of pages above the current one, and the node the current page shows.</summary>
public class Breadcrumb
{
    private readonly NavigationManager navigation;

    public Breadcrumb(NavigationManager navigation) { this.navigation = navigation; }

    public event Action? OnChange;

    public List<BreadcrumbItem> Items { get; } = new();

    public MNodeDto CurrentNode { get; set; } = new();

    public void AddItem(string name, string url, bool isSectionRoot)
    {
        if (isSectionRoot)
            Items.Clear();
        var same = Items.FindIndex(i => i.Url == url);
        if (same >= 0)
            Items.RemoveRange(same, Items.Count - same);
        Items.Add(new BreadcrumbItem { Name = name, Url = url, IsSectionRoot = isSectionRoot });
        OnChange?.Invoke();
    }

    public void Clean()
    {
        Items.Clear();
        OnChange?.Invoke();
    }

    /// <summary>Goes to the page before the current one (the section root when there is none).</summary>
    public void NavigateToPreviousContext(bool refresh)
    {
        var previous = Items.Count > 1 ? Items[^2] : Items.FirstOrDefault();
        navigation.NavigateTo(previous == null ? "/" : "/" + previous.Url.TrimStart('/'), refresh);
    }
}
