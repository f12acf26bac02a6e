// Stand-in for Blazor.AdminLte's ILayoutManager: which parts of the AdminLTE frame stay fixed.
namespace Blazor.AdminLte;

public interface ILayoutManager
{
    bool IsFooterFixed { get; set; }
    bool IsNavBarFixed { get; set; }
    bool IsSideBarFixed { get; set; }
}
