namespace Metis.Domain.Common.Controls;

public class MControlValueItem
{
    public string value { get; set; }
    /// <summary>The node the value comes from.</summary>
    public int sourceNodeOid { get; set; }
}
