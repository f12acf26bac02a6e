/*
 * A number field keeps the typed text in ValueDecimalStr, which falls back to ValueString, and the
 * display text in ValueString. SetFormattedValue parses the typed text and formats it for display.
 * Validate checks the typed text, and GetValueByType sends the parsed decimal.
 */
using System.Globalization;

namespace Metis.Domain.Common.Controls;

/// <summary>A number field: ValueDecimalStr holds the number as typed, ValueString the text shown.</summary>
public class NumericControl : InputControlBase
{
    public decimal ValueDecimal { get; set; }
    public decimal? MinValue { get; set; }
    public decimal? MaxValue { get; set; }

    /// <summary>Reads ValueDecimalStr into ValueDecimal and shows it with DecimalDigits decimals.</summary>
    public void SetFormattedValue()
    {
        // Unparseable text becomes 0.
        ValueDecimal = ParseDecimal(ValueDecimalStr, out var d) ? d : 0M;
        ValueString = GetFormattedStringValue();
    }

    public string GetFormattedStringValue()
    {
        if (string.IsNullOrWhiteSpace(ValueDecimalStr))
            return "";
        // For example, DecimalDigits 2 and "1234.5" in en-US give "1,234.50".
        return (ParseDecimal(ValueDecimalStr, out var d) ? d : 0M).ToString("N" + DecimalDigits, CultureInfo.CurrentCulture);
    }

    protected override string Validate()
    {
        // The typed text is checked instead of ValueString, so the base required check is not
        // used.
        if (Required && string.IsNullOrWhiteSpace(ValueDecimalStr))
            return "This field is required.";
        if (string.IsNullOrWhiteSpace(ValueDecimalStr))
            return null;
        if (!ParseDecimal(ValueDecimalStr, out var d))
            return "The value must be a number.";
        // An unset bound is open; for example, MinValue 0 with no MaxValue accepts any
        // non-negative number.
        if (MinValue.HasValue && d < MinValue || MaxValue.HasValue && d > MaxValue)
            return $"The value must be between {MinValue?.ToString(CultureInfo.CurrentCulture) ?? "-∞"} and {MaxValue?.ToString(CultureInfo.CurrentCulture) ?? "∞"}.";
        return null;
    }

    public override object GetValueByType() => ParseDecimal(ValueDecimalStr, out var d) ? d : 0M;
}
