using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Metis.WebUI.Shared.Common;
using SharedUI.Localization;
using SharedUI.Helpers;
using SharedUI.Shared.Common;

namespace SharedUI.Shared.ExploreDatabase
{
    /// <summary>
    /// Toolbar above the node list: hosts the search filter and the column ordering, and pushes
    /// every change into the shared criteria object before handing it to the parent through
    /// SetSearchCriteria.
    /// </summary>
    public class MMToolBarNodes : ComponentBase, IDisposable
    {
        [Inject]
        private MMAppState State { get; set; }
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null;

        /// <summary>
        /// When true the container gets the "collapse" class, so toggling starts from the expanded
        /// state on wide layouts.
        /// </summary>
        private bool IsCollapse = false;
        /// <summary>
        /// The filters by type and search token used to filter the items in the table
        /// </summary>
        public NodesCriteriaDto CompleteFilter { get; set; } = new NodesCriteriaDto();
        /// <summary>
        /// The criteria to search the nodes. This information was shared by Sections/Folders to the Search component to build the filter and perform the search
        /// </summary>
        [Parameter]
        public NodesCriteriaDto CriteriaDto { get; set; }
        /// <summary>
        /// Function to set the criteria to be used
        /// </summary>
        [Parameter]
        public EventCallback<NodesCriteriaDto> SetSearchCriteria { get; set; }

        /// <summary>
        /// The current column used to order the items. This information was shared by Sections/Folders to the Search component to filter the items
        /// </summary>
        [Parameter]
        public string OrderByColumn { get; set; }
        /// <summary>
        /// The current direction used to order the items. This information was shared by Sections/Folders to the Search component to filter the items
        /// </summary>
        [Parameter]
        public string OrderByDirection { get; set; }

        /// <summary>
        /// Event triggered by the componentt
        /// </summary>
        private void OnCollapse()
        {
            IsCollapse = !IsCollapse;
        }
        protected override async Task OnInitializedAsync()
        {
            // Re-render whenever the shared app state announces a change; Dispose removes the same
            // handler, so the subscription must stay paired with it.
            State.ChangeState += StateHasChanged;
            // CriteriaDto is written to, not replaced, so it must be non-null before
            // initialisation; when OrderByColumn or OrderByDirection are not supplied this stores
            // null into the shared criteria.
            CriteriaDto.OrderBy.Column = OrderByColumn;
            CriteriaDto.OrderBy.Direction = OrderByDirection;
            //send filter information to object that is listening this event, the parent of this component
            await SetSearchCriteria.InvokeAsync(CriteriaDto);
        }

        /// <summary>
        /// Event to catch the ordering set, by the columns on table header, call search to filter the items
        /// </summary>
        /// <param name="orderByInfo"></param>
        private void OnOrderByHandler(OrderBy orderByInfo)
        {
            // Only the ordering fields are copied, so page and search token stay as they were when
            // the user changes the sort.
            CriteriaDto.OrderBy.Column = orderByInfo.Column;
            CriteriaDto.OrderBy.Direction = orderByInfo.Direction;
            // NewOrder tells the list to fetch again even if the page number did not change; the
            // list clears it after a successful fetch.
            CriteriaDto.NewOrder = true;
            // Not awaited, so the handler returns before the parent has finished handling the new
            // criteria.
            SetSearchCriteria.InvokeAsync(CriteriaDto);
        }
        /// <summary>
        /// Event to catch the search information set by user and call search
        /// </summary>
        /// <param name="criteria"></param>
        private void OnFilteringHandler(NodesCriteriaDto criteria)
        {
            // The filter decides the page it wants, usually a restart, and the list refetches when
            // this page differs from the last one loaded.
            CriteriaDto.Page = criteria.Page;
            CriteriaDto.SearchToken = criteria.SearchToken;
            // NewFilter also makes the list drop its current items so the loading placeholder
            // shows until the new result arrives.
            CriteriaDto.NewFilter = true;
            SetSearchCriteria.InvokeAsync(CriteriaDto);
        }

        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }

        /// <summary>
        /// Sequence numbers must stay unique and fixed per position for Blazor's diff; gaps are
        /// fine but reusing a number in another branch confuses the diff.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "navbar navbar-expand-lg");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "navbar-toggler");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "data-toggle", "collapse");
            builder.AddAttribute(6, "data-target", "#nodes-tools-container");
            builder.AddAttribute(7, "aria-controls", "nodes-tools-container");
            builder.AddAttribute(8, "aria-expanded", "false");
            builder.AddAttribute(9, "aria-label", "Toggle navigation");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCollapse));
            builder.AddMarkupContent(11, "<i class=\"fa-solid fa-bars\"></i>");
            builder.CloseElement();

            builder.OpenElement(13, "div");
            // The leading space is harmless when not collapsed, giving " navbar-collapse".
            builder.AddAttribute(14, "class", (IsCollapse ? "collapse" : "") + " navbar-collapse");
            builder.AddAttribute(15, "id", "nodes-tools-container");

            builder.OpenElement(16, "ul");
            builder.AddAttribute(17, "class", "navbar-nav mr-auto mt-2 mt-lg-0");
            builder.OpenElement(18, "li");
            // Category and dashboard filtering are turned off here; only the free-text search is
            // enabled for this section.
            builder.OpenComponent<NodeFilter>(19);
            builder.AddAttribute(20, "Filtering", EventCallback.Factory.Create<NodesCriteriaDto>(this, OnFilteringHandler));
            builder.AddAttribute(21, "FilterByCategory", false);
            builder.AddAttribute(22, "FilterByDashboard", false);
            builder.AddAttribute(23, "TitleSearch", Localizer["Search Items"].Value);
            builder.AddAttribute(24, "EnableSearch", true);
            builder.AddAttribute(25, "Section", "ExploreDatabase");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.OpenComponent<NodesOrder>(28);
            builder.AddAttribute(29, "Ordering", EventCallback.Factory.Create<OrderBy>(this, OnOrderByHandler));
            builder.AddAttribute(30, "View", "Explorer");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
