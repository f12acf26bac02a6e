namespace Metis.Domain.Common.Controls;

/// <summary>A yes/no field; its value is "true" or "false".</summary>
public class CheckboxControl : InputControlBase
{
    public override object GetValueByType() => string.Equals(ValueString, "true", StringComparison.OrdinalIgnoreCase) ? "true" : "false";
}
