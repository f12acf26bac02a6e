namespace Metis.Domain.Common.Extensions;

public static class StringExtensions
{
    /// <summary>True when the string has content (not null, empty or white space).</summary>
    public static bool IsUseful(this string? s) => !string.IsNullOrWhiteSpace(s);

    /// <summary>True when the value is set and its text has something besides blanks.</summary>
    public static bool IsUseful(this object value) => value != null && !string.IsNullOrWhiteSpace(value.ToString());

    /// <summary>The string, or the default when it is null.</summary>
    public static string OrEmpty(this string? s, string defaultValue = "") => s ?? defaultValue;

    /// <summary>The value's text, or "" when it is null.</summary>
    public static string OrEmpty(this object value) => value?.ToString() ?? "";
}
