namespace Metis.Domain.Common.Controls;

/// <summary>A field's stored value for the context, as the API sends it; item is null when none is stored.</summary>
public class MControlValue
{
    public MControlValueItem item { get; set; }
}
