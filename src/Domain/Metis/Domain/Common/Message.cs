namespace Metis.Domain.Common;

/// <summary>A message of a save's result; Status is Success, Warning, Error or Validation.</summary>
public class Message
{
    public string Description { get; set; } = "";
    public string Status { get; set; } = "";
}
