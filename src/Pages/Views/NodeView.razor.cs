/*
 * Shows a single node to signed-in users and sends everyone else to the login page. It is reached
 * through many route shapes that name the node by numeric NodeOid or by ContextIdentity,
 * optionally under a task queue, type, search or help context. The node is not fetched here:
 * LoadPath calls BuildConcreteBreadcrum and then reads CurrentNode from the breadcrumb in the
 * injected MMAppState. The render then picks a help view, a no-information message or the views
 * container. ChangeState is subscribed to StateHasChanged on initialization and unsubscribed in
 * Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Metis.Domain.Common.Extensions;
using Metis.WebUI.Shared.Nodes;
using SharedUI.Helpers;
using SharedUI.Shared;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Help;
using SharedUI.Shared.Views;

namespace SharedUI.Pages.Views
{
    /// <summary>
    /// The node view page.
    /// </summary>
    /// <seealso cref="MPageManager"/>
    /// <seealso cref="IDisposable"/>
    [
        Route("/mytasks/{QueueOid:int}/{ContextIdentity}"),
        Route("/mytasks/{QueueOid:int}/{NodeOid:int}"),
        Route("/mytasks/{QueueOid:int}/{ContextIdentity}/{ViewKey}"),
        Route("/mytasks/{QueueOid:int}/{NodeOid:int}/{ViewKey}"),

        Route("/explorer/types/{TypeKey}/{NodeOid:int}"),
        Route("/explorer/types/{TypeKey}/{ContextIdentity}"),
        Route("/explorer/types/{TypeKey}/{ContextIdentity}/{ViewKey}"),

        Route("/explorer/{ContextIdentity}"),
        Route("/explorer/{ContextIdentity}/{ViewKey}"),
        Route("/explorer/{NodeOid:int}"),

        Route("/searchresults/category/{Category}/terms/{Phrase}/{NodeOid:int}"),
        Route("/searchresults/category/{Category}/terms/{Phrase}/{ContextIdentity}"),
        Route("/searchresults/category/{Category}/terms/{Phrase}/{ContextIdentity}/{ViewKey}"),

        Route("/searchresults/category/{Category}/terms/{Phrase}/types/{TypeKey}/{NodeOid:int}"),
        Route("/searchresults/category/{Category}/terms/{Phrase}/types/{TypeKey}/{ContextIdentity}"),
        Route("/searchresults/category/{Category}/terms/{Phrase}/types/{TypeKey}/{ContextIdentity}/{ViewKey}"),

        Route("/searchresults/{NodeOid:int}"),
        Route("/searchresults/{ContextIdentity}"),
        Route("/searchresults/{ContextIdentity}/{ViewKey}"),

        Route("/myitems/{NodeOid:int}"),
        Route("/myitems/{ContextIdentity}"),
        Route("/myitems/{ContextIdentity}/{ViewKey}"),

        Route("/help/{NodeOid:int}"),
        Route("/help/{ContextIdentity}"),

        Route("/nodeview/{NodeOid:int}"),
        Route("/nodeview/{ContextIdentity}"),
    ]
    public class NodeView : MPageManager, IDisposable
    {
        #region Parameters
        // Only the segments of the matched template are supplied, so routes that use
        // ContextIdentity leave this at 0 and the other way around.
        [Parameter] public int NodeOid { get; set; } = 0;
        [Parameter] public string? Category { get; set; } = null;
        [Parameter] public string? Phrase { get; set; } = null;
        [Parameter] public string? TypeKey { get; set; } = null;
        [Parameter] public string? ContextIdentity { get; set; } = null;
        [Parameter] public int QueueOid { get; set; } = 0;
        [Parameter] public string? ViewKey { get; set; } = null;

        #endregion
        #region Vars

        // Keeps OnParametersSetAsync from loading until OnInitializedAsync has subscribed to state
        // changes. OnInitializedAsync finishes without awaiting, so the flag is already true at
        // the first parameter set.
        private bool initialized = false;
        #endregion

        #region Blazor Fields
        // Shared application state whose breadcrumb provides the current node and whose
        // ChangeState event makes this page re-render.
        [Inject] MMAppState State { get; set; } = null!;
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
        /// Shows the node to signed-in users and sends everyone else to the login.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The unauthorized branch renders only RedirectToLogin, so anonymous users never reach
            // BuildNodeContent.
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildNodeContent));
            builder.AddAttribute(9, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<RedirectToLogin>(10);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildNodeContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(2, "main");
            // While _node is null, as it is during LoadPath, or has no positive Oid, only an empty
            // main element is rendered.
            if (_node != null && _node.Oid > 0)
            {
                // Help nodes are matched by an exact, case-sensitive TypeKey and get the help
                // layout instead of the views container.
                if (_node.TypeKey.Equals("HELP"))
                {
                    builder.OpenComponent<HelpInfo>(3);
                    builder.AddAttribute(4, "Node", _node);
                    builder.CloseComponent();
                }
                else if (_node.ProcessName == "")
                {
                    builder.OpenComponent<NoInformationMessage>(5);
                    builder.CloseComponent();
                }
                else
                {
                    // Every other node goes to the views container, together with the optional
                    // ViewKey from the route, which stays null on templates without it.
                    builder.OpenComponent<MMViewsContainer>(6);
                    builder.AddAttribute(7, "Node", _node);
                    builder.AddAttribute(8, "ViewKey", ViewKey);
                    builder.CloseComponent();
                }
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
            // Runs on every parameter set, including moves between routes served by this same
            // component instance, so the node is reloaded each time.
            if (initialized) await LoadPath();
        }

        /// <summary>
        /// Called when initialized.
        /// </summary>
        /// <returns></returns>
        protected override async Task OnInitializedAsync()
        {
            State.ChangeState += StateHasChanged;
            initialized = true;
        }
        /// <summary>
        /// Loads the path.
        /// </summary>
        /// <returns></returns>
        private async Task LoadPath()
        {
            // Clearing first makes any render during the breadcrumb await show an empty page
            // instead of the previous node.
            _node = null;

            await BuildConcreteBreadcrum();

            // The node shown comes from the shared breadcrumb state, not directly from the route
            // parameters.
            _node = State.Breadcrumb.CurrentNode;

            StateHasChanged();

            initialized = true;
        }
        #endregion

        // Removes the handler added in OnInitializedAsync so the shared state stops calling into
        // this page once it is disposed.
        public void Dispose()
        {
           State.ChangeState -= StateHasChanged;
        }
    }
}
