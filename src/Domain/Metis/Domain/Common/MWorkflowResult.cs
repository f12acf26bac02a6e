namespace Metis.Domain.Common;

/// <summary>The outcome of a method's save, as published in its notification.</summary>
public class MWorkflowResult
{
    public string Status { get; set; } = "";
    public Message[] Messages { get; set; } = Array.Empty<Message>();
    public int? Oid { get; set; }
    public int QueueOid { get; set; }
    public bool RefreshContext { get; set; }
    public bool CanNavigateToAssignedTask { get; set; }
}
