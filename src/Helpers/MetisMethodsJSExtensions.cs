using Microsoft.JSInterop;

namespace SharedUI.Helpers;

/// <summary>IJSRuntime extensions over the global functions of sharedui.js.</summary>
public static class MetisMethodsJSExtensions
{
    /// <summary>Clicks the first element that matches the CSS selector, if there is one.</summary>
    public static ValueTask ElementClick(this IJSRuntime js, string cssSelector) => js.InvokeVoidAsync("elementClick", cssSelector);
}
