// Stand-in for Blazor.AdminLte's layout manager: sets AdminLTE's layout-*-fixed body classes (standins.js).
using Microsoft.JSInterop;

namespace Blazor.AdminLte;

public class LayoutManager : ILayoutManager
{
    private readonly IJSRuntime js;
    private bool footer, navBar, sideBar;

    public LayoutManager(IJSRuntime js) { this.js = js; }

    public bool IsFooterFixed { get => footer; set => Set(ref footer, value, "layout-footer-fixed"); }
    public bool IsNavBarFixed { get => navBar; set => Set(ref navBar, value, "layout-navbar-fixed"); }
    public bool IsSideBarFixed { get => sideBar; set => Set(ref sideBar, value, "layout-fixed"); }

    private void Set(ref bool field, bool value, string bodyClass)
    {
        field = value;
        _ = js.InvokeVoidAsync("standIns.bodyClass", bodyClass, value).AsTask();
    }
}
