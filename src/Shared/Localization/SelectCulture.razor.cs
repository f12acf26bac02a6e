/*
 * Renders a language picker: a localized heading, a dropdown button labelled with the current UI
 * culture's display name, and one menu button for each entry in Cultures. Choosing an entry goes
 * through the culture setter. The setter records the culture name through a browser script and
 * then reloads the page at its current address. The setter itself never changes
 * CultureInfo.CurrentUICulture.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Globalization;

namespace SharedUI.Shared.Localization
{
    public class SelectCulture: ComponentBase
    {
        /// <summary>
        /// Menu order follows this array, and each entry added here becomes one more menu item.
        /// </summary>
        private CultureInfo[] Cultures = new[] { new CultureInfo("en-CA"), new CultureInfo("es-MX") };


        [Inject] IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;
        [Inject] NavigationManager NavigationManager { get; set; } = null!;

        [Inject] IJSRuntime JS { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h6");
            builder.AddContent(1, Localizer["Language"].Value);
            builder.AddContent(2, ":");
            builder.CloseElement();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "dropdown mb-3 text-light");

            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", "btn btn-bd-light dropdown-toggle show");
            builder.AddAttribute(7, "id", "selector-culture");
            builder.AddAttribute(8, "data-bs-toggle", "dropdown");
            builder.AddAttribute(9, "aria-expanded", "true");
            builder.AddAttribute(10, "data-bs-display", "static");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "d-none d-lg-inline");
            builder.AddContent(13, Localizer["Language"].Value);
            builder.AddContent(14, ": ");
            builder.CloseElement();
            builder.AddContent(15, " ");
            // Reads CurrentUICulture through the getter, so the label shows the culture the app is
            // running under, not the last one clicked.
            builder.AddContent(16, culture.DisplayName);
            builder.CloseElement();

            builder.OpenElement(17, "ul");
            builder.AddAttribute(18, "class", "dropdown-menu dropdown-menu-end");
            builder.AddAttribute(19, "aria-labelledby", "selector-culture");
            builder.AddAttribute(20, "data-bs-popper", "static");
            foreach (var item in Cultures)
            {
                builder.OpenElement(21, "li");
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "class", "dropdown-item");
                builder.AddAttribute(24, "type", "button");
                // Each iteration captures its own item, so the es-MX button passes es-MX. Sequence
                // numbers repeat for each item, which Blazor accepts inside loops.
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCultureChange(item)));
                builder.AddContent(26, item.DisplayName);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        private void SelectCultureChange(CultureInfo cultureInfo)
        {
            culture = cultureInfo;
        }

        private CultureInfo culture
        {
            get => CultureInfo.CurrentUICulture;

            set
            {
                // Picking the culture already in use does nothing: there is no script call and no
                // reload.
                if (!CultureInfo.CurrentUICulture.Equals(value))
                {
                    // The cast requires an in-process runtime, such as under WebAssembly;
                    // otherwise it throws. The synchronous call finishes before the reload starts.
                    var js = (IJSInProcessRuntime)JS;
                    js.InvokeVoid("cultura.set", value.Name);
                    // forceLoad reloads from the server so the app starts over. Without it the UI
                    // would keep the old culture, because nothing here sets CurrentUICulture.
                    NavigationManager.NavigateTo(NavigationManager.Uri, forceLoad: true);
                }
            }
        }



    }
}
