/*
 * Looks up the help-portal node by type and key. When the result has a positive id, the page
 * navigates to "/help/{id}". Otherwise it stays here and shows authorised users a help header,
 * while others get the login redirect component.
 */
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using SharedUI.Shared;
using SharedUI.Shared.Common.Utilities;
using System.Net.Http.Json;

namespace SharedUI.Pages.Help
{
    [Route("/help")]
    public class Help : MPageManager
    {
        [Inject]
        public HttpClient Http { get; set; } = null!;
        
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        private MNodeDto Model { get; set; } = new MNodeDto();

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The interpolated string has no placeholders, so the URL is the same on every
                // call.
                var url = $"api/node/bytypeandkey?type=HELP_PORTAL&key=HELP_PORTAL";
                Model = await Http.GetFromJsonAsync<MNodeDto>(url);
                // A null result or an id of 0 or below keeps the user on this page. NavigateTo
                // with forceLoad false and replace false navigates inside the app and adds a
                // history entry.
                if (Model != null && Model.Oid > 0)
                    Navigation.NavigateTo($"/help/{Model.Oid}", false, false);
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect starts the login flow, which can come back to this page once a token is
                // available.
                exception.Redirect();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            RenderFragment<AuthenticationState> authorized = context => content =>
            {
                content.OpenElement(2, "main");
                content.OpenComponent<MMPageInfo>(3);
                content.AddAttribute(4, "PageName", "HELP");
                content.CloseComponent();
                content.CloseElement();
            };
            RenderFragment<AuthenticationState> notAuthorized = context => content =>
            {
                content.OpenComponent<RedirectToLogin>(6);
                content.CloseComponent();
            };

            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", authorized);
            builder.AddAttribute(5, "NotAuthorized", notAuthorized);
            builder.CloseComponent();
        }
    }
}
