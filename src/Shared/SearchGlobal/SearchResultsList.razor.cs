/*
 * Loads and shows global search results for a phrase and category, and opens a node's detail route
 * when one is picked by click or Enter. OnParametersSetAsync decides whether to fetch by comparing
 * the page it last loaded with the criteria's page and by checking the NewFilter and NewOrder
 * flags. GetSearchResults sanitizes the token, marks the shared criteria as loading, requests one
 * page from the server, and copies the item counts back. RessetSearchPorcess then clears every
 * flag so the next change can start another load.
 */
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.ExploreDatabase;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Localization;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using static System.String;
using System.Text.RegularExpressions;

namespace SharedUI.Shared.SearchGlobal
{
    public partial class SearchResultsList
    {
        #region variables
        public List<MNodeDto> Results;

        private IDictionary<string, object> _additionalParameters;

        #endregion

        #region parameters
        [Inject]
        private MMAppState State { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        public HttpClient Http { get; set; } = null;

        [Parameter]
        [EditorRequired]
        public NodesCriteriaDto SearchCriteria { get; set; } = null;

        [Inject]
        private IJSRuntime JS { get; set; }

        [Parameter]
        public string Phrase { get; set; }

        [Parameter]
        public string Category { get; set; }

        #endregion

        #region properties

        public NodesVM Nodes { get; set; } = new NodesVM();
        /// <summary>
        /// Regex character class; every listed mark is stripped from the token. Inside it, ",-." is
        /// a range from comma to period, which covers exactly those same three characters.
        /// </summary>
        private const string _coCharactersInvalids = "[!\"#$%&'()*+,-.:;<=>¿?@^_`{|}~]";

        /// <summary>
        /// Page of the results now held; starting at 0 makes the first pass with a valid phrase
        /// differ from the criteria page and fetch.
        /// </summary>
        private int CurrentPage { get; set; } = 0;
        /// <summary>
        /// Turns true once a server response has been received and never goes back to false here.
        /// </summary>
        public bool _showInitialAlert = false;
        #endregion 

        #region methods

        protected override async Task OnInitializedAsync()
        {
            // With CurrentPage still 0, forcing page 1 ensures the first valid parameter pass
            // loads page 1.
            SearchCriteria.Page = 1;
            State.StateChanged();
        }

        protected override async Task OnParametersSetAsync()
        {
            // A phrase shorter than two characters after trimming, e.g. " a ", counts as no search
            // and gives an empty list without a request.
            bool isInvalidPhrase = IsNullOrEmpty(Phrase) || Phrase.Trim().Length < 2;

            if (!isInvalidPhrase)
            {
                // A page change wins and returns early; GetSearchResults clears any NewFilter or
                // NewOrder flag as part of the same load.
                if (CurrentPage != SearchCriteria.Page)
                {
                    await GetSearchResults();
                    return;
                }

                if (SearchCriteria.NewFilter || SearchCriteria.NewOrder)
                {
                    // A new filter blanks the list (null, unlike an empty list) and aligns
                    // CurrentPage so the page check stays quiet; a new order alone keeps the old
                    // list visible until the fetch returns.
                    if (SearchCriteria.NewFilter)
                    {
                        Results = null;
                        CurrentPage = SearchCriteria.Page;
                    }

                    await GetSearchResults();
                }
            }
            else
                Results = new List<MNodeDto>();
        }

        private async Task GetSearchResults()
        {
            // LoadingFlag stops overlapping requests while one is in flight. The finally below
            // clears it through RessetSearchPorcess even when the request throws.
            if (SearchCriteria.LoadingFlag)
                return;

            try
            {
                // Sanitizing comes before the empty-token check, so a token of only punctuation
                // such as "??" ends up empty and takes the no-request branch.
                EnsureValidPhrase();
                SearchCriteria.isLoadingSearch = true;
                SearchCriteria.LoadingFlag = true;
                SearchCriteria.Processing = true;
                State.StateChanged();

                if (string.IsNullOrEmpty(SearchCriteria.SearchToken))
                {
                    Nodes = new NodesVM();
                    Nodes.Types = new List<MNodeDto>();
                    CurrentPage = 1;
                    Results = Nodes.Types;
                    RessetSearchPorcess();
                }
                else
                {
                    // Criteria go as JSON in the query string; each value is URL-encoded.
                    Nodes = await Http.GetFromJsonAsync<NodesVM>($"api/searchglobal/getsearchresults?phrase={Uri.EscapeDataString(Phrase)}&category={Uri.EscapeDataString(Category)}&criteria={Uri.EscapeDataString(JsonConvert.SerializeObject(SearchCriteria))}");

                    // Counts are written back so anything reading the criteria sees this page's
                    // item count and the server's total.
                    Results = Nodes.Types;
                    CurrentPage = SearchCriteria.Page;
                    SearchCriteria.CurrentPageItems = Results.Count;
                    SearchCriteria.TotalItems = Nodes.TotalItems;
                    RessetSearchPorcess();
                    State.StateChanged();
                    _showInitialAlert = true;
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Sends the user through sign-in when no access token can be had; the current
                // results are left as they were.
                exception.Redirect();
            }
            finally
            {
                RessetSearchPorcess();
            }
        }

        /// <summary>
        /// Also clears NewFilter and NewOrder, so a finished or failed load is not started again by
        /// the same flags on the next parameter pass.
        /// </summary>
        private void RessetSearchPorcess()
        {
            SearchCriteria.NewFilter = false;
            SearchCriteria.NewOrder = false;
            SearchCriteria.LoadingFlag = false;
            SearchCriteria.isLoadingSearch = false;
            SearchCriteria.Processing = false;
        }

        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null;

        /// <summary>
        /// Sets the node as current, then navigates; e.g. category "All", phrase "a b", type key T
        /// and oid 5 give /searchresults/category/All/terms/a+b/types/T/5. A null phrase leaves the
        /// terms segment empty.
        /// </summary>
        private void SelectNode(MNodeDto node)
        {
            State?.SetCurrentNode(node);
            var typeKey = node.TypeKey;
            var  encodedPhrase = WebUtility.UrlEncode(Phrase)?? "";
            Navigation.NavigateTo($"/searchresults/category/{WebUtility.UrlEncode(Category)}/terms/{encodedPhrase}/types/{typeKey}/{node.Oid}");
        }

        private void EnsureValidPhrase()
        {
            // Remove  special Characters
            string sanitizedSearchToken = Regex.Replace(SearchCriteria.SearchToken, _coCharactersInvalids, Empty);
            SearchCriteria.SearchToken = sanitizedSearchToken;
            // Phrase is overwritten as well, so both the request and later navigation use the
            // stripped text.
            Phrase = sanitizedSearchToken;
        }

        /// <summary>
        /// Calls the JavaScript function generics.focusHeader with the element id without awaiting
        /// it.
        /// </summary>
        protected void SetFocus(string idElement) => JS?.InvokeVoidAsync("generics.focusHeader", idElement);

        /// <summary>
        /// Either Enter key opens the node; all other keys are ignored.
        /// </summary>
        public void Enter(KeyboardEventArgs e, MNodeDto node)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                SelectNode(node);
            }
        }

        #endregion

    }
}
