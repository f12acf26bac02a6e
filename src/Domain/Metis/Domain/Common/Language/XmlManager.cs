namespace Metis.Domain.Common.Language;

/// <summary>The serialized wizard state.</summary>
public class XmlManager
{
    public string Xml { get; set; } = "";
}
