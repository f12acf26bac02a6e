// Stand-in for the AnyClone package: Clone() (also written Cloner.Clone(x)), a deep copy as its own type, through Newtonsoft.Json.
using Newtonsoft.Json;

namespace AnyClone;

public static class Cloner
{
    /// <summary>A deep copy of the public state of the object, of the same type.</summary>
    public static T Clone<T>(this T source)
    {
        if (source == null)
            return default!;
        var settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
        return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source, settings), source.GetType(), settings)!;
    }
}
