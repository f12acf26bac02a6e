namespace Metis.WebUI.Shared.Welcome;

/// <summary>One recent item: UriPath is the client route that reopens it.</summary>
public class WelcomePickupDto
{
    public int Oid { get; set; }
    public string Name { get; set; } = "";
    public string UriPath { get; set; } = "";
    public string TypeName { get; set; } = "";
}
