namespace Metis.Domain.Common.Controls;

/// <summary>The value of a file field: its files.</summary>
public class FileValue
{
    public List<FileValueInfo> Files { get; set; } = new();
}
