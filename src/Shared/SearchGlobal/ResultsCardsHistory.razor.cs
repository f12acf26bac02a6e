/*
 * Holds the parameters for a list of past searches and builds relative links to the search results
 * route from a search category and phrase.
 */
using Metis.WebUI.Shared.SearchGlobal;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using System.Collections.Generic;
using System.Web;

namespace SharedUI.Shared.SearchGlobal
{
    public partial class ResultsCardsHistory
    {
        #region Parameters

        [Parameter]
        public string Color { get; set; }

        [Parameter]
        public List<NodeSearchHistoryDto> NodesSearch { get; set; } = new List<NodeSearchHistoryDto>();

        #endregion

        #region methods 
        /// <summary>
        /// Both values are URL-encoded so spaces or slashes stay inside one route segment; e.g.
        /// category "All" and phrase "a b" give searchresults/category/All/terms/a+b.
        /// </summary>
        private string BuildSearchResultsUrl(string searchCategory, string searchPhrase)
        {
            var encodedSearchCategory = HttpUtility.UrlEncode(searchCategory);
            var encodedSearchPhrase = HttpUtility.UrlEncode(searchPhrase);
            return $"searchresults/category/{encodedSearchCategory}/terms/{encodedSearchPhrase}";
        }
        #endregion
    }
}
