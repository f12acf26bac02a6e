// Stand-in for Blazor.AdminLte's layout manager service.
namespace Blazor.AdminLte;

public class LayoutManager : ILayoutManager
{
    public bool IsFooterFixed { get; set; }
    public bool IsNavBarFixed { get; set; }
    public bool IsSideBarFixed { get; set; }
}
