using Metis.Domain.Common.Controls;
using Metis.Domain.Enums;

namespace Metis.WebUI.Shared.Method;

/// <summary>A method (form) as the API sends it for a context: its title, buttons and fields.</summary>
public class MethodVM
{
    public int Oid { get; set; }
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string DisplayKey { get; set; }
    public string ProcedureKey { get; set; } = "";
    public string Acid { get; set; } = "";
    public string Prefix { get; set; } = "";
    public string SaveButtonText { get; set; } = "Save";
    public bool Editable { get; set; }
    public bool? IsValid { get; set; }
    public MethodViewMode ViewMode { get; set; }
    /// <summary>The display XML (the wizard definition of a wizard method).</summary>
    public string XmlConfig { get; set; }
    public List<BaseControl> Controls { get; set; } = new();

    /// <summary>True when the control observes another control of this method.</summary>
    public bool IsObserverOfAnyControl(BaseControl control)
    {
        if (control == null)
            return false;
        if (control.Triggers?.Any(t => Controls.Any(c => c != control && c.Key == t.ControlKey)) == true)
            return true;
        return Controls.Any(c => c != control && c.Listeners?.Any(l => l.ControlKey == control.Key) == true);
    }
}
