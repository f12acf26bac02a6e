/*
 * Shows a dashboard page: it looks up a dashboard by its route key and embeds the dashboard's
 * report into the page through a JavaScript module. GetDashboard fills DashboardDto and
 * IsValidReport from the dashboard API. On first render the lookup runs again, and when the
 * dashboard has a ReportId, ShowReport fetches the embed data and calls the module.
 * BuildRenderTree reads those same fields: it shows a loader while DashboardDto or the embed data
 * is still null, and an info message when the lookup or embed fails. Users who are not authorized
 * get the login redirect, and the imported module is released on disposal.
 */
using Blazored.Toast.Services;
using Metis.Domain.Common.PBI;
using Metis.WebUI.Shared;
using Metis.WebUI.Shared.Dashboard;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Metis.WebUI.Shared.Authorization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using SharedUI.Helpers;
using Metis.Domain.Common;
using SharedUI.Localization;
using Microsoft.Extensions.Localization;
using SharedUI.Shared.Common;
using System.Web;
using SharedUI.Shared;

namespace SharedUI.Pages.Views
{
    /// <summary>
    /// ReportLayout renders the body for unauthorized users too, so this component makes its own
    /// AuthorizeView check and redirects.
    /// </summary>
    [Layout(typeof(ReportLayout))]
    [Route("/dashboards/dashboard/{Key}")]
    public class DashboardView : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Embed data from the report endpoint. Null means it is still loading, and a non-empty
        /// Error means the embed failed, so the message replaces the loader.
        /// </summary>
        public EmbeddedReportViewModel _embeddedReportVM { get; set; } = null;

        /// <summary>
        /// Comes from the /dashboards/dashboard/{Key} route and is sent escaped as the displaykey
        /// query value.
        /// </summary>
        [Parameter] public string Key { get; set; }

        [Inject] MMAppState State { get; set; } = null!;

        [Inject] NavigationManager NavigationManager { get; set; } = null!;

        [Inject] IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;

        [Inject] IJSRuntime JSRuntime { get; set; } = null!;

        [Inject] private HttpClient HttpClient { get; set; }

        ElementReference PowerBIElement;
        /// <summary>
        /// Imported in ShowReport and released in DisposeAsync.
        /// </summary>
        IJSObjectReference _jsEmbeddedModule;

