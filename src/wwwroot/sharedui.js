// Global functions that SharedUI code invokes by name.
window.focusOn = function (selector) {
    const element = document.querySelector(selector);
    if (element) element.focus();
};
