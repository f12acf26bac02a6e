// The global functions that SharedUI invokes by name (index.html loads this script).
window.app = {
    // Applies the side bar's collapsed state that AdminLTE's push menu remembered.
    leftMenuCollapsed: function () {
        var collapsed = localStorage.getItem("remember.lte.pushmenu") === "sidebar-collapse";
        document.body.classList.toggle("sidebar-collapse", collapsed);
    },
    // Lets AdminLTE's push menu (its click handler is on the document) remember its state.
    initializePushmenu: function () {
        document.querySelectorAll('[data-widget="pushmenu"]').forEach(function (el) {
            el.setAttribute("data-enable-remember", "true");
        });
    }
};

// The chosen culture, read at start by the client.
window.cultura = {
    get: function () { return localStorage.getItem("cultura"); },
    set: function (name) { localStorage.setItem("cultura", name); }
};

window.focusOn = function (selector) {
    var el = document.querySelector(selector);
    if (el) el.focus();
};

window.elementClick = function (selector) {
    var el = document.querySelector(selector);
    if (el) el.click();
};

// Some markup is written with Bootstrap 5's data-bs-* attributes; AdminLTE 3 brings Bootstrap 4,
// which reads data-*: do what the Bootstrap 5 attributes ask.
document.addEventListener("click", function (e) {
    if (!window.jQuery) return;
    var toggle = e.target.closest('[data-bs-toggle]');
    if (toggle) {
        var kind = toggle.getAttribute("data-bs-toggle");
        if (kind === "dropdown") { e.preventDefault(); jQuery(toggle).dropdown("toggle"); }
        if (kind === "modal") { jQuery(toggle.getAttribute("data-bs-target")).modal("show"); }
    }
    var dismiss = e.target.closest('[data-bs-dismiss="modal"]');
    if (dismiss) jQuery(dismiss).closest(".modal").modal("hide");
});
// Moves the focus to the element with that id (an empty id does nothing).
window.generics = window.generics || {};
window.generics.focusHeader = function (id) {
    if (!id) return;
    var element = document.getElementById(id);
    if (element) element.focus();
};

// Global functions that SharedUI code invokes through IJSRuntime.

// The current text of an input (the history tabs' search boxes); "" when it is missing.
window.enterSelectFind = function (elementId) {
    var element = document.getElementById(elementId);
    return element ? element.value : "";
};


// Puts the text on the clipboard (the views' and fields' debug "Copy ..." actions).
window.generics.copyClipboard = function (text) {
    if (navigator.clipboard && window.isSecureContext) {
        return navigator.clipboard.writeText(text);
    }
    const area = document.createElement("textarea");
    area.value = text;
    area.setAttribute("readonly", "");
    area.style.position = "fixed";
    area.style.opacity = "0";
    document.body.appendChild(area);
    area.select();
    document.execCommand("copy");
    document.body.removeChild(area);
};
