/*
 * Renders a row of secondary buttons, one for each global action, and passes the clicked action to
 * the parent through OnActionClicked. Each button's accessible label joins the control's display
 * name, cut to 70 characters, with the action name. Nothing renders while the button list is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Metis.Domain.Grid;
using Metis.Domain.Common.Controls;
using SharedUI.Helpers;

namespace SharedUI.Shared.Methods.Controls.Grid;
public class MMGlobalActions : ComponentBase {
    [Inject] private MMAppState State { get; set; }

    [Parameter] public InputControlBase Control { get; set; }
    [Parameter] public List<ActionButton> GlobalActionButtons { get; set; }
    [Parameter] public EventCallback<ActionButton> OnActionClicked { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        if (GlobalActionButtons != null) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mm-grid-global-actions");
            // Sequence numbers repeat on every iteration because they mark positions in this code,
            // not individual buttons.
            foreach (ActionButton action in GlobalActionButtons) {
                builder.OpenElement(2, "button");
                // Each iteration's loop variable is captured separately, so every button reports
                // its own action.
                builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleButton(action)));
                builder.AddEventPreventDefaultAttribute(4, "onclick", true);
                builder.AddAttribute(5, "type", "button");
                builder.AddAttribute(6, "class", "mm-button mm-button--secondary");
                builder.AddAttribute(7, "aria-label", GetLabel(action.Name));
                // When the control has no hint text, the attribute is set to an empty string.
                builder.AddAttribute(8, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
                builder.AddContent(9, action.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    private async Task HandleButton(ActionButton action) {
        await OnActionClicked.InvokeAsync(action);
    }

    private string GetLabel(string text) {
        string ctrlname = "";
        // For example, an 85-character name keeps its first 70 characters, giving "<70 chars>,
        // Delete".
        if (Control.DisplayName.Length > 70) {
            ctrlname = Control.DisplayName.Substring(0, 70);
        } else { 
            ctrlname = Control.DisplayName;
        }
        return ctrlname + @", " + text;
    }
}
