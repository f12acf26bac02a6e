// Stand-in for the back end's wizard state store: the state each save of a wizard step posts
// (wizardState, wizardDisplayKey), kept per user, node and wizard display key, and handed back
// to the wizard when it reopens; and the item that a run of a wizard at the root (no node) fills.
using Metis.Domain.Common.Language;

namespace Api;

public static class WizardEndpoints
{
    /// <summary>User|node|wizard key → the state XML last posted.</summary>
    private static Dictionary<string, string> States(Store store) => store.Get<Dictionary<string, string>>("wizardStates");

    private static string StateKey(string user, int nodeId, string displayKey) => $"{user}|{nodeId}|{displayKey}".ToUpperInvariant();

    /// <summary>User|wizard key → the item that the user's run of the wizard at the root writes to, until the run ends.</summary>
    public static Dictionary<string, int> Runs(Store store) => store.Get<Dictionary<string, int>>("wizardRuns");

    public static string RunKey(string user, string displayKey) => $"{user}|{displayKey}".ToUpperInvariant();

    public static void MapWizard(this WebApplication app)
    {
        var user = app.Configuration.UserName();

        // Every method save passes through here first: a wizard step's save carries the state,
        // which is stored for the node the save is made on (0 when it has none). A run at the root
        // ends with the save of its last step: its state and item are let go, so the next visit starts anew.
        app.Use(async (context, next) =>
        {
            string? finishedRun = null;
            if (HttpMethods.IsPost(context.Request.Method) && context.Request.Path.Equals("/api/method/save", StringComparison.OrdinalIgnoreCase)
                && context.Request.HasFormContentType)
            {
                context.Request.EnableBuffering();
                var form = await context.Request.ReadFormAsync();
                context.Request.Body.Position = 0;
                string state = form["wizardState"], displayKey = form["wizardDisplayKey"];
                if (!string.IsNullOrEmpty(state) && !string.IsNullOrEmpty(displayKey))
                {
                    var store = context.RequestServices.GetRequiredService<Store>();
                    var node = context.RequestServices.GetRequiredService<NodeStore>().FindByIdentity(form["contextIdentity"].ToString());
                    // The client escapes the XML once more before the form encoding.
                    var xml = Uri.UnescapeDataString(state);
                    try
                    {
                        var wizard = DisplayInfoManager.LoadXml(xml).Wizard;
                        wizard.CheckXpathSyntax();
                        if (node == null && wizard.Metadata?.GetOrAddControl("CurrentIndex").Value == (wizard.GetVisibleSteps().Count() - 1).ToString())
                            finishedRun = displayKey;
                    }
                    catch (InvalidOperationException e)
                    {
                        context.Response.StatusCode = StatusCodes.Status400BadRequest;
                        await context.Response.WriteAsync(e.Message);
                        return;
                    }
                    lock (store.Sync)
                        States(store)[StateKey(user, node?.Oid ?? 0, displayKey)] = xml;
                }
            }
            await next(context);
            if (finishedRun != null)
            {
                var store = context.RequestServices.GetRequiredService<Store>();
                lock (store.Sync)
                {
                    States(store).Remove(StateKey(user, 0, finishedRun));
                    Runs(store).Remove(RunKey(user, finishedRun));
                }
            }
        });

        // The state last saved for this node and wizard, read back into the wizard model; 404 when there is none.
        app.MapGet("/api/method/wizardstate", (int? nodeID, string? dKey, Store store) =>
        {
            string? xml;
            lock (store.Sync)
                States(store).TryGetValue(StateKey(user, nodeID ?? 0, dKey ?? ""), out xml);
            if (xml == null)
                return Results.NotFound();
            return Results.Json(DisplayInfoManager.LoadXml(xml).Wizard, Store.Json);
        });
    }
}
