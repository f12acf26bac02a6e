namespace Metis.Domain.Common.Controls;

/// <summary>A link to another field of the method: the one observed (trigger) or observing (listener).</summary>
public class CascadeEvent
{
    public string ControlKey { get; set; } = "";
}
