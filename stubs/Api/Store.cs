// Stand-in for the back end's database: an in-memory store seeded from Data/seed.json.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Api;

public class Store
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly JsonObject seed;
    private readonly Dictionary<string, object> sections = new();

    public Store(string path) { seed = JsonNode.Parse(File.ReadAllText(path))!.AsObject(); }

    /// <summary>The lock every endpoint holds while it reads or changes the store.</summary>
    public object Sync { get; } = new();

    /// <summary>A section of the seed file, read once; later changes stay in memory.</summary>
    public T Get<T>(string section) where T : class, new()
    {
        lock (Sync)
        {
            if (!sections.TryGetValue(section, out var value))
            {
                value = seed[section]?.Deserialize<T>(Json) ?? new T();
                sections[section] = value;
            }
            return (T)value;
        }
    }
}
