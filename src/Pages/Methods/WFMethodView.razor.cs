using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Newtonsoft.Json.Linq;
using SharedUI.Helpers;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Methods.Controls;
using System.Net.Http.Json;

namespace SharedUI.Pages.Methods
{
    /// <summary>
    /// The workflow routes and "/new" share one page, so the step and rule keys may be null when the shorter routes
    /// match; they are passed to the breadcrumb builder as they are.
    /// </summary>
    [Route("/wfview/{WFKey}/method/{MethodOid:int}")]
    [Route("/wfview/{WFKey}/{WFStepKey}/method/{MethodOid:int}")]
    [Route("/wfview/{WFKey}/{WFStepKey}/{WFRuleKey}/method/{MethodOid:int}")]
    [Route("/new/{MethodOid:int}")]
    public class WFMethodView : MPageManager, IDisposable
    {
        [Parameter]
        public int MethodOid { get; set; }
        
        [Parameter]
        public int NodeOid { get; set; }

        [Parameter]
        public string WFKey { get; set; }

        [Parameter]
        public string WFStepKey { get; set; }

        [Parameter]
        public string WFRuleKey { get; set; }

        [Parameter]
        public string ViewKey { get; set; }

        [Inject]
        private MMAppState State { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        private MNodeDto? _node;
        /// <summary>
        /// Runs on every parameter change, so moving between methods or steps under the same page
        /// instance rebuilds the breadcrumb and node each time.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await LoadPath();
        }

        private async Task LoadPath()
        {
            // Cleared before the await so the stale node from the previous route is not kept while
            // the new breadcrumb loads.
            _node = null;
            if (WFKey == null)
            {
                // "/new/{oid}" from the New dialog: a new item, at the system root.
                State.SetCurrentContext(new InfoPageVm { Name = "New", SectionKey = "NEW", Xpath = "SYSTEM_ROOT", IsSection = true });
            }
            else
            {
                await BuildWFBreadcrum(WFKey, WFStepKey, WFRuleKey);
            }
            _node = State.Breadcrumb.CurrentNode;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "main");
            // The method controls only render once this route's node has loaded (so they get its
            // context, not the previous page's), a context with a non-blank section key exists and
            // the method id is positive; otherwise the page shows an empty main element.
            if (_node != null && State.CurrentContext != null && !String.IsNullOrWhiteSpace(State.CurrentContext.SectionKey) && MethodOid > 0)
            {
                builder.OpenComponent<MMMethodControlsManager>(1);
                builder.AddAttribute(2, "Oid", MethodOid);
                builder.AddAttribute(3, "IsWizard", false);
                // NodeOid has no route segment, so it stays 0 unless a parent supplies it.
                builder.AddAttribute(4, "NodeId", NodeOid);
                builder.AddAttribute(5, "ContextIdentity", State.CurrentContext.Identity);
                builder.AddAttribute(6, "ContextXpath", State.CurrentContext.XPath);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }
}
