<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.fant.SG.abgcomptypeList" %>
<html>
<head><meta charset="utf-8"><title><%= Tag("comptypeList") %></title><script src="rowset.js"></script></head>
<body>
<h3><%= Tag("comptypeList") %></h3>
<p><a href="abgcomptype.aspx"><%= Tag("add") %></a> | <a href="abgcatalogList.aspx"><%= Tag("catalogList") %></a></p>
<table id="list" border="1">
<tr><th><%= Tag("cotpno") %></th><th><%= Tag("cotpdesc") %></th><th></th></tr>
</table>
<script>
getRows("abgcomptypeItem.aspx?cotpno=", function (rows) {
    rows.forEach(function (r) {
        var no = r.getAttribute("cotpno");
        addRow("list", [esc(no), esc(r.getAttribute("cotpdesc")),
            '<a href="abgcomptype.aspx?cotpno=' + encodeURIComponent(no) + '"><%= Tag("edit") %></a>']);
    });
});
</script>
</body>
</html>
