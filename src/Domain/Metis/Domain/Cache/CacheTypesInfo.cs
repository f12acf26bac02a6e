namespace Metis.Domain.Cache;

/// <summary>The number of entries in one server cache bucket.</summary>
public class CacheTypesInfo
{
    public string KeyType { get; set; } = "";
    public int Count { get; set; }
}
