namespace SharedUI.Shared.Notifications;

/// <summary>A finished job's notice; Metadata is the JSON of its MWorkflowResult.</summary>
public class NotificationDto
{
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    public string Metadata { get; set; } = "";
    public DateTime Created { get; set; }
}
