// Stand-in for the AnyClone package: Clone() makes a deep copy (here through Newtonsoft.Json).
using Newtonsoft.Json;

namespace AnyClone;

public static class CloneExtensions
{
    public static T Clone<T>(this T source) =>
        source == null ? source : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source))!;
}
