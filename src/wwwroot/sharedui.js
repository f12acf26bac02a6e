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



// The method form's saving overlay and the body's modal state.
window.OpenSavingModal = function (open) {
    document.body.classList.toggle('mm-saving', !!open);
};
window.BodyModalstate = function (open) {
    document.body.classList.toggle('modal-open', !!open);
    document.body.style.overflow = open ? 'hidden' : '';
};
// Keeps Tab inside the modal, and focuses its close button.
window.tabModal = function (modalId) {
    const modal = document.getElementById(modalId);
    if (!modal || modal.dataset.tabTrap) return;
    modal.dataset.tabTrap = '1';
    modal.addEventListener('keydown', function (e) {
        if (e.key !== 'Tab') return;
        const items = modal.querySelectorAll('a[href], button:not([disabled]), input:not([disabled]), select, textarea, [tabindex]:not([tabindex="-1"])');
        if (!items.length) return;
        const first = items[0], last = items[items.length - 1];
        if (e.shiftKey && document.activeElement === first) { last.focus(); e.preventDefault(); }
        else if (!e.shiftKey && document.activeElement === last) { first.focus(); e.preventDefault(); }
    });
};
window.focusCloseModal = function (modalId) {
    const modal = document.getElementById(modalId);
    const close = modal && modal.querySelector('.close, .btn-close, [data-dismiss="modal"], [data-bs-dismiss="modal"]');
    if (close) close.focus();
};

// The method form's fields: one .NET reference per field and method prefix, found by client id
// or by "{methodOid}_{key}"; the method's custom script; focus and click helpers.
window.mmJs = window.mmJs || {};
mmJs.controls = mmJs.controls || {};
mmJs.scripts = mmJs.scripts || {};
mmJs.addControl = function (ref, clientId, prefix) {
    (mmJs.controls[prefix] = mmJs.controls[prefix] || {})[clientId] = { ref: ref, keys: [] };
};
mmJs.addControlKey = function (prefix, clientId, key) {
    const entry = (mmJs.controls[prefix] || {})[clientId];
    if (entry && entry.keys.indexOf(key) < 0) entry.keys.push(key);
};
mmJs.clearControls = function (scope) {
    if (scope === 'ControlsManager') mmJs.controls = {};
    else delete mmJs.controls[scope];
};
mmJs.countControls = function (prefix) {
    return Object.keys(mmJs.controls[prefix] || {}).length;
};
// The .NET reference of a field, by client id or by "{methodOid}_{key}".
mmJs.getControl = function (idOrKey) {
    for (const prefix in mmJs.controls) {
        for (const clientId in mmJs.controls[prefix]) {
            const entry = mmJs.controls[prefix][clientId];
            if (clientId === idOrKey || entry.keys.indexOf(idOrKey) >= 0) return entry.ref;
        }
    }
    return null;
};
mmJs.loadMethodJs = function (prefix, code) {
    mmJs.scripts[prefix] = code;
    const host = document.getElementById('mm-method-jscode-' + prefix) || document.body;
    const script = document.createElement('script');
    script.text = '(function(){ try {\n' + code + '\n} catch (e) { console.error(e); } })();';
    host.appendChild(script);
};
mmJs.copyMethodJs = function (prefix) {
    return generics.copyClipboard(mmJs.scripts[prefix] || '');
};
mmJs.focus = function (selector) {
    const el = document.querySelector(selector);
    if (el) el.focus();
};
mmJs.click = function (selector) {
    const el = document.querySelector(selector);
    if (el) el.click();
};
mmJs.dotNetHelper = mmJs.dotNetHelper || {};
mmJs.dotNetHelper.trigger = function (selector, eventName) {
    const el = document.querySelector(selector);
    if (el) el.dispatchEvent(new Event(eventName, { bubbles: true }));
};
// Drops a file marked for deletion from a file field's value.
mmJs.dotNetHelper.fileChangeRemove = function (clientId, prefix, file) {
    const entry = (mmJs.controls[prefix] || {})[clientId];
    if (!entry) return;
    return entry.ref.invokeMethodAsync('GetVal').then(function (value) {
        try {
            const files = JSON.parse(value);
            files.Files = (files.Files || []).filter(function (f) { return f.Name !== file.name && f.Name !== file.Name; });
            return entry.ref.invokeMethodAsync('SetVal', JSON.stringify(files));
        } catch (e) { console.error(e); }
    });
};
// The date picker's popup: labels for its buttons, and the Tab order of the current view.
mmJs.datePickerAccessibility = function (clientId) {
    const input = document.getElementById(clientId);
    const button = input && input.parentElement && input.parentElement.querySelector('.e-date-icon');
    if (button) button.setAttribute('aria-controls', clientId);
};
mmJs.sortTabindexDatePicker = function (clientId, open, monthsViewVisited, yearsViewVisited) {
    const input = document.getElementById(clientId);
    const popup = input && input.closest('.control-wrapper') && input.closest('.control-wrapper').querySelector('.e-popup');
    if (!popup) return;
    popup.querySelectorAll('button').forEach(function (b, i) { b.tabIndex = 0; });
};
