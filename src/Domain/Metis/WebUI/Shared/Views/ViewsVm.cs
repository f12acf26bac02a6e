namespace Metis.WebUI.Shared.Views;

/// <summary>The views configured for a section, region and XPath context; the default one is last.</summary>
public class ViewsVm
{
    public List<ViewVm> Views { get; set; } = new();
}
