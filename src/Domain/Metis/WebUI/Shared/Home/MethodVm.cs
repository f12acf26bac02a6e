namespace Metis.WebUI.Shared.Home;

/// <summary>The methods the signed-in user may start from the New dialog.</summary>
public class MethodVm
{
    public List<MethodDto> HomeMethodsDtos { get; set; } = new();
}
