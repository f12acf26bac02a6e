namespace Metis.Domain.Common.Controls;

public static class FileValueManager
{
    /// <summary>The files of a file field's value (JSON), or null when it is not one.</summary>
    public static FileValue GetItem(string valueString)
    {
        try { return Newtonsoft.Json.JsonConvert.DeserializeObject<FileValue>(valueString); }
        catch { return null; }
    }
}
