/*
 * Lays out report pages by wrapping the page body in an AuthorizeView, which shows a localized
 * loading text while authorization is pending. Once authorization is decided, authorized and
 * unauthorized users alike get the body, so each page does its own check and login redirect.
 */
using Blazor.AdminLte;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using SharedUI.Helpers;
using Microsoft.JSInterop;

namespace SharedUI.Pages.Views
{
    public class ReportLayout : LayoutComponentBase
    {
        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;

        [Inject]
        private SharedUI.Helpers.MMAppState State { get; set; } = null!;

        [Inject] NavBarLeftInjectableMenu navBarLeftInjectableMenu { get; set; } = null!;

        [Inject] ILayoutManager layoutManager { get; set; } = null!;
        [Inject] IJSRuntime JS { get; set; } = null!;
        [Inject] NavigationManager NavigationManager { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            // The page body renders unchanged for authorized users.
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => content => content.AddContent(2, Body)));
            builder.AddAttribute(3, "Authorizing", (RenderFragment)(content =>
            {
                content.OpenComponent<MMLoadingText>(4);
                // "Authorizing" is the localizer key, shown as is when no translation exists.
                content.AddAttribute(5, "Message", Localizer["Authorizing"].Value);
                content.CloseComponent();
            }));
            // Unauthorized users still get the body. DashboardView and ReportsView render a login
            // redirect in that case.
            builder.AddAttribute(6, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content => content.AddContent(7, Body)));
            builder.CloseComponent();
        }
    }
}
