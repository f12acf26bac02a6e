// After `npm ci`: copies the files the frame uses into wwwroot/lib (not in git), where they are
// served as this library's static assets under _content/Packages/lib/.
const fs = require("fs");
const path = require("path");
const files = {
    "admin-lte/dist/css/adminlte.min.css": "adminlte",
    "admin-lte/dist/js/adminlte.min.js": "adminlte",
    "admin-lte/plugins/jquery/jquery.min.js": "jquery",
    "admin-lte/plugins/bootstrap/js/bootstrap.bundle.min.js": "bootstrap",
    "@fortawesome/fontawesome-free/css/all.min.css": "fontawesome/css",
    "@fortawesome/fontawesome-free/webfonts": "fontawesome/webfonts",
};
for (const [from, to] of Object.entries(files)) {
    const source = path.join(__dirname, "node_modules", from);
    const target = path.join(__dirname, "wwwroot", "lib", to);
    fs.mkdirSync(target, { recursive: true });
    fs.cpSync(source, fs.statSync(source).isDirectory() ? target : path.join(target, path.basename(from)), { recursive: true });
}
