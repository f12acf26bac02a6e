/*
 * Renders an alert box whose class suffix comes from Type and whose body is Message, one span per
 * line. OnInitializedAsync fills in the localized NoInformationMessage text and the info type when
 * either parameter is null or empty, and this runs before the first render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using System;
using System.Threading.Tasks;

namespace SharedUI.Shared.Common
{
    /// <summary>
    /// No Information Message razor code
    /// </summary>
    public class NoInformationMessage : ComponentBase
    {
        /// <summary>
        /// Inject app SharedUI.Localization.Resources.
        /// </summary>
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null;

        /// <summary>
        /// Message component parameter
        /// </summary>
        [Parameter]
        public string Message { get; set; }

        /// <summary>
        /// Typr components parameter 
        /// </summary>
        [Parameter]
        public string Type { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "alert alert-" + Type);
            // Splits only on \n, so a \r before it stays in the line. Every line, including the
            // last, is followed by a br, so "a\nb" gives a, br, b, br.
            string[] lines = Message.Split("\n", StringSplitOptions.None);
            foreach (string line in lines)
            {
                builder.OpenElement(3, "span");
                builder.AddContent(5, line);
                builder.CloseElement();
                builder.AddMarkupContent(6, "<br>");
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Initializray class properties like Type and Message
        /// </summary>
        /// <returns></returns>
        protected override Task OnInitializedAsync()
        {
            if (string.IsNullOrEmpty(Message))
            {
                Message = Localizer["NoInformationMessage"];
            }

            // Without this default, an empty Type would produce the bare class alert-.
            if (string.IsNullOrEmpty(Type))
            {
                Type = "info";
            }
            return base.OnInitializedAsync();
        }
    }
}
