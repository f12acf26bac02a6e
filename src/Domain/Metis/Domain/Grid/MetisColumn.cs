using Metis.Domain.Common.Definitions;

namespace Metis.Domain.Grid;

public class MetisColumn
{
    public string Key { get; set; } = "";
    public string KeyAlias { get; set; } = "";
    public string Name { get; set; } = "";
    public DataType DataType { get; set; }
    public bool Required { get; set; }
    public string SortByDirection { get; set; }
}
