// Browser side of the package stand-ins (see README.md, "Stand-ins").
window.standIns = {
    // AdminLTE's fixed layout parts are body classes (the layout manager stand-in sets them).
    bodyClass: function (cls, on) { document.body.classList.toggle(cls, on); },
    // The sign-in stand-in's session: signed in unless the user signed out in this browser session.
    signedOut: function () { return sessionStorage.getItem("standIns.signedOut") === "1"; },
    setSignedOut: function (value) {
        if (value) sessionStorage.setItem("standIns.signedOut", "1"); else sessionStorage.removeItem("standIns.signedOut");
    }
};
