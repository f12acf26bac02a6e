namespace Metis.Domain.Common.Extensions;

public static class BooleanExtensions
{
    /// <summary>
    /// Reads a boolean answer tolerantly: true/false in any case, JSON-quoted or not, or 1/0;
    /// anything else is false.
    /// </summary>
    public static bool ToValidBoolean(this string value)
    {
        var text = (value ?? "").Trim().Trim('"').Trim();
        return text == "1" || (bool.TryParse(text, out var result) && result);
    }
}
