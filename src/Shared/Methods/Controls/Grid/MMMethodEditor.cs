using Metis.Domain.Common.Controls;
using Metis.Domain.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Methods.Controls.Grid
{
    /// <summary>The rows of a grid field of kind "Method", one card per row.</summary>
    public class MMMethodEditor : ComponentBase
    {
        [Parameter] public MultipleControl Control { get; set; }
        [Parameter] public MetisGridVm MetisGrid { get; set; }
        [Parameter] public ActionButton ExecuteGlobalAction { get; set; }
        [Parameter] public EventCallback OnGlobalActionExecuted { get; set; }
        [Parameter] public EventCallback OnActionExecuted { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (MetisGrid == null)
                return;
            foreach (var row in MetisGrid.Rows)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "card mm-method-editor-row p-2 mb-2");
                builder.AddContent(2, string.Join(" | ", row.Attributes.Select(a => a.Value)));
                builder.CloseElement();
            }
        }
    }
}
