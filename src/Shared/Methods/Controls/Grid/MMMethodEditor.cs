using Metis.Domain.Common.Controls;
using Metis.Domain.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Methods.Controls.Grid
{
    /// <summary>
    /// The rows of a grid field of kind "Method", one card per row: the row's method (its
    /// DisplayKey) opened on the row's node; a save there reloads the grid.
    /// </summary>
    public class MMMethodEditor : ComponentBase
    {
        [Parameter] public MultipleControl Control { get; set; }
        [Parameter] public MetisGridVm MetisGrid { get; set; }
        [Parameter] public ActionButton ExecuteGlobalAction { get; set; }
        [Parameter] public EventCallback OnGlobalActionExecuted { get; set; }
        [Parameter] public EventCallback OnActionExecuted { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            // A global action without a method has nothing to run on method cards: it is reported back.
            if (ExecuteGlobalAction != null)
                await OnGlobalActionExecuted.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (MetisGrid == null)
                return;
            foreach (var row in MetisGrid.Rows)
            {
                builder.OpenElement(0, "div");
                builder.SetKey(row);
                builder.AddAttribute(1, "class", "card mm-method-editor-row col-12 p-2 mb-2");
                if (string.IsNullOrEmpty(row.DisplayKey))
                {
                    builder.AddContent(2, string.Join(" | ", row.Attributes.Select(a => a.Value)));
                }
                else
                {
                    builder.OpenComponent<MMMethodControlsManager>(3);
                    builder.AddAttribute(4, "LoadByKey", true);
                    builder.AddAttribute(5, "Key", row.DisplayKey);
                    builder.AddAttribute(6, "NodeId", row.Oid);
                    builder.AddAttribute(7, "ContextIdentity", row.Identity);
                    builder.AddAttribute(8, "ContextXpath", "");
                    builder.AddAttribute(9, "StartKind", "GridMethodEditor");
                    builder.AddAttribute(10, "AddtoBreadcrum", false);
                    builder.AddAttribute(11, "ShowMethodName", false);
                    builder.AddAttribute(12, "Mode", "readonly");
                    builder.AddAttribute(13, "OnMethodSaved", OnActionExecuted);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }
    }
}
