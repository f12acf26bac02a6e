namespace Metis.WebUI.Shared.Common;

/// <summary>A node attribute (or a field value) as it is shown read-only.</summary>
public class AttributeDto
{
    public int Oid { get; set; }
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Value { get; set; } = "";
    public string DataType { get; set; } = "";
    public int DecimalDigits { get; set; }
    public int NodeOid { get; set; }
}
