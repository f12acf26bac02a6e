// Stand-in for Blazor.AdminLte's service registration.
using Microsoft.Extensions.DependencyInjection;

namespace Blazor.AdminLte;

public static class AdminLteServices
{
    public static IServiceCollection AddAdminLte(this IServiceCollection services)
    {
        services.AddScoped<NavBarLeftInjectableMenu>();
        services.AddScoped<ILayoutManager, LayoutManager>();
        return services;
    }
}
