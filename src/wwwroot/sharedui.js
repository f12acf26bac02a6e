// Global functions that SharedUI code invokes through IJSRuntime.

// The current text of an input (the history tabs' search boxes); "" when it is missing.
window.enterSelectFind = function (elementId) {
    var element = document.getElementById(elementId);
    return element ? element.value : "";
};
