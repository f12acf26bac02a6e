/*
 * Copies the route's search phrase and category onto the shared app state's search criteria and
 * keeps this component redrawing whenever that state announces a change. It subscribes
 * StateHasChanged to the state's ChangeState event when initialized and removes it on disposal.
 * Each parameter update restarts the search from a clean slate.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Metis.WebUI.Shared.Common;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using System.Threading.Tasks;
using SharedUI.Shared.Common.Utilities;
using Metis.WebUI.Shared.Nodes;
using System.Net.Http.Json;
using Microsoft.JSInterop;
using System;

namespace SharedUI.Shared.SearchGlobal
{
    public partial class SearchByParameterLayout : IDisposable
    {
        #region parameters
        [Inject]
        private MMAppState State { get; set; }

        [Parameter]
        public string SearchParameter { get; set; }

        [Parameter]
        public string SearchCategory { get; set; }

        #endregion

        private NodesCriteriaDto NodesCriteria { get; set; } = new NodesCriteriaDto();
        #region methods

        protected override Task OnInitializedAsync()
        {
            State.ChangeState += StateHasChanged;
            return base.OnInitializedAsync();
        }

        protected override void OnParametersSet()
        {
            // Each new parameter set is a fresh search: back to page 1, counts cleared, and
            // NewFilter raised, which SearchResultsList answers by dropping its shown results and
            // fetching again.
            State.SearchCriteria.Page = 1;
            State.SearchCriteria.SearchToken = SearchParameter;
            State.SearchCriteria.FilterBy = SearchCategory;
            State.SearchCriteria.CurrentPageItems = 0;
            State.SearchCriteria.TotalItems = 0;
            State.SearchCriteria.NewFilter = true;
            State.StateChanged();
        }

        private void SetCriteriaHandler(NodesCriteriaDto criteriaInfo)
        {
        }

        private void PagerHandler(PagerDto pagerInfo)
        {
        }

        #endregion

        /// <summary>
        /// Removes the handler added in OnInitializedAsync so the shared state stops calling
        /// StateHasChanged on a component that is gone.
        /// </summary>
        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }
    }
}
