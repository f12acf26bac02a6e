/*
 * Picks the concrete control class when JSON is read as BaseControl. A static map, built once by
 * reflection, links each BaseControl subclass in the same namespace whose name ends in Control to
 * its name without that suffix. Read looks up the "type" property in that map. Write serializes
 * with the runtime type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Metis.Domain.Common.Controls;

/// <summary>Reads a control as the class its "type" names (MM{Type}Control's model), BaseControl otherwise.</summary>
public class BaseControlConverter : JsonConverter<BaseControl>
{
    /// <summary>
    /// For example, NumericControl gives the key Numeric, and lookups ignore case, so "numeric"
    /// matches.
    /// </summary>
    private static readonly Dictionary<string, Type> Types = typeof(BaseControl).Assembly.GetTypes()
        .Where(t => t.Namespace == typeof(BaseControl).Namespace && typeof(BaseControl).IsAssignableFrom(t) && t != typeof(BaseControl) && t.Name.EndsWith("Control"))
        .ToDictionary(t => t.Name[..^"Control".Length], StringComparer.OrdinalIgnoreCase);

    public override bool CanConvert(Type typeToConvert) => typeToConvert == typeof(BaseControl);

    public override BaseControl Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var doc = JsonDocument.ParseValue(ref reader);
        string type = null;
        foreach (var p in doc.RootElement.EnumerateObject())
            if (string.Equals(p.Name, "type", StringComparison.OrdinalIgnoreCase) && p.Value.ValueKind == JsonValueKind.String)
                type = p.Value.GetString();
        // Deserializing as BaseControl itself would re-enter this converter, so unknown or missing
        // types become PlainControl.
        var target = type != null && Types.TryGetValue(type, out var t) ? t : typeof(PlainControl);
        return (BaseControl)doc.RootElement.Deserialize(target, options);
    }

    public override void Write(Utf8JsonWriter writer, BaseControl value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value, value.GetType() == typeof(BaseControl) ? typeof(PlainControl) : value.GetType(), options);
}
