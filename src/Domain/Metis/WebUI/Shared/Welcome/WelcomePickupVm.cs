namespace Metis.WebUI.Shared.Welcome;

/// <summary>The signed-in user's recently used items (at most 8).</summary>
public class WelcomePickupVm
{
    public List<WelcomePickupDto> HomePickupDtos { get; set; } = new();
}
