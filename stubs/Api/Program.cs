// Stand-in for the back end (see README.md): hosts the WebAssembly client and answers its api/... calls.
namespace Api;

public partial class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseStaticWebAssets();
        builder.Services.AddSingleton(new Store(Path.Combine(AppContext.BaseDirectory, "Data", "seed.json")));
        builder.Services.AddSingleton<NodeStore>();
        var app = builder.Build();

        app.UseBlazorFrameworkFiles();
        app.UseStaticFiles();
        app.UseRouting();
        app.MapShell();
        app.MapHome();
        app.MapDashboards();
        app.MapSearch();
        app.MapExplore();
        app.MapTasks();
        app.MapViews();
        app.MapWizard();
        app.MapMethods();
        app.MapGrid();
        app.MapFallbackToFile("index.html");
        app.Run();
    }
}
