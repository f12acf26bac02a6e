using Metis.Domain.Common.Controls;
using Metis.WebUI.Shared.Common.Models;
using Microsoft.AspNetCore.Components;

namespace SharedUI.Shared.Methods.Controls.Common;

/// <summary>What the form hands each field component: its control, the form's context and grids.</summary>
public class MMParametersControl
{
    public BaseControl Control { get; set; }
    public List<MMMultipleControl> Grids { get; set; }
    public PageContextInfo MethodContext { get; set; }
    public EventCallback OnControlChange { get; set; }
    public EventCallback OnControlLoading { get; set; }
}
