using System.Globalization;

namespace Metis.Domain.Common.Controls;

/// <summary>
/// A percentage: the form shows and edits percent (25), the stored value is the fraction (0.25).
/// </summary>
public class PercentageControl : InputControlBase
{
    /// <summary>Writes the shown percent in its plain invariant form.</summary>
    public void SetFormattedValue()
    {
        if (double.TryParse(ValueString, NumberStyles.Float, CultureInfo.CurrentCulture, out var v) || double.TryParse(ValueString, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
            ValueString = v.ToString(CultureInfo.CurrentCulture);
    }

    protected override string Validate()
    {
        var message = base.Validate();
        if (message == null && !string.IsNullOrWhiteSpace(ValueString))
        {
            if (!double.TryParse(ValueString, NumberStyles.Float, CultureInfo.CurrentCulture, out var v))
                return "The value must be a number.";
            if (v < 0 || v > 100)
                return "The value must be between 0 and 100.";
        }
        return message;
    }

    /// <summary>The fraction that the server stores.</summary>
    public override object GetValueByType() =>
        double.TryParse(ValueString, NumberStyles.Float, CultureInfo.CurrentCulture, out var v) ? (v / 100).ToString(CultureInfo.InvariantCulture) : ValueString;
}
