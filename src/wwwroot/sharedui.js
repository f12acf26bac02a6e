// Global functions that SharedUI code invokes by name.
window.focusOn = function (selector) {
    const element = document.querySelector(selector);
    if (element) element.focus();
};

// Moves the focus to the element with that id (an empty id does nothing).
window.generics = window.generics || {};
window.generics.focusHeader = function (id) {
    if (!id) return;
    var element = document.getElementById(id);
    if (element) element.focus();
};
