namespace Metis.Domain.Common.Controls;

/// <summary>A list of options of which several can be chosen.</summary>
public class MultipleSelectControl : InputControlBase
{
    public List<SelectListItem> Values { get; set; } = new();
}
