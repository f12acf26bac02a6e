// Stand-in for Blazor.AdminLte's ILayoutManager: the fixed parts of AdminLTE's layout, as body classes.
namespace Blazor.AdminLte;

public interface ILayoutManager
{
    bool IsFooterFixed { get; set; }
    bool IsNavBarFixed { get; set; }
    bool IsSideBarFixed { get; set; }
}
