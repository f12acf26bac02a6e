/*
 * Shows one node type at "/explorer/types/{TypeKey}". Each time parameters are set it builds the
 * breadcrumb, then requests "api/types" through IHttpWrapper with the type key in the query
 * string. A successful response becomes Model, and a header InfoPageVm is built from its name and
 * description. Rendering depends on InfoPage: until a success sets it, the main element stays
 * empty. After that, a dynamic page header and the NodesByTypeDetail component receive the type
 * key. The browser title is the localised type name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Repositories;
using SharedUI.Shared;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.ExploreDatabase;
using System.Net.Http.Json;
using System.Web;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.ExploreDatabase;

namespace SharedUI.Pages.ExploreDatabase
{
    [Route("/explorer/types/{TypeKey}")]
    public class NodeByTypeView : MPageManager
    {
        /// <summary>
        /// Holds the query parameters between calls. The "typekey" entry is overwritten on each
        /// load, so no duplicate keys build up.
        /// </summary>
        private Dictionary<string, string> _datosQuery = new();

        /// <summary>
        /// Any value matching one of these after lowercasing is left out of the query. For example,
        /// "False", "" and "0" are all dropped.
        /// </summary>
        private readonly List<string> _defaults = new()
                                                  {
                                                   "false",
                                                   "",
                                                   "0"
                                                  };

        public NodesVM Model { get; set; } = new NodesVM();
        [Inject]
        public HttpClient? HttpClient { get; set; }

        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources>? Localizer { get; set; } = null;
        [Inject]
        private NavigationManager? NavigationManager { get; set; }
        [Inject]
        private MMAppState? State { get; set; }
        [Inject]
        private IHttpWrapper? Repository { get; set; } = null;

        [Parameter]
        public string? TypeKey { get; set; }
        public InfoPageVm? InfoPage { get; set; } = null;
        /// <summary>
        /// Set to the first segment of the base-relative path on each load.
        /// </summary>
        private string? _section { get; set; } = null;
        protected override async Task OnInitializedAsync()
        {
        }
        /// <summary>
        /// Blazor reuses this instance when navigation only changes TypeKey, so the load runs here
        /// rather than in OnInitializedAsync. That way every new key triggers a fresh load.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await BuildExplorerTypesSimpleBreadcrum();
            await GetTypes();
        }

        private async Task GetTypes()
        {
            try
            {
                // For a URI of base + "explorer/types/ORDER", this yields "explorer/types/ORDER",
                // so the first segment is "explorer".
                var mpath = NavigationManager?.ToBaseRelativePath(NavigationManager.Uri);
                _section = mpath?.Split("/")?.FirstOrDefault();
                
                var query = GetQuery();

                // Error is false only for a success status with a deserialised body. On any other
                // outcome, Model and InfoPage keep their previous values.
                var response = await Repository?.Get<NodesVM>("api/types?" + query);
                if (response?.Error == false)
                {
                    Model = response.Response;
                    // The header and detail appear at least one second after a successful
                    // response, because InfoPage is assigned only after this delay.
                    await Task.Delay(1000);
                    Console.Write("Waiting for types");

                    // Identity, Xpath and SectionKey are fixed. Only the name, title and
                    // description come from the loaded model, with null replaced by "".
                    InfoPage = new InfoPageVm()
                    {
                        Identity = "1",
                        Xpath = "SYSTEM_ROOT",
                        SectionKey = "EXPLORER",
                        Name = Model.TypeName ?? "",
                        Title = Model.TypeName ?? "",
                        Description = Model.Description ?? "",
                        IsSection = false
                    };
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
        }

        /// <summary>
        /// Worked example: TypeKey "Order Line" gives "typekey=Order+Line", because UrlEncode turns
        /// a space into "+". A TypeKey of "0" is filtered out, so the query is empty and the
        /// request goes to "api/types?".
        /// </summary>
        private string GetQuery()
        {

            if (_datosQuery is null) _datosQuery = new();

            _datosQuery["typekey"] = TypeKey;

            return String.Join("&",
                               _datosQuery
                                .Where(x => !_defaults.Contains(x.Value.ToLower()))
                                .Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value)).ToArray());

        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // IStringLocalizer returns the key itself when the resources have no entry for the
            // type name.
            RenderFragment title = content => content.AddContent(2, Localizer[Model.TypeName].Value);

            RenderFragment<AuthenticationState> authorized = context => content =>
            {
                content.OpenElement(6, "main");
                // The header and detail are skipped until a successful load sets InfoPage, but the
                // main element is still opened and closed either way.
                if (InfoPage != null)
                {
                    content.OpenComponent<MMDynamicPageInfo>(7);
                    content.AddAttribute(8, "PageInfo", InfoPage);
                    content.CloseComponent();
                    content.OpenElement(9, "div");
                    content.AddAttribute(10, "class", "row");
                    content.OpenComponent<NodesByTypeDetail>(11);
                    content.AddAttribute(12, "TypeKey", TypeKey);
                    content.CloseComponent();
                    content.CloseElement();
                }
                content.CloseElement();
            };
            RenderFragment<AuthenticationState> notAuthorized = context => content =>
            {
                content.OpenComponent<RedirectToLogin>(14);
                content.CloseComponent();
            };

            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", title);
            builder.CloseComponent();
            builder.OpenComponent<AuthorizeView>(4);
            builder.AddAttribute(5, "Authorized", authorized);
            builder.AddAttribute(13, "NotAuthorized", notAuthorized);
            builder.CloseComponent();
        }
    }
}
