// Reads and posts the ADO rowset XML (rs:data/z:row) of the SG pages.
var RS = "urn:schemas-microsoft-com:rowset", Z = "#RowsetSchema";

function esc(s) {
    return String(s == null ? "" : s).replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;").replace(/"/g, "&quot;");
}

// Calls back with the top z:row elements of the XML that url returns.
function getRows(url, cb) {
    var x = new XMLHttpRequest();
    x.open("GET", url);
    x.onload = function () {
        var doc = new DOMParser().parseFromString(x.responseText, "text/xml");
        var data = doc.getElementsByTagNameNS(RS, "data")[0], rows = [];
        for (var n = data ? data.firstChild : null; n; n = n.nextSibling)
            if (n.namespaceURI == Z) rows.push(n);
        cb(rows);
    };
    x.send();
}

// The child z:row elements of a row.
function childRows(row) {
    var rows = [];
    for (var n = row.firstChild; n; n = n.nextSibling) if (n.namespaceURI == Z) rows.push(n);
    return rows;
}

// A z:row of the values of obj, with inner (child rows) inside it.
function rowXml(obj, inner) {
    var s = "<z:row";
    for (var k in obj) s += " " + k + '="' + esc(obj[k]) + '"';
    return s + (inner ? ">" + inner + "</z:row>" : "/>");
}

// Posts the rows to url and calls back with the reply text.
function postRows(url, rowsXml, cb) {
    var x = new XMLHttpRequest();
    x.open("POST", url);
    x.setRequestHeader("Content-Type", "text/xml");
    x.onload = function () { cb(x.responseText); };
    x.send('<xml xmlns:rs="' + RS + '" xmlns:z="' + Z + '"><rs:data>' + rowsXml + "</rs:data></xml>");
}

// Adds a table row of the cells (HTML) to the table of id.
function addRow(id, cells) {
    var tr = document.getElementById(id).insertRow(-1);
    for (var i = 0; i < cells.length; i++) tr.insertCell(-1).innerHTML = cells[i];
    return tr;
}

// Input cells for fields of a row (an element or null), named after the fields.
function inputs(row, fields) {
    return fields.map(function (f) {
        return '<input name="' + f + '" value="' + esc(row ? row.getAttribute(f) : "") + '">';
    });
}

// The values of a table row's inputs.
function values(tr) {
    var o = {}, ins = tr.getElementsByTagName("input");
    for (var i = 0; i < ins.length; i++) if (ins[i].type != "checkbox") o[ins[i].name] = ins[i].value;
    return o;
}
