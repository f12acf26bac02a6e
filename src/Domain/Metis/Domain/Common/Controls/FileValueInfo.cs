/*
 * One file of a file field: name, link, deletion flag.
 */
namespace Metis.Domain.Common.Controls;

public class FileValueInfo
{
    public string Name { get; set; } = "";
    public string Url { get; set; } = "";
    public bool ToBeDelete { get; set; }
}
