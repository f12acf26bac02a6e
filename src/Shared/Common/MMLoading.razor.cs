/*
 * Renders a preloader block holding an animated logo image; it takes no parameters and keeps no
 * state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUI.Localization;

namespace SharedUI.Shared.Common
{
    public class MMLoading : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"preloader flex-column justify-content-center align-items-center\"><img class=\"animation__shake\" src=\"_content/SharedUI/dist/img/EvteTecLogo.png\" alt=\"EvteTec\" height=\"60\" width=\"60\"></div>");
        }
    }
}
