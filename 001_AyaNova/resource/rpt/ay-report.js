// Report page helpers. The renderer (ReportBiz.DoRenderJob) loads ay-hb.js (Handlebars), ay-md.js
// (marked), ay-pf.js, ay-bc.js (JsBarcode, only when a template uses ayBC) and this file, calls
// ayRegisterHelpers(), adds the report's ayPrepareData and the global AYMETA, then waits on
// ayPreRender(data) and compiles the template with PreParedReportDataObject.

var PreParedReportDataObject = null;
var ayTranslationKeyValues = {};

function ayClientMeta() {
  return (typeof AYMETA !== "undefined" && AYMETA.ayClientMetaData) || {};
}

function ayLocale() {
  var m = ayClientMeta();
  return m.LanguageName || m.DefaultLocale || "en";
}

function ayTimeZone() {
  var m = ayClientMeta();
  return m.TimeZoneName || undefined;
}

function ayHour12() {
  var m = ayClientMeta();
  return m.Hour12 === undefined ? true : !!m.Hour12;
}

function ayFormat(value, options) {
  if (value === null || value === undefined || value === "") return "";
  var d = new Date(value);
  if (isNaN(d)) return "";
  options.timeZone = ayTimeZone();
  options.hour12 = ayHour12();
  try {
    return d.toLocaleString(ayLocale(), options);
  } catch (e) {
    //unknown locale or time zone name: fall back on the browser's own
    delete options.timeZone;
    return d.toLocaleString(undefined, options);
  }
}

//calls into the server's API with the requesting user's token (route relative to api/v8/)
async function ayGetFromAPI(route, method, body) {
  var r = await fetch(AYMETA.ayServerMetaData.ayApiUrl + route, {
    method: method || "GET",
    headers: {
      "Content-Type": "application/json",
      Authorization: ayClientMeta().Authorization
    },
    body: body === undefined ? undefined : JSON.stringify(body)
  });
  return await r.json();
}

async function ayPostToAPI(route, body) {
  return await ayGetFromAPI(route, "POST", body);
}

//fetch translations for the keys given; ayT then shows them
async function ayGetTranslations(keys) {
  var r = await ayPostToAPI("translation/subset", keys);
  if (r && r.data) {
    r.data.forEach(function (kv) {
      ayTranslationKeyValues[kv.key || kv.Key] = kv.value || kv.Value;
    });
  }
}

function ayRegisterHelpers() {
  Handlebars.registerHelper("ayDateTime", function (v) {
    return ayFormat(v, { dateStyle: "short", timeStyle: "short" });
  });
  Handlebars.registerHelper("ayDate", function (v) {
    return ayFormat(v, { dateStyle: "short" });
  });
  Handlebars.registerHelper("ayTime", function (v) {
    return ayFormat(v, { timeStyle: "short" });
  });
  Handlebars.registerHelper("ayDecimal", function (v) {
    if (v === null || v === undefined || v === "") return "";
    return new Intl.NumberFormat(ayLocale()).format(v);
  });
  Handlebars.registerHelper("ayCurrency", function (v) {
    if (v === null || v === undefined || v === "") return "";
    var cur = ayClientMeta().CurrencyName || "USD";
    try {
      return new Intl.NumberFormat(ayLocale(), { style: "currency", currency: cur }).format(v);
    } catch (e) {
      return new Intl.NumberFormat(ayLocale()).format(v);
    }
  });
  Handlebars.registerHelper("ayMarkdown", function (v) {
    if (!v) return "";
    return new Handlebars.SafeString(marked.parse(String(v)));
  });
  Handlebars.registerHelper("ayT", function (key) {
    var t = ayTranslationKeyValues[key];
    return t === undefined ? key : t;
  });
  Handlebars.registerHelper("ayJSON", function (v) {
    return JSON.stringify(v, null, 2);
  });
  //{{ayBC value "CODE128"}} : a barcode as an inline SVG (needs ay-bc.js)
  Handlebars.registerHelper("ayBC", function (value, format) {
    if (value === null || value === undefined || value === "") return "";
    var svg = document.createElementNS("http://www.w3.org/2000/svg", "svg");
    var opts = { displayValue: true };
    if (typeof format === "string") opts.format = format;
    JsBarcode(svg, String(value), opts);
    return new Handlebars.SafeString(svg.outerHTML);
  });
}

//runs the report's own ayPrepareData and keeps the result for the template
async function ayPreRender(reportData) {
  PreParedReportDataObject = await ayPrepareData(reportData);
  return true;
}
