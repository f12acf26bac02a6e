namespace Metis.Domain.Common.Extensions;

public static class StringExtensions
{
    /// <summary>True when the string has content (not null, empty or white space).</summary>
    public static bool IsUseful(this string? s) => !string.IsNullOrWhiteSpace(s);

    /// <summary>The string, or the default when it is null.</summary>
    public static string OrEmpty(this string? s, string defaultValue = "") => s ?? defaultValue;
}
