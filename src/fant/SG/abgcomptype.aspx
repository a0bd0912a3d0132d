<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.fant.SG.abgcomptypeEdit" %>
<html>
<head><meta charset="utf-8"><title><%= Tag("comptype") %></title><script src="rowset.js"></script></head>
<body>
<h3><%= Tag("comptype") %></h3>
<p><a href="abgcomptypeList.aspx"><%= Tag("back") %></a></p>
<table id="head">
<tr><td><%= Tag("cotpno") %></td><td><input name="cotpno"></td></tr>
<tr><td><%= Tag("cotpdesc") %></td><td><input name="cotpdesc"></td></tr>
</table>
<p><button onclick="save('')"><%= Tag("save") %></button>
<button onclick="save('3')"><%= Tag("delete") %></button> <span id="reply"></span></p>
<script>
var cotpno = "<%= HttpUtility.JavaScriptStringEncode(cotpno ?? "") %>", user = "<%= HttpUtility.JavaScriptStringEncode(UserNo) %>";
var head = document.getElementById("head");

function save(mode) {
    var h = values(head);
    h.editmode = mode || (cotpno ? "2" : "1");
    h.createby = h.lasteditby = user;
    postRows("abgcomptypeSaveXML.aspx", rowXml(h), function (reply) {
        if (reply.indexOf("ok") == 0) location.href = "abgcomptypeList.aspx";
        else document.getElementById("reply").textContent = reply;
    });
}

if (cotpno) {
    getRows("abgcomptypeItem.aspx?cotpno=" + encodeURIComponent(cotpno), function (rows) {
        if (!rows.length) return;
        head.querySelector("[name=cotpno]").value = rows[0].getAttribute("cotpno");
        head.querySelector("[name=cotpno]").readOnly = true;
        head.querySelector("[name=cotpdesc]").value = rows[0].getAttribute("cotpdesc") || "";
    });
}
</script>
</body>
</html>
