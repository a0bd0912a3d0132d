<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.fant.SG.abgcatalogIEdit" %>
<html>
<head><meta charset="utf-8"><title><%= Tag("goods") %></title><script src="rowset.js"></script></head>
<body>
<h3><%= Tag("goods") %>: <%= HttpUtility.HtmlEncode(code_thead) %> <%= HttpUtility.HtmlEncode(g_namehead) %></h3>
<p><a href="javascript:history.back()"><%= Tag("back") %></a></p>
<table id="goods" border="1">
<tr><th><%= Tag("code_t") %></th><th><%= Tag("code_s") %></th><th><%= Tag("g_name") %></th><th><%= Tag("low_rate") %></th>
<th><%= Tag("high_rate") %></th><th><%= Tag("out_rate") %></th><th><%= Tag("reg_rate") %></th><th><%= Tag("tax_rate") %></th>
<th><%= Tag("other_rate") %></th><th><%= Tag("note_s") %></th><th><%= Tag("control_ma") %></th><th><%= Tag("delete") %></th></tr>
</table>
<p><button onclick="goods(null)"><%= Tag("addRow") %></button>
<button onclick="save()"><%= Tag("save") %></button> <span id="reply"></span></p>
<script>
var code_t = "<%= HttpUtility.JavaScriptStringEncode(code_t ?? "") %>", user = "<%= HttpUtility.JavaScriptStringEncode(UserNo) %>";
var fields = ["code_t", "code_s", "g_name", "low_rate", "high_rate", "out_rate", "reg_rate", "tax_rate", "other_rate", "note_s", "control_ma"];

function goods(row) {
    var cells = inputs(row, fields);
    cells.push('<input type="checkbox">');
    var tr = addRow("goods", cells);
    tr.pk_seq = row ? row.getAttribute("pk_seq") : "";
    if (!row) tr.getElementsByTagName("input")[0].value = code_t;
}

// Every save renumbers pk_seq, so the updates go first, then the deletes from the highest pk_seq
// down (which leaves the lower numbers as they are), then the inserts.
function save() {
    var upd = [], del = [], ins = [], trs = document.getElementById("goods").rows;
    for (var i = 1; i < trs.length; i++) {
        var g = values(trs[i]), drop = trs[i].cells[fields.length].firstChild.checked;
        g.createby = g.lasteditby = user;
        g.pk_seq = trs[i].pk_seq;
        if (g.pk_seq) (drop ? del : upd).push(g); else if (!drop && g.code_t) ins.push(g);
    }
    del.sort(function (a, b) { return b.pk_seq - a.pk_seq; });
    var xml = "";
    upd.forEach(function (g) { g.editmode = "2"; xml += rowXml(g); });
    del.forEach(function (g) { g.editmode = "3"; xml += rowXml(g); });
    ins.forEach(function (g) { g.editmode = "1"; xml += rowXml(g); });
    postRows("abgcatalogISaveXML.aspx", xml, function (reply) {
        if (reply.indexOf("ok:") == 0) location.reload(); else document.getElementById("reply").textContent = reply;
    });
}

getRows("abgcatalogIItem.aspx?code_t=" + encodeURIComponent(code_t), function (rows) { rows.forEach(goods); });
</script>
</body>
</html>
