/*
 * Renders a form heading as a collapsible card. A header button flips a local expanded flag, and
 * the body holding HContent shows or hides through CSS classes. After the first render the
 * component registers itself with the page script under the control's client id and prefix. Each
 * toggle is reported to the form through the parameters' OnControlChange callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SharedUI.Helpers;

namespace SharedUI.Shared.Methods.Controls
{
    /// <summary>A heading of the form: an accordion section holding the fields that follow it.</summary>
    public class MMHeadingControl : MMBaseControl
    {
        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public RenderFragment HContent { get; set; }

        /// <summary>
        /// Sections start open, and the flag lives only in this component, so a new instance starts
        /// open again.
        /// </summary>
        private bool expanded = true;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Registration waits for the first render so that the element with the client id
            // exists in the page, and it is skipped when no control was given.
            if (firstRender && BControl != null)
            {
                RefControl = DotNetObjectReference.Create<MMBaseControl>(this);
                await JS.DotNetHelperAddControl(RefControl, BControl.ClientId, BControl.GetPrefix());
                await base.OnAfterRenderAsync(firstRender);
            }
        }

        private async Task Toggle()
        {
            expanded = !expanded;
            await Parameters.OnControlChange.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 mm-accordion card mb-3");
            builder.AddAttribute(2, "id", BControl?.ClientId);
            builder.OpenElement(3, "h2");
            builder.AddAttribute(4, "class", "card-header mm-accordion-header h5");
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "id", Id);
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "btn btn-link mm-accordion-button" + (expanded ? "" : " collapsed"));
            builder.AddAttribute(9, "aria-expanded", expanded ? "true" : "false");
            // Pairs the button with the body div, whose id is the same Id plus "-body";
            // aria-expanded follows the same flag.
            builder.AddAttribute(10, "aria-controls", Id + "-body");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            builder.AddContent(12, BControl?.DisplayName);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "id", Id + "-body");
            // Bootstrap's collapse class hides the body unless show is added, so the expanded flag
            // decides visibility.
            builder.AddAttribute(15, "class", "card-body collapse" + (expanded ? " show" : ""));
            builder.AddContent(16, HContent);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
