/*
 * Renders only a fixed heading with the component's name, taking no parameters and showing no
 * messages.
 */
using Metis.Domain.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Methods.Controls.Common.SaveMethod
{
    public class MMWorkFlowMessages : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>MMWorkFlowMessages</h3>");
        }
    }
}
