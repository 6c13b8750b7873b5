// Polyfills loaded on the report page before ay-report.js. The page runs in a current headless
// Chromium, which has everything the report scripts use (Promise, fetch, Intl, async functions),
// so only small gaps are filled here.
if (typeof globalThis === "undefined") {
  window.globalThis = window;
}
if (!String.prototype.replaceAll) {
  String.prototype.replaceAll = function (search, replacement) {
    return this.split(search).join(replacement);
  };
}
