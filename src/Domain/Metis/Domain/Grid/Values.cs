/*
 * Holds one key and value pair, both defaulting to empty strings.
 */
namespace Metis.Domain.Grid;

public class Values
{
    public string Key { get; set; } = "";
    public string Value { get; set; } = "";
}
