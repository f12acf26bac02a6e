// Stand-in for Syncfusion.Blazor.RichTextEditor: only the namespace is used (an alias), so one
// plain component that shows its content.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.RichTextEditor;

public class SfRichTextEditor : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}
