namespace Metis.WebUI.Shared.Authorization;

/// <summary>Permission flags that FlexibleAuthorizeView turns into a policy name.</summary>
[Flags]
public enum Permissions
{
    None = 0,
}
