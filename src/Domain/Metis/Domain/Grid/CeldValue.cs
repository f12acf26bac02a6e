using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Metis.Domain.Grid;

/// <summary>One cell of a grid row: the stored value, the value being edited and its state.</summary>
public class CeldValue
{
    public string Key { get; set; }

    [JsonConverter(typeof(PlainValueConverter))]
    public object Value { get; set; }

    [JsonConverter(typeof(PlainValueConverter))]
    public object EditedValue { get; set; }

    public bool Dirty { get; set; }

    public bool Valid { get; set; } = true;

    public string ValidationMessage { get; set; }

    /// <summary>The CSS class of the cell's state: "" while valid, "e-error" when not.</summary>
    public string GetValidationStyle() => Valid ? "" : "e-error";

    /// <summary>True when the edited and the stored value differ once both are read as T (null or "" read as default).</summary>
    public bool IsValueChanged<T>() => !EqualityComparer<T>.Default.Equals(As<T>(EditedValue), As<T>(Value));

    private static T As<T>(object value)
    {
        if (value is null || (value is string s && s.Trim() == ""))
            return default;
        try
        {
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return default;
        }
    }

    /// <summary>Reads a JSON value as a plain string, number or bool (not a JsonElement), so the editors can convert it.</summary>
    private class PlainValueConverter : JsonConverter<object>
    {
        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.TokenType switch
        {
            JsonTokenType.String => reader.GetString(),
            JsonTokenType.True => true,
            JsonTokenType.False => false,
            JsonTokenType.Number => reader.TryGetInt64(out var l) ? l : reader.GetDouble(),
            JsonTokenType.Null => null,
            _ => JsonDocument.ParseValue(ref reader).RootElement.GetRawText()
        };

        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, value, value?.GetType() ?? typeof(object), options);
    }
}
