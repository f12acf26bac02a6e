/*
 * One option of a multiple-select list, with its chosen state.
 */
namespace Metis.Domain.Common.Controls;

public class SelectListItem
{
    public bool Selected { get; set; }
    public string Value { get; set; } = "";
    public string Text { get; set; } = "";
}
