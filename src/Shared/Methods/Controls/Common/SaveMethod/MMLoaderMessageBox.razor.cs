/*
 * Renders a list of save messages, each wrapped in a div with the listitem role that holds an
 * MMMessageSaveItem. Each item gets an aria label stating its position and status, so a screen
 * reader hears where it is in the list. A null Messages array renders nothing.
 */
using Metis.Domain.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;

namespace SharedUI.Shared.Methods.Controls.Common.SaveMethod
{
    public class MMLoaderMessageBox : ComponentBase
    {
        [Parameter]
        public Message[] Messages { get; set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }
        protected override void OnParametersSet()
        {
            // Requests a render each time new parameters arrive, so a new message array is drawn.
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Messages != null)
            {
                int i = 0;
                foreach (Message message in Messages)
                {
                    i++;
                    // The counter is 1-based: for the second of three messages the label reads
                    // "<description> element 2 of 3, status <status>".
                    string toAria = $"{message.Description} element {i} of {Messages.Count()}, status {message.Status}";

                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "mm-summary-message-save-item");
                    builder.AddAttribute(2, "role", "listitem");
                    builder.OpenComponent<MMMessageSaveItem>(3);
                    builder.AddAttribute(4, "Message", message);
                    builder.AddAttribute(5, "AriaLabel", toAria);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
        }
    }
}
