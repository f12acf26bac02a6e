/*
 * Shows the views of a workflow node named by a workflow key, with an optional step key and rule
 * key from the route. Each parameter set calls LoadPath, which builds the breadcrumb from those
 * keys with BuildWFBreadcrum and reads the current node from the injected MMAppState. The views
 * container is rendered only for a loaded node with a positive Oid.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Metis.Domain.Common.Extensions;
using Metis.WebUI.Shared.Nodes;
using SharedUI.Helpers;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Views;

namespace SharedUI.Pages.Views
{
    /// <summary>
    /// The workflow view page.
    /// </summary>
    /// <seealso cref="MPageManager"/>
    /// <seealso cref="IDisposable"/>
    [
        Route("/wfview/{WFKey}"),
        Route("/wfview/{WFKey}/{WFStepKey}"),
        Route("/wfview/{WFKey}/{WFStepKey}/{WFRuleKey}"),
    ]
    public class WFView : MPageManager, IDisposable
    {
        #region Parameters
        [Parameter] public int NodeOid { get; set; } = 0;
        /// <summary>
        /// Every template supplies WFKey; the step and rule keys default to empty strings rather
        /// than null and are passed to BuildWFBreadcrum as they are.
        /// </summary>
        [Parameter] public string WFKey { get; set; } = "";
        [Parameter] public string WFStepKey { get; set; } = "";
        [Parameter] public string WFRuleKey { get; set; } = "";
        [Parameter] public string? ViewKey { get; set; } = null;
        #endregion

        #region Blazor Injections
        [Inject] MMAppState? State { get; set; } = null!;
        [Inject] NavigationManager? NavigationManager { get; set; } = null!;
        #endregion

        #region Fields
        /// <summary>
        /// Gets or sets the node.
        /// </summary>
        /// <value>
        /// The node.
        /// </value>
        private MNodeDto? _node { get; set; } = null;
        #endregion

        #region Rendering
        /// <summary>
        /// Shows the views of the current workflow node.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "main");
            // While the node is null or has no positive Oid, only an empty main element is
            // rendered.
            if (_node != null && _node.Oid > 0)
            {
                builder.OpenComponent<MMViewsContainer>(1);
                builder.AddAttribute(2, "Node", _node);
                builder.AddAttribute(3, "ViewKey", ViewKey);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        #endregion

        #region Events
        /// <summary>
        /// Called after a parameter has been set.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // There is no initialization gate here, so the first parameter set loads the node, and
            // every later one, such as a change of step or rule key, loads it again.
            await LoadPath();
        }

        /// <summary>
        /// Loads the path.
        /// </summary>
        /// <returns></returns>
        private async Task LoadPath()
        {
            // Reset first so the page renders empty, not the previous workflow node, while the
            // breadcrumb is rebuilt.
            _node = null;

            await BuildWFBreadcrum(WFKey, WFStepKey, WFRuleKey);

            // The node is read from the breadcrumb that BuildWFBreadcrum has just built, not
            // looked up by key here.
            _node = State.Breadcrumb.CurrentNode;

            StateHasChanged();
        }
        #endregion
    }
}
