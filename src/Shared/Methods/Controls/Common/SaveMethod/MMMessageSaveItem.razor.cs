/*
 * Renders one save message as a Bootstrap alert whose colour class follows the message status,
 * with the description in bold. The same decoded aria label goes on the outer div, the alert and
 * the text span. The status is mapped to a colour when parameters are set, before rendering, so
 * BuildRenderTree only reads the stored Type.
 */
using Metis.Domain.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Net;
using System.Threading.Tasks;

namespace SharedUI.Shared.Methods.Controls.Common.SaveMethod
{
    public class MMMessageSaveItem : ComponentBase
    {
        [Parameter]
        public Message Message { get; set; }

        [Parameter]
        public string AriaLabel { get; set; }

        private string Type { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The label is HTML-decoded, so entities in the text arrive as plain characters.
            string ariaLabel = WebUtility.HtmlDecode(AriaLabel);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-2");
            builder.AddAttribute(2, "aria-label", ariaLabel);
            builder.OpenElement(3, "div");
            // Type comes from GetTypeMessage, giving for instance "alert alert-danger" for an
            // error message.
            builder.AddAttribute(4, "class", "alert alert-" + Type);
            builder.AddAttribute(5, "aria-label", ariaLabel);
            builder.AddAttribute(6, "style", "color: #000000;");
            builder.OpenElement(7, "b");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "aria-label", ariaLabel);
            // A null Message gives null content, so the span renders empty.
            builder.AddContent(10, WebUtility.HtmlDecode(Message?.Description));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Type is computed each time the parameters are set, so an item that receives a message
        /// with another status takes that status's colour.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            this.Type = GetTypeMessage();

            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Maps the status to a Bootstrap colour name, falling back to "info" for a null message,
        /// an empty status or an unknown status.
        /// </summary>
        private string GetTypeMessage()
        {
            if (this.Message == null)
            {
                return "info";
            }
            if (string.IsNullOrEmpty(Message?.Status))
            {
                return "info";
            }
            // Lower-casing makes the match case-insensitive, so "Error" and "ERROR" both give
            // "danger".
            switch (Message?.Status.ToLower())
            {
                case "success":
                    return "success";
                // Both "validation" and "warning" share the warning colour.
                case "validation":
                case "warning":
                    return "warning";
                case "error":
                    return "danger";
                default:
                    return "info";
            }
        }
    }
}
