/*
 * Shows a centered spinner above a live region that carries the loading text, using the localized
 * Loading string when no message is supplied.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.Common
{
    /// <summary>
    /// Loading text message razor code.
    /// </summary>
    public class MMLoadingText : ComponentBase
    {

        #region INJECT

        /// <summary>
        /// Inject app SharedUI.Localization.Resources.
        /// </summary>
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null;

        #endregion

        #region PARAMETERS

        /// <summary>
        /// Loader message.
        /// </summary>
        [Parameter]
        public string Message { get; set; }


        #endregion

        #region METHODS

        /// <summary>
        /// Three nested divs: the outer one centers, the middle one holds the spinner classes, and
        /// the inner one carries the text with role alert, aria-live polite and aria-busy true.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mm-text-loading-center");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "spinner loading");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "loading-text");
            builder.AddAttribute(8, "role", "alert");
            builder.AddAttribute(9, "aria-live", "polite");
            builder.AddAttribute(10, "aria-busy", "true");
            builder.AddContent(12, Message);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Fills Message with the localized Loading string only on first initialization and only if
        /// it is null or empty, so an explicit message wins.
        /// </summary>
        protected override void OnInitialized()
        {
            if (string.IsNullOrEmpty(Message))
            {
                Message = Localizer["Loading"];
            }
            base.OnInitialized();
        }

        #endregion
    }
}
