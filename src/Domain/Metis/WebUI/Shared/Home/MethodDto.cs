namespace Metis.WebUI.Shared.Home;

public class MethodDto
{
    public int Oid { get; set; }
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string Group { get; set; } = "";
}
