/*
 * Thin wrappers that call global script functions through IJSRuntime, one JavaScript call each,
 * with the arguments passed straight through. Most target the mmJs object, but ElementClick calls
 * a top-level function. Together they register form field components with the script by prefix and
 * client id, load per-method script code, and move focus or clicks to known elements.
 */
using Microsoft.JSInterop;

namespace SharedUI.Helpers;

/// <summary>IJSRuntime extensions over the global functions of sharedui.js (mmJs: the method form's field references, custom scripts, focus).</summary>
public static class MetisMethodsJSExtensions
{
    /// <summary>Clicks the first element that matches the CSS selector, if there is one.</summary>
    public static ValueTask ElementClick(this IJSRuntime js, string cssSelector) => js.InvokeVoidAsync("elementClick", cssSelector);

    /// <summary>
    /// Hands the script a .NET reference to the component so script code can call back into it; the
    /// caller keeps the reference and must dispose it.
    /// </summary>
    public static ValueTask DotNetHelperAddControl<T>(this IJSRuntime js, DotNetObjectReference<T> reference, string clientId, string prefix) where T : class =>
        js.InvokeVoidAsync("mmJs.addControl", reference, clientId, prefix);

    public static ValueTask AddControlKeyToDotNetReference(this IJSRuntime js, string prefix, string clientId, string key) =>
        js.InvokeVoidAsync("mmJs.addControlKey", prefix, clientId, key);

    public static ValueTask ControlsReferencesClear(this IJSRuntime js, string scope) => js.InvokeVoidAsync("mmJs.clearControls", scope);

    /// <summary>
    /// Unlike the others, this awaits the call and returns a Task holding the count the script
    /// reports for the prefix.
    /// </summary>
    public static async Task<int> ControlsReferencesCount(this IJSRuntime js, string prefix) => await js.InvokeAsync<int>("mmJs.countControls", prefix);

    public static ValueTask mmMethodLoadJs(this IJSRuntime js, string prefix, string code) => js.InvokeVoidAsync("mmJs.loadMethodJs", prefix, code);

    public static ValueTask CopyMehtodScriptJs(this IJSRuntime js, string prefix) => js.InvokeVoidAsync("mmJs.copyMethodJs", prefix);

    public static ValueTask FocusWorkflowResult(this IJSRuntime js) => js.InvokeVoidAsync("mmJs.focus", ".mm-workflow-result");

    public static ValueTask FocusValidationSummary(this IJSRuntime js) => js.InvokeVoidAsync("mmJs.focus", ".mm-errors-summary-title");

    public static ValueTask SortTabindexDatePicker(this IJSRuntime js, string clientId, bool open, bool monthsViewVisited, bool yearsViewVisited) =>
        js.InvokeVoidAsync("mmJs.sortTabindexDatePicker", clientId, open, monthsViewVisited, yearsViewVisited);

    public static ValueTask BuildDatePickerAccessibility(this IJSRuntime js, string clientId) => js.InvokeVoidAsync("mmJs.datePickerAccessibility", clientId);

    /// <summary>
    /// elementId is a bare id, and the '#' added here turns it into a CSS selector.
    /// </summary>
    public static ValueTask OpenModal(this IJSRuntime js, string elementId) => js.InvokeVoidAsync("mmJs.click", "#" + elementId);
}
