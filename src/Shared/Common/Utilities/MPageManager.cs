using Microsoft.AspNetCore.Components;

namespace SharedUI.Shared.Common.Utilities;

/// <summary>Base of the routed pages: builds the breadcrumb and the page context.</summary>
public class MPageManager : ComponentBase
{
}
