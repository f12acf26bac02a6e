/*
 * Serves the dashboards page. On initialization it builds the section breadcrumb. AuthorizeView
 * then shows signed-in users a page header above the dashboards component, and sends everyone else
 * to the login redirect component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUI.Shared;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Dashboards;
using System.Net.Http;

namespace SharedUI.Pages.Dashboard
{
    [Route("/dashboards")]
    public class Dashboard : MPageManager
    {
        protected override async Task OnInitializedAsync()
        {
            await BuildSectionBreadcrum();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The fragment receives the AuthenticationState but does not read it. It always
            // renders a main element holding the page info and a "row" div with the dashboards
            // component.
            RenderFragment<AuthenticationState> authorized = context => content =>
            {
                content.OpenElement(2, "main");
                content.OpenComponent<MMPageInfo>(3);
                content.AddAttribute(4, "PageName", "DASHBOARDS");
                content.CloseComponent();
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "row");
                content.OpenComponent<Dashboards>(7);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            };
            RenderFragment<AuthenticationState> notAuthorized = context => content =>
            {
                content.OpenComponent<RedirectToLogin>(9);
                content.CloseComponent();
            };

            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", authorized);
            // The sequence numbers carry on from the fragments' own numbers, so each number is
            // unique in the file. Blazor needs them to stay constant for each call site so it can
            // match frames between renders.
            builder.AddAttribute(8, "NotAuthorized", notAuthorized);
            builder.CloseComponent();
        }
    }
}