        DashboardDto DashboardDto { get; set; }
        /// <summary>
        /// Becomes true only after a successful lookup whose DTO has a ReportId.
        /// </summary>
        bool IsValidReport = false;
        /// <summary>
        /// Used as the localizer key, so the English text shows when no translation exists.
        /// </summary>
        private readonly string _msgNoExists = "The dashboard selected does not exist";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(2, "main");
                // IsValidReport is only set true when Key is non-empty, so this branch is taken
                // exactly when Key is set. An empty Key goes straight to the message.
                if (!string.IsNullOrEmpty(Key) || IsValidReport)
                {
                    // DashboardDto is null only until the first lookup finishes, because
                    // GetDashboard always leaves it non-null.
                    if (DashboardDto != null)
                    {
                        if (!string.IsNullOrEmpty(DashboardDto.Name))
                        {
                            content.OpenComponent<PageTitle>(3);
                            // The stored dashboard name is the localizer key, so a name with no
                            // translation shows as stored.
                            content.AddAttribute(4, "ChildContent", (RenderFragment)(title => title.AddContent(5, Localizer[DashboardDto.Name].Value)));
                            content.CloseComponent();
                        }
                        if (!string.IsNullOrEmpty(DashboardDto.ReportId))
                        {
                            // The embed data has not arrived yet.
                            if (_embeddedReportVM == null)
                            {
                                content.OpenComponent<MMLoaderGeneric>(6);
                                content.CloseComponent();
                            }
                            else if (!string.IsNullOrEmpty(_embeddedReportVM.Error))
                            {
                                AddNoInformationMessage(content, 7, Localizer[_msgNoExists].Value);
                            }
                            // Rendered whenever there is a ReportId, beside the loader or the
                            // message, so the module has an element with id embed-container to
                            // fill.
                            content.AddMarkupContent(8, "<div id=\"embed-container\" style=\"width:100%;height:1135px;\"></div>");
                        }
                        else
                        {
                            AddNoInformationMessage(content, 9, Localizer["The specified dashboard does not exist or cannot be displayed"].Value);
                        }
                    }
                    else
                    {
                        content.OpenComponent<MMLoaderGeneric>(10);
                        content.CloseComponent();
                    }
                }
                else
                {
                    AddNoInformationMessage(content, 11, Localizer["The specified dashboard does not exist or cannot be displayed"].Value);
                }
                content.CloseElement();
            }));
            builder.AddAttribute(12, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<SharedUI.Shared.RedirectToLogin>(13);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// OpenRegion gives the inner frames their own sequence space, so the fixed numbers 0 to 3
        /// can be reused at each call site (7, 9 and 11) without clashing with the caller's
        /// numbers.
        /// </summary>
        private static void AddNoInformationMessage(RenderTreeBuilder builder, int sequence, string message)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.OpenComponent<NoInformationMessage>(1);
            builder.AddAttribute(2, "Type", "info");
            builder.AddAttribute(3, "Message", message);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// First lookup, so renders after initialization already have the DTO.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await GetDashboard();
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Fills DashboardDto and IsValidReport. No request is sent for an empty Key.
        /// </summary>
        private async Task GetDashboard()
        {
            if (string.IsNullOrEmpty(Key))
            {
                IsValidReport = false;
                return;
            }
            try
            {
                // The Key is escaped, so characters such as '&' or '#' stay part of its value.
                var response = await HttpClient.GetAsync($"api/dashboard/viewbydk?displaykey={Uri.EscapeDataString(Key)}");
                if (response != null)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        // A body of "null" deserializes to null and becomes an empty DTO. Its
                        // missing ReportId makes IsValidReport false, which leads to the "does not
                        // exist" message.
                        DashboardDto = JsonConvert.DeserializeObject<DashboardDto>(responseBody) ?? new DashboardDto();
                        IsValidReport = !string.IsNullOrEmpty(DashboardDto.ReportId);
                    } else
                    {
                        IsValidReport = false;
                    }
                } else
                {
                    IsValidReport = false;
                }
            } catch (Exception e)
            {
                // The error is only logged. DashboardDto keeps any earlier value, and only the
                // flag is cleared.
                Console.WriteLine($"Exception: {e.Message}");
                IsValidReport = false;
            }
            // A failed lookup also ends the loader, with the "does not exist" message.
            DashboardDto ??= new DashboardDto();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Looks up the dashboard again, replacing the DTO from OnInitializedAsync before
                // deciding whether to embed.
                await GetDashboard();
                // Only a dashboard with a report has the "embed-container" to embed into.
                if (!string.IsNullOrEmpty(DashboardDto?.ReportId))
                {
                    await ShowReport();
                }
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Sets _embeddedReportVM in one of three ways. On success it is the parsed body. On a
        /// failed status it holds the status name as Error, e.g. "NotFound" for 404. On an
        /// exception it holds the exception message. A null response leaves the field unchanged.
        /// </summary>
        private async Task GetEmbeddedVM()
        {
            try
            {
                var response = await HttpClient.GetAsync($"api/powerbi/report?reportId={DashboardDto.ReportId}");
                if (response != null)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        _embeddedReportVM = JsonConvert.DeserializeObject<EmbeddedReportViewModel>(responseBody);
                    }
                    else
                    {
                        // A failed status is an error too, so the message replaces the loader.
                        _embeddedReportVM = new EmbeddedReportViewModel { Error = response.StatusCode.ToString() };
                    }
                }
            } catch (Exception e)
            {
                _embeddedReportVM = new EmbeddedReportViewModel { Error = e.Message };
                Console.WriteLine($"Exception in embedded dashboard: { e.Message}");
            }
        }

        /// <summary>
        /// Calls StateHasChanged itself because it runs from OnAfterRenderAsync, after which Blazor
        /// does not re-render on its own.
        /// </summary>
        async Task ShowReport()
        {
            await GetEmbeddedVM();
            // The module is imported even when the embed data carries an error, so DisposeAsync
            // still has a reference to release.
            _jsEmbeddedModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/SharedUI/interop.js");
            if(_embeddedReportVM != null && string.IsNullOrEmpty(_embeddedReportVM.Error))
            {
                var addDashboardColumnTable = false;
                // The filter variant needs both Table and Column. For example, Table "Sales" with
                // an empty Column falls back to the plain embedReport call.
                if (!string.IsNullOrEmpty(DashboardDto?.Table) && !string.IsNullOrEmpty(DashboardDto?.Column))
                {
                    addDashboardColumnTable = true;
                }
                if (_jsEmbeddedModule != null && addDashboardColumnTable)
                {
                    // Besides the embed values, this also passes Oid and the table and column
                    // names.
                    await _jsEmbeddedModule.InvokeVoidAsync("embedReportFilters", "embed-container", _embeddedReportVM?.ReportId.ToString(), _embeddedReportVM?.EmbedUrl, _embeddedReportVM?.AccessToken, _embeddedReportVM?.Oid, DashboardDto?.Table, DashboardDto?.Column, DashboardDto?.FilterPaneEnabled);
                }
                if (_jsEmbeddedModule != null && !addDashboardColumnTable)
                {
                    await _jsEmbeddedModule.InvokeVoidAsync("embedReport", "embed-container", _embeddedReportVM?.ReportId.ToString(), _embeddedReportVM?.EmbedUrl, _embeddedReportVM?.AccessToken, DashboardDto?.FilterPaneEnabled);
                }
            }
            // Also after an embed error or a failed lookup, so the message replaces the loader.
            StateHasChanged();
        }

        /// <summary>
        /// Releases the JS module reference if ShowReport imported it; otherwise there is nothing
        /// to release.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (_jsEmbeddedModule != null)
                await _jsEmbeddedModule.DisposeAsync();
        }
    }
}
