/*
 * Admin page that shows per-type cache counts and lets users who pass the OnlySupersAllowed policy
 * clear the cache through the backend API. Initialization fetches the counts from api/admin/cache
 * into _cacheInfo. The render tree shows a loader while _loading is true; otherwise it shows a
 * clear button, one card per entry and, once a clearing has been tried, an alert chosen by
 * _cleared. Clicking the button calls api/admin/cache/clear, stores the outcome, then fetches the
 * counts again so the cards show the new state. Each async step resets _loading in a finally block
 * and calls StateHasChanged, so the loader is removed even if a request throws.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Net.Http;
using Metis.Domain.Common.Extensions;
using System.Net.Http.Json;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using Metis.Domain.Cache;

namespace SharedUI.Pages.Admin.Cache
{
    /// <summary>
    /// Only the path is fixed here; who sees the content is decided by the AuthorizeView inside the
    /// render tree, not by this attribute.
    /// </summary>
    [Route("/admin/cache")]
    public class Cache : MPageManager
    {
        #region Blazor Inject
            [Inject] IStringLocalizer<Localization.Resources> Localizer { get; set; } = null!;
            [Inject] HttpClient Http { get; set; } = null!;
        #endregion
        #region Variables

            /// <summary>
            /// Holds the entries from the last fetch; it starts empty and is set to a new empty
            /// list on a failed status or a null JSON body, so the card loop always gets a list.
            /// </summary>
            private IList<CacheTypesInfo> _cacheInfo { get; set; } = new List<CacheTypesInfo>();
            /// <summary>
            /// Three states: null until the button is first used, which hides the result alert;
            /// true or false then picks the success or failure message.
            /// </summary>
            private bool? _cleared { get; set; } = null;
            /// <summary>
            /// While true, the authorized content shows only the loader, so the button and cards
            /// are not rendered.
            /// </summary>
            private bool _loading { get; set; } = false;
        #endregion
        #region Rendering
        /// <summary>
        /// Builds the page: the clear button, one card per cache type and the result of the last clearing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer["Cache management"].Value)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n");
            // The named policy decides whether the Authorized or NotAuthorized fragment is
            // rendered; neither fragment reads the authentication state passed to it.
            builder.OpenComponent<AuthorizeView>(4);
            builder.AddAttribute(5, "Policy", "OnlySupersAllowed");
            builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
            // The numbers 7 to 45 belong to BuildAuthorizedContent, so this fragment continues at
            // 46; each sequence number is a fixed constant at its call site so the renderer can
            // match frames between renders.
            builder.AddAttribute(46, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(47, "div");
                content.AddAttribute(48, "class", "alert alert-warning");
                content.AddContent(49, Localizer["This is only for aministration purposes. Sorry, you don't have the right role."].Value);
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void BuildAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(7, "main");
            builder.OpenComponent<MMPageInfo>(8);
            builder.AddAttribute(9, "PageName", "CACHE");
            builder.AddAttribute(10, "Description", "Cache management");
            builder.CloseComponent();
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "container-fluid");
            // The loader replaces the whole block, so the clear button cannot be clicked while
            // _loading is true.
            if (_loading)
            {
                builder.OpenComponent<MMLoaderGeneric>(14);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "row");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "col col-md-4");
                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "class", "btn btn-warning");
                // Because the callback is created with this component as receiver, the page
                // re-renders when ClearCacheAsync completes, on top of the StateHasChanged calls
                // inside it.
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearCacheAsync));
                builder.AddContent(22, Localizer["Clear cache"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(23, "<hr>");
                builder.AddMarkupContent(24, "<div class=\"row\"><div class=\"col\"><h4>Mercury</h4></div></div>");
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "row row-cols-1 row-cols-md-6");
                // Each entry becomes one card, with KeyType as the title and Count as the large
                // centred number; an empty list leaves only the empty row container.
                foreach (CacheTypesInfo c in _cacheInfo)
                {
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "col");
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "card");
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "card-body");
                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, "class", "card-title");
                    builder.AddContent(35, c.KeyType);
                    builder.CloseElement();
                    builder.OpenElement(37, "h4");
                    builder.AddAttribute(38, "class", "card-text text-center");
                    builder.AddContent(39, c.Count);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (_cleared.HasValue)
                {
                    builder.AddMarkupContent(40, "<p></p>");
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "row");
                    builder.OpenElement(43, "div");
                    builder.AddAttribute(44, "class", "alert alert-info");
                    builder.AddContent(45, _cleared.Value
                        ? Localizer["Cache cleared succefully"].Value
                        : Localizer["There was a problem with cache cleaning"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion
        #region Events
        /// <summary>
        /// _loading is set before the fetch so a render during the await shows the loader.
        /// GetCacheInfo clears the flag in its own finally, so the loader is already gone while the
        /// base initialization and breadcrumb run; this finally covers the case where any of these
        /// steps throws.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                _loading = true;
                await GetCacheInfo();
                await base.OnInitializedAsync();

                await BuildSectionBreadcrum();
            }
            finally
            {
                _loading = false;
                StateHasChanged();
            }
        }
        /// <summary>
        /// Gets the cache info.
        /// </summary>
        /// <returns></returns>
        private async Task GetCacheInfo()
        {
            try
            {
                _loading = true;

                // A non-success status leaves an empty list instead of throwing; an exception from
                // the request itself still propagates after the finally block runs.
                HttpResponseMessage response = await Http.GetAsync($"api/admin/cache");

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    // A JSON body of null deserializes to null and is replaced by an empty list on
                    // the next line.
                    IList<CacheTypesInfo>? c = await response.Content.ReadFromJsonAsync<IList<CacheTypesInfo>>();
                    _cacheInfo = c ?? new List<CacheTypesInfo>();
                }
                else
                {
                    _cacheInfo = new List<CacheTypesInfo>();
                }
            }
            finally
            {
                _loading = false;
                StateHasChanged();
            }
        }
        /// <summary>
        /// Clears the cache chache async.
        /// </summary>
        /// <returns></returns>
        private async Task ClearCacheAsync()
        {
            try
            {
                _loading = true;

                // The clearing is started with a GET request; the body of a successful response is
                // turned into a boolean by ToValidBoolean, and that value picks the alert.
                HttpResponseMessage response = await Http.GetAsync($"api/admin/cache/clear");

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    _cleared = result.ToValidBoolean();
                }
                else
                {
                    // A non-success status counts as a failed clearing. An exception before this
                    // point leaves _cleared at its previous value.
                    _cleared = false;
                }

                // Recargar información de caché
                await GetCacheInfo();
            }
            finally
            {
                // GetCacheInfo has normally cleared the flag already; this also covers a clear
                // request that throws before the refetch.
                _loading = false;
                StateHasChanged();
            }
        }
        #endregion
    }
}
