namespace Metis.WebUI.Shared.Home;

/// <summary>The methods a user may start from the New dialog (GET api/homemethods).</summary>
public class MethodVm
{
    public List<MethodDto> HomeMethodsDtos { get; set; } = new();
}
