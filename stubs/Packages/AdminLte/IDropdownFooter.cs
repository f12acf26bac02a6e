// Stand-in for Blazor.AdminLte's IDropdownFooter: only named in handler signatures.
namespace Blazor.AdminLte;

public interface IDropdownFooter
{
}
