/*
 * Shows the explorer page for one node type: a toolbar, the list of nodes and a paginator, plus a
 * debug panel listing the criteria fields. All three children get the same criteria instance from
 * the app state. The toolbar and paginator change that instance in place, and the list reads the
 * change on its next parameter pass. The page subscribes to the state's change event on init and
 * unsubscribes in Dispose. When the type key changes, the shared criteria are reset so the list
 * fetches again from page one.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using SharedUI.Helpers;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Shared.ExploreDatabase
{
    public class NodesByTypeDetail : ComponentBase, IDisposable
    {
        [Inject]
        private MMAppState State { get; set; }
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null;

        private NodesCriteriaDto NodesCriteria { get; set; } = new NodesCriteriaDto();
        [Parameter]
        public string TypeKey { get; set; }

        /// <summary>
        /// Holds the type key the criteria were last reset for. It starts null, so the first
        /// parameter pass with a non-null TypeKey also resets the shared criteria.
        /// </summary>
        public string CurrentTypeKey { get; set; }


        protected override Task OnInitializedAsync()
        {
            // Re-renders whenever the state raises ChangeState. Dispose must remove this handler,
            // or the state keeps a reference to this page and calls StateHasChanged on it after it
            // is gone.
            State.ChangeState += StateHasChanged;
            return base.OnInitializedAsync();
        }
        protected override void OnParametersSet()
        {
            // Another type starts over: page 1 and no search token of the type before, and the
            // list refetches even when this page instance is reused for the new type.
            if (CurrentTypeKey != TypeKey)
            {
                CurrentTypeKey = TypeKey;
                State.NodesCriteria.Page = 1;
                State.NodesCriteria.SearchToken = "";
                // NewFilter is needed because the page number alone may not change. Example: the
                // list showed page 1 of type A, so its last loaded page is 1. Switching to type B
                // sets Page to 1 again, and only this flag makes the list clear its cards and
                // fetch.
                State.NodesCriteria.NewFilter = true;
            }
        }

        /// <summary>
        /// The handler is empty, but a ComponentBase receiver re-renders after handling an
        /// EventCallback. That re-render passes the shared criteria to the list again, where
        /// OnParametersSetAsync sees the NewFilter or NewOrder flag the toolbar set.
        /// </summary>
        private void SetCriteriaHandler(NodesCriteriaDto criteriaInfo)
        {
        }

        /// <summary>
        /// The paginator code including its class cannot be deleted because using it from jquery causes a problem when loading the blazor component
        /// and the table doesnt load
        /// </summary>
        /// <param name="pagerInfo"></param>
        private void PagerHandler(PagerDto pagerInfo)
        {
        }

        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid");

            builder.OpenElement(2, "div");
            // The debug card is always built; d-none only hides it when debug mode is off.
            builder.AddAttribute(3, "class", "mm-debug mm-debug-Paginator " + (State.IsDebugMode ? "" : "d-none"));
            builder.AddMarkupContent(4, "TODO: Add authorization role view.");
            builder.OpenComponent<MMCardGeneric>(5);
            builder.AddAttribute(6, "CardContainerCssClass", "col-md-12");
            // The fragment reads the shared criteria each time the card renders it, so it shows
            // the values current at that render.
            builder.AddAttribute(7, "CardBody", new RenderFragment(body =>
            {
                body.OpenElement(8, "div");
                body.AddAttribute(9, "class", "comment-text");
                body.OpenElement(10, "ul");
                body.AddAttribute(11, "class", "list-group list-group-flush list-group-horizontal");

                body.OpenElement(12, "li");
                body.AddAttribute(13, "class", "list-group-item");
                body.AddContent(14, "Filter by: ");
                body.OpenElement(15, "strong");
                body.AddContent(16, State.NodesCriteria.FilterBy);
                body.CloseElement();
                body.CloseElement();

                body.OpenElement(18, "li");
                body.AddAttribute(19, "class", "list-group-item");
                body.AddContent(20, "Search Token: ");
                body.OpenElement(21, "strong");
                body.AddContent(22, State.NodesCriteria.SearchToken);
                body.CloseElement();
                body.CloseElement();

                body.OpenElement(24, "li");
                body.AddAttribute(25, "class", "list-group-item");
                body.AddContent(26, "Column order: ");
                body.OpenElement(27, "strong");
                body.AddContent(28, State.NodesCriteria.OrderBy.Column);
                body.CloseElement();
                body.CloseElement();

                body.OpenElement(30, "li");
                body.AddAttribute(31, "class", "list-group-item");
                body.AddContent(32, "Order by direction: ");
                body.OpenElement(33, "strong");
                body.AddContent(34, State.NodesCriteria.OrderBy.Direction);
                body.CloseElement();
                body.CloseElement();

                body.OpenElement(36, "li");
                body.AddAttribute(37, "class", "list-group-item");
                body.AddContent(38, "Page: ");
                body.OpenElement(39, "strong");
                body.AddContent(40, State.NodesCriteria.Page);
                body.CloseElement();
                body.CloseElement();

                body.OpenElement(42, "li");
                body.AddAttribute(43, "class", "list-group-item");
                body.AddContent(44, "Page Size: ");
                body.OpenElement(45, "strong");
                body.AddContent(46, State.NodesCriteria.PageSize);
                body.CloseElement();
                body.CloseElement();

                body.OpenElement(48, "li");
                body.AddAttribute(49, "class", "list-group-item");
                body.AddContent(50, "CurrentPageItems: ");
                body.OpenElement(51, "strong");
                body.AddContent(52, State.NodesCriteria.CurrentPageItems);
                body.CloseElement();
                body.CloseElement();

                body.OpenElement(54, "li");
                body.AddAttribute(55, "class", "list-group-item");
                body.AddContent(56, "TotalItems: ");
                body.OpenElement(57, "strong");
                body.AddContent(58, State.NodesCriteria.TotalItems);
                body.CloseElement();
                body.CloseElement();

                body.CloseElement();
                body.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "card");

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "card-header p-0");
            builder.OpenComponent<MMToolBarNodes>(64);
            builder.AddAttribute(65, "SetSearchCriteria", EventCallback.Factory.Create<NodesCriteriaDto>(this, SetCriteriaHandler));
            // The toolbar gets the same instance. It writes OrderBy on init and Page, SearchToken
            // and the NewFilter or NewOrder flag on user input straight into it, then fires
            // SetSearchCriteria.
            builder.AddAttribute(66, "CriteriaDto", State.NodesCriteria);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "card-body table-responsive p-3");
            builder.OpenComponent<NodesByTypeList>(70);
            // The list fetches when Page differs from the page it last loaded, or when NewFilter
            // or NewOrder is set on this shared object.
            builder.AddAttribute(71, "NodesCriteria", State.NodesCriteria);
            builder.AddAttribute(72, "TypeKey", TypeKey);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "card-footer clearfix p-0");
            builder.OpenComponent<MMPaginator>(76);
            builder.AddAttribute(77, "SelectPage", EventCallback.Factory.Create<PagerDto>(this, PagerHandler));
            // PagerHandler is empty, so this page does nothing with the pager data itself. Firing
            // the callback still re-renders this page and passes the shared criteria to the list
            // again.
            builder.AddAttribute(78, "CriteriaDto", State.NodesCriteria);
            builder.AddAttribute(79, "ItemsCount", 6);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
