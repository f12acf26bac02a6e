/*
 * Renders one sentence naming a node type, a process and a step, each in bold. For example, Task,
 * Billing and Review give "This Task is in the Billing in the Review Step."; a null parameter
 * leaves its bold element empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Common
{
    public class MMStepDescriptor : ComponentBase
    {
        [Parameter]
        public string NodeType { get; set; }
        [Parameter]
        public string ProcessName { get; set; }
        [Parameter]
        public string StepName { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "p");
            builder.AddContent(1, "This ");
            builder.OpenElement(2, "strong");
            builder.AddContent(3, NodeType);
            builder.CloseElement();
            builder.AddContent(4, " is in the ");
            builder.OpenElement(5, "strong");
            builder.AddContent(6, ProcessName);
            builder.CloseElement();
            builder.AddContent(7, " in the ");
            builder.OpenElement(8, "strong");
            builder.AddContent(9, StepName);
            builder.CloseElement();
            builder.AddContent(10, " Step.");
            builder.CloseElement();
        }
    }
}
