namespace Metis.WebUI.Shared.Views;

/// <summary>One configured view: its parts and their layout are in XmlConfig.</summary>
public class ViewVm
{
    public int Oid { get; set; }
    public string DisplayKey { get; set; } = "";
    public string Acid { get; set; } = "";
    public bool Editable { get; set; }
    public int Sequence { get; set; }
    public string Name { get; set; } = "";
    public string XmlConfig { get; set; } = "";
}
