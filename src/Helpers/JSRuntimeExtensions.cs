using Microsoft.JSInterop;

namespace SharedUI.Helpers;

public static class JSRuntimeExtensions
{
    /// <summary>Clicks the first element that matches the CSS selector, if there is one (sharedui.js).</summary>
    public static ValueTask ElementClick(this IJSRuntime js, string cssSelector) => js.InvokeVoidAsync("elementClick", cssSelector);
}
