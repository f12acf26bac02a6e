// Stand-in for Blazor.AdminLte's INavBarMenuItem: only named in handler signatures.
namespace Blazor.AdminLte;

public interface INavBarMenuItem
{
}
