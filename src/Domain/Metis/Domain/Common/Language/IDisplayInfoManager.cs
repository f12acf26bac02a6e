namespace Metis.Domain.Common.Language;

/// <summary>The display definition of a method, read from its XmlConfig.</summary>
public interface IDisplayInfoManager
{
    Wizard Wizard { get; }
}
