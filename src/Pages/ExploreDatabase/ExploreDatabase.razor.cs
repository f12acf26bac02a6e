/*
 * Loads the node types from "api/exploredatabase" during initialization. It passes the node list
 * and a colour to a NodesList component, which only authorised users see under the page title
 * "Explore Database". If no access token is available, the exception's Redirect sends the user to
 * sign in. Blazor renders once at the first await in initialization. That first render gets the
 * initial empty list and empty colour, and a later render picks up the loaded values.
 */
using Brabenia.WebUI.Shared.ExploreDatabase;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using SharedUI.Helpers;
using SharedUI.Shared;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.ExploreDatabase;
using System.Net.Http.Json;

namespace SharedUI.Pages.ExploreDatabase
{
    [Route("/explorer/types")]
    public class ExplorerDatabase : MPageManager
    {
        [Inject] public HttpClient Http { get; set; } = null!;

        public ExploreSystemInfoVM Model { get; set; } = new ExploreSystemInfoVM();

        public List<NodeTypeDto>? TypeNode { get; set; } = new List<NodeTypeDto>();
        public string? Color { get; set; } = "";

        public NodesByTypesVM? Nodes { get; set; } = new NodesByTypesVM();

        [Inject] public MMAppState State { get; set; } = null!;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                await BuildSectionBreadcrum();
                
                // A null JSON body leaves Nodes null, and the conditional accesses then set
                // TypeNode and Color to null. The null-forgiving operator does not change that.
                // Only AccessTokenNotAvailableException is caught, so any other error from the
                // request leaves this method as an exception.
                Nodes = await Http.GetFromJsonAsync<NodesByTypesVM?>("api/exploredatabase");
                TypeNode = Nodes?.Nodes!;
                Color = Nodes?.Color!;
            } catch (AccessTokenNotAvailableException exception)
            {
                // Redirect navigates to the login flow, which can acquire a token and return to
                // this page.
                exception.Redirect();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            RenderFragment title = content => content.AddContent(2, "Explore Database");

            RenderFragment<AuthenticationState> authorized = context => content =>
            {
                content.OpenElement(6, "main");
                content.OpenComponent<MMPageInfo>(7);
                content.AddAttribute(8, "PageName", "EXPLORER");
                content.CloseComponent();
                content.OpenElement(9, "div");
                content.AddAttribute(10, "class", "row");
                content.OpenComponent<NodesList>(11);
                // NodesList gets whatever these properties hold at render time: the empty defaults
                // before the load, and the loaded values (possibly null) after it.
                content.AddAttribute(12, "TypesNode", TypeNode);
                content.AddAttribute(13, "Color", Color);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            };
            RenderFragment<AuthenticationState> notAuthorized = context => content =>
            {
                content.OpenComponent<RedirectToLogin>(15);
                content.CloseComponent();
            };

            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", title);
            builder.CloseComponent();
            // Numbers 4, 5 and 14 leave gaps for the numbers used inside the title and the two
            // fragments.
            builder.OpenComponent<AuthorizeView>(4);
            builder.AddAttribute(5, "Authorized", authorized);
            builder.AddAttribute(14, "NotAuthorized", notAuthorized);
            builder.CloseComponent();
        }
    }
}
