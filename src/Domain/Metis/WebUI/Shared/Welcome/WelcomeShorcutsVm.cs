namespace Metis.WebUI.Shared.Welcome;

/// <summary>One shortcut card of the home page: Color is the footer background, ColorTetxFooter its text colour.</summary>
public class WelcomeShorcutsVm
{
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public string Uri { get; set; } = "";
    public string Color { get; set; } = "";
    public string ColorTetxFooter { get; set; } = "";
}
