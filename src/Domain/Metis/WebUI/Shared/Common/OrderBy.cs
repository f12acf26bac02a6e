/*
 * Names a sort column and its direction, which defaults to "NONE".
 */
namespace Metis.WebUI.Shared.Common;

public class OrderBy
{
    public string Column { get; set; } = "";
    public string Direction { get; set; } = "NONE";
}
