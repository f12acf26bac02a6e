/*
 * Base for typed-in fields. It adds hint, length and read-only settings, and extends the required
 * check with a maximum length.
 */
namespace Metis.Domain.Common.Controls;

/// <summary>A field the user types or picks a value into.</summary>
public class InputControlBase : BaseControl
{
    public bool HasHintText { get; set; }
    public int MaxLength { get; set; }
    public bool ReadOnly { get; set; }
    public string Validator { get; set; } = "input";
    public string HintDescription { get; set; }
    public string HintType { get; set; }
    public string HintTitle { get; set; }
    public string ReadOnlyValue { get; set; }

    protected override string Validate()
    {
        var message = base.Validate();
        // A MaxLength of 0 or less means no limit; for example, MaxLength 5 rejects "abcdef" (6
        // characters).
        if (message == null && MaxLength > 0 && (ValueString?.Length ?? 0) > MaxLength)
            message = $"The value must be at most {MaxLength} characters.";
        return message;
    }
}
