/*
 * Fallback field component that renders a grey notice naming the field and its unsupported type.
 * After the first render it registers with the page script like the other fields, so script
 * lookups by client id still find it.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using SharedUI.Helpers;

namespace SharedUI.Shared.Methods.Controls
{
    /// <summary>The field of a Type that has no MM{Type}Control: says so in place of the field.</summary>
    public class MMNotImplementedControl : MMBaseControl
    {
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && BControl != null)
            {
                RefControl = DotNetObjectReference.Create<MMBaseControl>(this);
                await JS.DotNetHelperAddControl(RefControl, BControl.ClientId, BControl.GetPrefix());
                await base.OnAfterRenderAsync(firstRender);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "m-method-field-row mm-not-implemented alert alert-secondary");
            builder.AddAttribute(2, "id", BControl?.ClientId);
            // For a field named Amount of type Money this reads: Amount: the field type "Money" is
            // not implemented.
            builder.AddContent(3, $"{BControl?.DisplayName}: the field type \"{BControl?.Type}\" is not implemented.");
            builder.CloseElement();
        }
    }
}
