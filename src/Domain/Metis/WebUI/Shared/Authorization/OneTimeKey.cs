namespace Metis.WebUI.Shared.Authorization;

/// <summary>A single-use key that signs the report service's page in without the bearer token.</summary>
public class OneTimeKey
{
    public string Key { get; set; } = "";
}
