/*
 * Shows a report from a separate report service inside an iframe, for a display key and optional
 * node values taken from the route. Each time parameters are set, it fetches in order the service
 * base URL, the dashboard record for the display key, and a one-time key, then builds the frame
 * URL from all three. BuildRenderTree shows a loader during that work. It shows the frame only
 * when the record has a Url and a one-time key came back, and an info message otherwise. After
 * each render it adds breadcrumb entries for the dashboard to the shared app state.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using SharedUI.Localization;
using SharedUI.Helpers;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Metis.WebUI.Shared.Dashboard;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using SharedUI.Shared.Common;
using Metis.Domain.Common;
using Metis.WebUI.Shared.Authorization;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace SharedUI.Pages.Views
{
    /// <summary>
    /// This views represents the view of the reportings that loads in an iframe
    /// </summary>
    [Layout(typeof(ReportLayout))]
    [Route("/dashboards/report/{DisplayKey}")]
    [Route("/dashboards/report/{DisplayKey}/{NodeId}")]
    [Route("/dashboards/report/{DisplayKey}/{NodeId}/{CoNodes}")]
    public class ReportsView : ComponentBase
    {
        private Dictionary<string, string> _datosQuery = new();
        private readonly List<string> _defaults = new() { "false", "", "0" };
        private string? _reportPathInput;

        /// <summary>
        /// Created anew in each OnParametersSetAsync with the injected HttpClient, then used by
        /// GetOTK.
        /// </summary>
        MOneTimeKeyManager MOneTimeKeyManager;

        public string OTK { get; set; }
        private string content { get; set; }

        [Inject] MMAppState State { get; set; } = null!;

        [Inject] NavigationManager NavigationManager { get; set; } = null!;
        [Inject] IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;
        [Inject] IJSRuntime JSRuntime { get; set; } = null!;

        [Parameter] public string? DisplayKey { get; set; }

        [Parameter] public string? NodeId { get; set; }
        [Parameter] public string? CoNodes { get; set; }

        /// <summary>
        /// The raw body of the base-URL request, or "" after a failed status.
        /// </summary>
        public string BaseUrlServiceReport { get; set; } = null!;

        /// <summary>
        /// True while OnParametersSetAsync runs its requests.
        /// </summary>
        bool ShowLoading = false;

        /// <summary>
        /// Set by GetReport, and cleared by any exception in OnParametersSetAsync.
        /// </summary>
        bool IsValidReport = false;

        /// <summary>
        /// The frame is shown only when its Key is non-empty.
        /// </summary>
        OneTimeKey? OneTimeKey { get; set; }

        [Inject] public HttpClient _httpClient { get; set; }
        DashboardDto DashboardDto { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => main =>
            {
                main.OpenElement(2, "main");
                // The loader takes precedence over both the frame and the message.
                if (ShowLoading)
                {
                    main.OpenComponent<MMLoaderGeneric>(3);
                    main.CloseComponent();
                }
                else if (!string.IsNullOrEmpty(DisplayKey) && IsValidReport && !string.IsNullOrEmpty(OneTimeKey?.Key))
                {
                    if (DashboardDto != null && !string.IsNullOrEmpty(DashboardDto.Name))
                    {
                        main.OpenComponent<PageTitle>(4);
                        main.AddAttribute(5, "ChildContent", (RenderFragment)(title => title.AddContent(6, Localizer[DashboardDto.Name].Value)));
                        main.CloseComponent();
                    }
                    main.OpenElement(7, "div");
                    main.OpenElement(8, "iframe");
                    // The frame URL is built from the values loaded in OnParametersSetAsync.
                    main.AddAttribute(9, "src", GetUrlReport());
                    main.AddAttribute(10, "style", "width: 100%;height:800px");
                    main.AddAttribute(11, "role", "presentation");
                    // Combines the localized word "Report" with the dashboard name for screen
                    // readers.
                    main.AddAttribute(12, "aria-label", Localizer["Report"].Value + " " + DashboardDto.Name);
                    main.CloseElement();
                    main.CloseElement();
                }
                else
                {
                    main.OpenElement(13, "div");
                    main.OpenComponent<NoInformationMessage>(14);
                    main.AddAttribute(15, "Type", "info");
                    main.AddAttribute(16, "Message", Localizer["The specified report does not exist or cannot be displayed"].Value);
                    main.CloseComponent();
                    main.CloseElement();
                }
                main.CloseElement();
            }));
            builder.AddAttribute(17, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => redirect =>
            {
                redirect.OpenComponent<SharedUI.Shared.RedirectToLogin>(18);
                redirect.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// ShowLoading covers the three sequential calls; the base URL, the dashboard and the
        /// one-time key must all be ready before the frame URL is built. They run again for each
        /// new route, which may keep this page and change only its parameters.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            ShowLoading = true;
            try
            {
                BaseUrlServiceReport = await GetBaseUrl();
                DashboardDto = await GetReport();
                // Missing route segments default to "1". For example, /dashboards/report/abc gives
                // NodeId "1" and CoNodes "1". The defaults overwrite the parameter properties
                // themselves.
                if (string.IsNullOrEmpty(CoNodes))
                {
                    CoNodes = "1";
                }
                if(string.IsNullOrEmpty(NodeId))
                {
                    NodeId = "1";
                }
                MOneTimeKeyManager = new MOneTimeKeyManager(_httpClient);
                OneTimeKey = await GetOTK();
            }
            catch (Exception e)
            {
                // A failed base-URL or key request shows the message, not a frame.
                Console.WriteLine($"Exception: {e.Message}");
                IsValidReport = false;
            }
            ShowLoading = false;
            await base.OnParametersSetAsync();
        }
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // DashboardDto is null only if an exception came before GetReport returned. Otherwise
            // the breadcrumb entries are added after every render.
            if (DashboardDto != null)
            {
                // The breadcrumb is initialized first, then the two entries are added, and
                // StateChanged notifies listeners of the shared state.
                State.InitBreadCrumIfApply();
                State?.Breadcrumb.AddItem("Dashboards & Reports", "dashboards", true);
                // A null name gives an empty label. The link uses the record's Url, not the
                // DisplayKey.
                State?.Breadcrumb.AddItem(DashboardDto.Name != null ? DashboardDto.Name : "", $"dashboards/report/{DashboardDto.Url}", false);
                State.StateChanged();
            }
            return base.OnAfterRenderAsync(firstRender);
        }
        /// <summary>
        /// Example: base "B", no node segments, dashboard Key "K" and one-time key "T" give
        /// "B/WebReport.aspx?iNodeId=1&amp;coNodes=1&amp;coViewId=K&amp;otk=T". The values are
        /// inserted as they are.
        /// </summary>
        public string GetUrlReport() =>
            $"{BaseUrlServiceReport}/WebReport.aspx?iNodeId={NodeId}&coNodes={CoNodes}&coViewId={DashboardDto?.Key}&otk={OneTimeKey?.Key}";

        /// <summary>
        /// Gets the current report
        /// </summary>
        private async Task<DashboardDto> GetReport()
        {
            // Every path returns this or a parsed DTO, never null. Failures return an empty DTO.
            DashboardDto dashboardDto = new DashboardDto();

            if (string.IsNullOrEmpty(DisplayKey))
            {
                IsValidReport = false;
                return dashboardDto;
            }

            try
            {
                var response = await _httpClient.GetAsync($"api/dashboard/viewbydk?displaykey={Uri.EscapeDataString(DisplayKey)}");
                if (response != null)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        dashboardDto = JsonConvert.DeserializeObject<DashboardDto>(responseBody) ?? new DashboardDto();
                        // A successful response counts as valid only when the record has a Url.
                        IsValidReport = true;
                        if (string.IsNullOrEmpty(dashboardDto.Url))
                        {
                            IsValidReport = false;
                        }
                        return dashboardDto;
                    }
                    else
                    {
                        IsValidReport = false;
                        return dashboardDto;
                    }
                }
                else
                {
                    IsValidReport = false;
                    return dashboardDto;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception: {e.Message}");
                IsValidReport = false;
                return dashboardDto;
            }
        }
        /// <summary>
        /// Falls back to a new OneTimeKey when no manager exists; otherwise returns what
        /// GetOTKAsync gives.
        /// </summary>
        private async Task<OneTimeKey?> GetOTK()
        {
            if(MOneTimeKeyManager == null)
            {
                return new OneTimeKey();
            }
            return await MOneTimeKeyManager?.GetOTKAsync();
        }

        /// <summary>
        /// Returns the raw response body as the base URL, or "" on a failed status, which gives a
        /// relative frame URL. Exceptions are not caught here; OnParametersSetAsync catches them.
        /// </summary>
        private async Task<string> GetBaseUrl()
        {
            var response = await _httpClient.GetAsync("api/fenix/baseurl");
            if (response != null)
            {
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }
    }
}
