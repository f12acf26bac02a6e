/*
 * Checks that a date field's text parses in the current or invariant culture. It sends the date as
 * yyyy-MM-dd, or as typed when neither culture parses it.
 */
using System.Globalization;

namespace Metis.Domain.Common.Controls;

/// <summary>A date field; its value is yyyy-MM-dd.</summary>
public class DatePickerControl : InputControlBase
{
    protected override string Validate()
    {
        var message = base.Validate();
        // This check runs only when the required check passed; blank values stay valid.
        if (message == null && !string.IsNullOrWhiteSpace(ValueString) && !DateOnly.TryParse(ValueString, CultureInfo.CurrentCulture, out _) && !DateOnly.TryParse(ValueString, CultureInfo.InvariantCulture, out _))
            message = "The value is not a valid date.";
        return message;
    }

    public override object GetValueByType() =>
        DateOnly.TryParse(ValueString, CultureInfo.InvariantCulture, out var d) || DateOnly.TryParse(ValueString, CultureInfo.CurrentCulture, out d)
            ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : ValueString;
}
