/*
 * Fetches the nodes of one type from the explore-database API and renders each as a card with
 * initials, name, modified date and a View Details link that opens the node. The criteria object
 * arrives as a parameter and is shared with the toolbar and paginator around it. The component
 * decides when to fetch by comparing the current page with the last loaded page and by reading the
 * new-filter and new-order flags others set. A fetch writes busy flags, counts and totals back
 * onto that object, and the next render announces the result through a hidden live region.
 */
using Metis.WebUI.Shared.Nodes;
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.ExploreDatabase;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using System.Net.Http.Json;
using SharedUI.Localization;
using SharedUI.Helpers;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Shared.ExploreDatabase
{
    public class NodesByTypeList : ComponentBase
    {
        [Inject]
        public HttpClient Http { get; set; } = null;

        [Inject]
        private MMAppState State { get; set; }
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null;

        [Inject]
        private NavigationManager Navigation { get; set; }
        /// <summary>
        /// The criteria used to get the nodes
        /// </summary>
        [Parameter]
        [EditorRequired]
        public NodesCriteriaDto NodesCriteria { get; set; }
        /// <summary>
        /// The NodeViewModel containing the collection of nodes and filter information
        /// </summary>
        public NodesVM Nodes { get; set; } = new NodesVM();
        /// <summary>
        /// Holds the cards for the current result. Null renders the loading card, and an empty list
        /// renders the no-information message.
        /// </summary>
        public List<MNodeDto>? Types;
        /// <summary>
        /// Current page selected by paginator
        /// </summary>
        private int CurrentPage { get; set; } = 0;

        /// <summary>
        /// Set after each successful fetch and cleared by the render that emits the alert, so each
        /// fetch is announced once.
        /// </summary>
        public bool _showInitialAlert = false;
        [Parameter]
        public string TypeKey { get; set; }

        /// <summary>
        /// Rebuilt for every card in the render loop. Each card receives its own dictionary when
        /// AddAttribute runs, so the later reassignments leave earlier cards unchanged.
        /// </summary>
        private IDictionary<string, object> _additionalParameters;

        protected override async Task OnInitializedAsync()
        {
            // Page starts at 1 while CurrentPage is 0, so the first OnParametersSetAsync sees a
            // page change and fetches.
            NodesCriteria.Page = 1;
            State.StateChanged();
        }

        /// <summary>
        /// Currentpage holds the value for the previous page because the component has the criteria as a parameter
        /// if the new page is different to the previous, set the new criteria and call OnParametersSetAsync which call search
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Example: after page 2 loads, CurrentPage is 2. If the criteria now say Page 3, this
            // branch fetches page 3 and leaves the old cards on screen while it waits.
            if (CurrentPage != NodesCriteria.Page)
            {
                await GetNodesByTypes();
            }
            else if (NodesCriteria.NewFilter || NodesCriteria.NewOrder)
            {
                // Only a new filter clears Types, so the loading card replaces the stale cards. A
                // new order keeps the current cards until the sorted ones arrive.
                if (NodesCriteria.NewFilter)
                    Types = null;
                await GetNodesByTypes();
            }
        }


        /// <summary>
        /// Gets the node and call to ShowMessageEvent to raise the notification to the container
        /// </summary>
        private async Task GetNodesByTypes()
        {
            //Double click with loading flag after second click no search is performed
            if (NodesCriteria.LoadingFlag) return;
            // LoadingFlag guards against a second overlapping fetch; the finally below releases the
            // busy flags even when the request throws, so a later search or page fetches again.
            try
            {
                // The flag lives on the shared criteria object, so a running fetch blocks any
                // other fetch on the same instance until the finally clears it. The early return
                // sits outside the try, so a skipped call never clears the flag of the running
                // fetch.
                NodesCriteria.LoadingFlag = true;
                NodesCriteria.isLoadingSearch = true;
                NodesCriteria.isSearchButtonDisabled = true;
                NodesCriteria.Processing = true;

                // Called before the await, so any re-render it causes shows the busy flags while
                // the request is in flight.
                State.StateChanged();
                // The whole criteria object is serialized to JSON and URL-escaped into the query
                // string. A non-success status makes GetFromJsonAsync throw an exception that the
                // catch below does not match, so it leaves this method after the finally runs.
                Nodes = await Http.GetFromJsonAsync<NodesVM>($"api/exploredatabase/getnodesbytype?typekey={TypeKey}&criteria={Uri.EscapeDataString(JsonConvert.SerializeObject(NodesCriteria))}");


                Types = Nodes.Types;

                // Updated only after a successful response. A failed fetch leaves the old value,
                // and the next parameter pass tries the same page again.
                CurrentPage = NodesCriteria.Page;

                // The counts are written onto the shared criteria, so the debug panel and any
                // other holder of the object can read them.
                NodesCriteria.CurrentPageItems = Nodes.Types.Count();

                NodesCriteria.TotalItems = Nodes.TotalItems;
                NodesCriteria.NewFilter = false;
                NodesCriteria.NewOrder = false;
                // Clearing the flags before State.StateChanged lets the re-render it causes show
                // the idle state. The finally repeats this for the failing path.
                NodesCriteria.LoadingFlag = false;
                NodesCriteria.isLoadingSearch = false;
                NodesCriteria.isSearchButtonDisabled = false;
                NodesCriteria.Processing = false;
                State.StateChanged();
                _showInitialAlert = true;

            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect sends the browser to the sign-in flow carried by the exception, and the
                // fetch ends with no data.
                exception.Redirect();
            }
            finally
            {
                NodesCriteria.LoadingFlag = false;
                NodesCriteria.isLoadingSearch = false;
                NodesCriteria.isSearchButtonDisabled = false;
                NodesCriteria.Processing = false;
            }
        }
        private void SelectNode(MNodeDto node)
        {
            // The node is stored in the app state before navigating, so it is already set when the
            // route for this type and node Oid loads.
            State?.SetCurrentNode(node);
            Navigation.NavigateTo($"/explorer/types/{TypeKey}/{node.Oid}");
        }

        public void Enter(KeyboardEventArgs e, MNodeDto node)
        {
            // Code names the physical key, so both the main and the keypad Enter keys open the
            // node; every other key is ignored.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                SelectNode(node);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");

            if (Types == null)
            {
                builder.OpenComponent<MMSmallCardLoading>(6);
                builder.CloseComponent();
            }
            else if (Types.Count > 0)
            {
                foreach (var node in Types)
                {
                    string _initial = "";
                    // Takes the first letter of each space-separated word, e.g. "Sales Order Line"
                    // gives "SOL"; empty words (two spaces in a row, an empty name) are skipped.
                    foreach (var word in node.TypeName.Split(" ", StringSplitOptions.RemoveEmptyEntries))
                    {
                        _initial += word.Substring(0, 1);
                    }

                    _additionalParameters = new Dictionary<string, object>();
                    _additionalParameters.Add("aria-label", node.TypeName + ", " + node.Name);
                    _additionalParameters.Add("role", "group");
                    _additionalParameters.Add("style", "height:18rem");

                    builder.OpenComponent<MMCardGeneric>(7);
                    builder.AddAttribute(8, "CardContainerCssClass", "col-md-6");
                    builder.AddAttribute(9, "AdditionalParameters", _additionalParameters);
                    // The fragment runs later, when the card renders. It captures node and
                    // _initial, which are new on each loop pass, so each card shows its own
                    // values.
                    builder.AddAttribute(10, "CardBody", new RenderFragment(body =>
                    {
                        body.OpenElement(11, "div");
                        body.AddAttribute(12, "class", "row");
                        body.AddAttribute(13, "style", "height:3rem;");
                        body.OpenElement(15, "div");
                        body.AddAttribute(16, "class", "col-6");
                        body.OpenElement(18, "div");
                        body.AddAttribute(19, "class", "d-flex");
                        body.AddAttribute(20, "aria-hidden", "true");
                        body.OpenComponent<MMCircleInitials>(22);
                        // At most four initials are shown. Example: "Sales Order Line Item Detail"
                        // gives "SOLID", which is cut to "SOLI". Shorter strings are kept whole.
                        body.AddAttribute(23, "Initials", _initial?.Substring(0, Math.Min(4, _initial.Length)));
                        body.AddAttribute(24, "ColorText", "black");
                        body.AddAttribute(25, "ColorBackground", "#B975B7");
                        body.CloseComponent();
                        body.OpenElement(27, "div");
                        body.AddAttribute(28, "class", "card-task-item");
                        body.AddContent(30, node.TypeName);
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();

                        body.OpenElement(32, "div");
                        body.AddAttribute(33, "class", "row");
                        body.AddAttribute(34, "style", "font-weight:bold;height:3rem");
                        body.OpenElement(36, "div");
                        body.AddAttribute(37, "class", "col-12");
                        body.AddAttribute(38, "aria-label", node.Name);
                        body.AddContent(40, node.Name);
                        body.CloseElement();
                        body.CloseElement();

                        body.AddMarkupContent(41, "<div class=\"dt-button-spacer\" style=\"height:7rem;\"></div>");

                        body.OpenElement(42, "div");
                        body.AddAttribute(43, "class", "row");
                        body.AddAttribute(44, "aria-hidden", "true");
                        body.AddAttribute(45, "style", "height:2rem");
                        body.AddMarkupContent(47, "<div class=\"col-2\"></div>");
                        body.OpenElement(48, "div");
                        body.AddAttribute(49, "class", "col-10");
                        body.OpenElement(51, "span");
                        body.AddAttribute(52, "style", "color:#4d4d4d");
                        body.AddAttribute(53, "class", "float-end");
                        body.AddMarkupContent(55, "<i class=\"fa-solid fa-calendar\"></i>\r\n");
                        body.AddContent(56, node.ModifiedTimeZone.ToShortDateString());
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();
                    }));
                    builder.AddAttribute(57, "CardFooter", new RenderFragment(footer =>
                    {
                        footer.OpenElement(58, "div");
                        footer.AddAttribute(59, "class", "card-footer-node card-focus-view-details");
                        footer.AddAttribute(60, "tabindex", "0");
                        // Each lambda captures this loop's node, so each footer opens its own
                        // node. onkeypress goes through Enter, so the keyboard triggers the same
                        // action as a click.
                        footer.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectNode(node)));
                        footer.AddAttribute(62, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => Enter(e, node)));
                        footer.AddAttribute(63, "style", "cursor: pointer;");
                        footer.AddAttribute(64, "role", "button");
                        footer.AddAttribute(65, "aria-label", node.Name + " View Details");
                        footer.AddContent(67, "View Details");
                        footer.CloseElement();
                    }));
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.OpenComponent<NoInformationMessage>(68);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();

            // The element is emitted for one render only, because the flag is cleared right after
            // and the next render drops it. Example: 12 results for the token "abc" give "12 items
            // found for 'abc'.". Opacity 0 keeps it out of sight, while the role and aria-live
            // attributes mark it for assistive technology.
            if (_showInitialAlert)
            {
                string alertMessage = $"{Nodes.TotalItems} items found for '{NodesCriteria.SearchToken}'.";
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "role", "alert");
                builder.AddAttribute(71, "aria-live", "assertive");
                builder.AddAttribute(72, "aria-busy", "false");
                builder.AddAttribute(73, "style", "opacity:0;");
                builder.AddAttribute(74, "aria-label", alertMessage);
                builder.CloseElement();
                _showInitialAlert = false;
            }
        }
    }
}
