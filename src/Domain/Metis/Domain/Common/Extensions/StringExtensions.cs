namespace Metis.Domain.Common.Extensions;

public static class StringExtensions
{
    /// <summary>True when the text has something besides blanks.</summary>
    public static bool IsUseful(this string value) => !string.IsNullOrWhiteSpace(value);

    /// <summary>True when the value is set and its text has something besides blanks.</summary>
    public static bool IsUseful(this object value) => value != null && !string.IsNullOrWhiteSpace(value.ToString());

    /// <summary>The text, or the fallback when it is null.</summary>
    public static string OrEmpty(this string value, string fallback = "") => value ?? fallback;

    /// <summary>The value's text, or "" when it is null.</summary>
    public static string OrEmpty(this object value) => value?.ToString() ?? "";
}
