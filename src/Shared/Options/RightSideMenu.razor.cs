/*
 * Fills the right-side options panel with a padded, full-size container that holds a localized
 * Settings heading and the language picker.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Shared.Localization;

namespace SharedUI.Shared.Options
{
    public class RightSideMenu: ComponentBase
    {
        [Inject] 
        IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "os-content");
            builder.AddAttribute(2, "style", "padding: 16px; height: 100%; width: 100%;");
            builder.OpenElement(3, "h5");
            builder.AddContent(4, Localizer["Settings"].Value);
            builder.CloseElement();
            // SelectCulture takes no parameters; it reads the current culture and its injected
            // services itself.
            builder.OpenComponent<SelectCulture>(5);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
