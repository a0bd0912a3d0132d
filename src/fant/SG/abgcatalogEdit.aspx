<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.fant.SG.abgcatalogEdit" %>
<html>
<head><meta charset="utf-8"><title><%= Tag("catalogEdit") %></title><script src="rowset.js"></script></head>
<body>
<h3><%= Tag("catalogEdit") %></h3>
<p><a href="abgcatalogList.aspx"><%= Tag("back") %></a></p>
<table id="head">
<tr><td><%= Tag("catalogno") %></td><td><input name="catalogno"></td></tr>
<tr><td><%= Tag("catalogshort") %></td><td><input name="catalogshort"></td></tr>
<tr><td><%= Tag("catalogdesc") %></td><td><input name="catalogdesc"></td></tr>
</table>
<h4><%= Tag("chapters") %></h4>
<table id="chapters" border="1">
<tr><th><%= Tag("code_t") %></th><th><%= Tag("code_name") %></th><th><%= Tag("delete") %></th><th></th></tr>
</table>
<p><button onclick="chapter(null)"><%= Tag("addRow") %></button>
<button onclick="save(false)"><%= Tag("save") %></button>
<button onclick="save(true)"><%= Tag("delete") %></button> <span id="reply"></span></p>
<script>
var catalogno = "<%= HttpUtility.JavaScriptStringEncode(catalogno ?? "") %>", user = "<%= HttpUtility.JavaScriptStringEncode(UserNo) %>";
var head = document.getElementById("head");

function chapter(row) {
    var cells = inputs(row, ["code_t", "code_name"]);
    cells.push('<input type="checkbox">');
    cells.push(row ? '<a href="abgcatalogIEdit.aspx?code_t=' + encodeURIComponent(row.getAttribute("code_t")) +
        '&g_name=&code_thead=' + encodeURIComponent(row.getAttribute("code_t")) +
        '&g_namehead=' + encodeURIComponent(row.getAttribute("code_name") || "") + '"><%= Tag("goods") %></a>' : "");
    var tr = addRow("chapters", cells);
    tr.existing = !!row;
    if (row) tr.getElementsByTagName("input")[0].readOnly = true;
}

function save(del) {
    var h = values(head);
    h.editmode = del ? "3" : (catalogno ? "2" : "1");
    h.createby = h.lasteditby = user;
    var inner = "", trs = document.getElementById("chapters").rows;
    for (var i = 1; i < trs.length; i++) {
        var c = values(trs[i]);
        c.editmode = trs[i].cells[2].firstChild.checked ? (trs[i].existing ? "3" : "") : (trs[i].existing ? "2" : "1");
        if (!c.editmode || !c.code_t) continue;
        c.createby = c.lasteditby = user;
        inner += rowXml(c);
    }
    postRows("abgcatalogSaveXML.aspx", rowXml(h, inner), function (reply) {
        if (reply.indexOf("ok:") != 0) { document.getElementById("reply").textContent = reply; return; }
        location.href = del ? "abgcatalogList.aspx" : "abgcatalogEdit.aspx?catalogno=" + encodeURIComponent(h.catalogno);
    });
}

if (catalogno) {
    getRows("abgcatalogItem.aspx?catalogno=" + encodeURIComponent(catalogno), function (rows) {
        if (!rows.length) return;
        ["catalogno", "catalogshort", "catalogdesc"].forEach(function (f) { head.querySelector("[name=" + f + "]").value = rows[0].getAttribute(f) || ""; });
        head.querySelector("[name=catalogno]").readOnly = true;
        childRows(rows[0]).forEach(chapter);
    });
}
</script>
</body>
</html>
