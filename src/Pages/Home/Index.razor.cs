/*
 * Serves the home page at both "/" and "/home". The section breadcrumb is built on initialization.
 * Authorised users then see a page header followed by the shortcuts, pickup and metrics
 * components, with horizontal rules between them. Users who are not authorised get the login
 * redirect component instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUI.Helpers;
using SharedUI.Shared;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Welcome;

namespace SharedUI.Pages.Home
{
    [Route("/")]
    [Route("/home")]
    public class Index : MPageManager
    {
        [Inject]
        private MMAppState State { get; set; } = null!;

        protected override async Task OnInitializedAsync()
        {
            await BuildSectionBreadcrum();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            RenderFragment<AuthenticationState> authorized = context => content =>
            {
                content.OpenElement(2, "main");
                content.OpenComponent<MMPageInfo>(3);
                content.AddAttribute(4, "PageName", "HOME");
                content.CloseComponent();
                content.OpenComponent<WelcomeShortcuts>(5);
                content.CloseComponent();
                // AddMarkupContent inserts the string as raw HTML, so this yields an actual hr
                // element rather than escaped text.
                content.AddMarkupContent(6, "<hr>");
                content.OpenComponent<WelcomePickup>(7);
                content.CloseComponent();
                content.AddMarkupContent(8, "<hr>");
                content.OpenComponent<WelcomeMetrics>(9);
                content.CloseComponent();
                content.CloseElement();
            };
            RenderFragment<AuthenticationState> notAuthorized = context => content =>
            {
                content.OpenComponent<RedirectToLogin>(11);
                content.CloseComponent();
            };

            // The fragment numbers 2–9 and 11 fill the gaps between the outer numbers 0, 1 and 10,
            // so every sequence number in the file stays unique.
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", authorized);
            builder.AddAttribute(10, "NotAuthorized", notAuthorized);
            builder.CloseComponent();
        }
    }
}
