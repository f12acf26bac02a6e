namespace Metis.WebUI.Shared.Home;

/// <summary>A startable method, shown in the New dialog under its Group.</summary>
public class MethodDto
{
    public int Oid { get; set; }
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string Group { get; set; } = "";
}
