/*
 * Renders a small spinning icon next to an alert region labeled with Message, and falls back to
 * the localized Loading text when no message is given.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.Common
{
    /// <summary>
    /// Loader Small razor code.
    /// </summary>
    public class MMLoaderSmall : ComponentBase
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

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "role", "alert");
            builder.AddAttribute(2, "aria-live", "assertive");
            builder.AddAttribute(3, "aria-busy", "false");
            // Message has already been filled by OnInitialized before the first render if the
            // parameter was null or empty.
            builder.AddAttribute(4, "aria-label", Message);
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n");
            builder.AddMarkupContent(7, "<div class=\"loader-small\" role=\"status\"><i class=\"fa-solid fa-spinner fa-spin\"></i></div>");
        }

        /// <summary>
        /// Runs only once, so if the parent later resets Message to empty, it is not replaced
        /// again.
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
