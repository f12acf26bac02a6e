/*
 * Lets callers authorize by a Permissions value instead of a policy string, converting through
 * PolicyNameHelper, with Permissions.None when no policy is set.
 */
using Metis.WebUI.Shared.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace SharedUI.Shared
{
	public class FlexibleAuthorizeView : AuthorizeView
	{
		[Parameter]
		public Permissions Permissions
		{
			get
			{
				return string.IsNullOrEmpty(Policy) ? Permissions.None : PolicyNameHelper.GetPermissionsFrom(Policy);
			}
			set
			{
				Policy = PolicyNameHelper.GeneratePolicyNameFor(value);
			}
		}
	}
}
