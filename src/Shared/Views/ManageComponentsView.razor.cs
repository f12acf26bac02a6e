/*
 * Resolves a component type from a slash-separated Component path and renders it through
 * DynamicComponent, passing the node plus extra parameters for a few named components.
 * OnParametersSet computes Type and Parameters, and BuildRenderTree renders only when a type was
 * found.
 */
using Metis.Domain.Common.Language;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using System;

namespace SharedUI.Shared.Views;

public class ManageComponentsView : ComponentBase {
    [Parameter]
    public MNodeDto Node { get; set; }
    [Parameter]
    public string Component { get; set; }

    [Parameter]
    public Parameter Section { get; set; } = null;

    private string nameSpace = "SharedUI.Shared.Views";
    private IDictionary<string, object> Parameters;
    private Type Type;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        if (Type != null && Component != null && Node != null)
        {
            builder.OpenComponent<DynamicComponent>(0);
            builder.AddAttribute(1, "Type", Type);
            builder.AddAttribute(2, "Parameters", Parameters);
            builder.CloseComponent();
        }
    }

    protected override void OnParametersSet() {
        if (Component is not null && Node is not null) {
            // Example: "/Foo/Bar" becomes ".Foo.Bar" and is looked up as
            // "SharedUI.Shared.Views.Foo.Bar"; Type.GetType returns null for an unknown name, and
            // nothing is rendered then.
            string componentName = Component.Replace("/", ".");

            Type = Type.GetType(nameSpace + componentName);

            Parameters = new Dictionary<string, object> { { "Node", Node } };
            if (Component.Contains("OnNodeInfo")) {
                Parameters.Add("ShowHR", false);
            }

            if (Component.Contains("RegulatoryProjectRoles")) {
                Parameters.Add("Section", Section);
            }
        }
    }
}
