// The global functions that SharedUI components invoke (window.generics.*).
window.generics = window.generics || {};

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
