<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.fant.SG.abgcatalogList" %>
<html>
<head><meta charset="utf-8"><title><%= Tag("catalogList") %></title><script src="rowset.js"></script></head>
<body>
<h3><%= Tag("catalogList") %></h3>
<p><a href="abgcatalogEdit.aspx"><%= Tag("add") %></a> | <a href="abgcatalogsearch.aspx"><%= Tag("search") %></a> | <a href="abgcomptypeList.aspx"><%= Tag("comptypeList") %></a></p>
<table id="list" border="1">
<tr><th><%= Tag("catalogno") %></th><th><%= Tag("catalogshort") %></th><th><%= Tag("catalogdesc") %></th><th></th></tr>
</table>
<script>
getRows("abgcatalogselItem.aspx", function (rows) {
    var seen = {};
    rows.forEach(function (r) {
        var no = r.getAttribute("catalogno");
        if (seen[no]) return;
        seen[no] = 1;
        addRow("list", [esc(no), esc(r.getAttribute("catalogshort")), esc(r.getAttribute("catalogdesc")),
            '<a href="abgcatalogEdit.aspx?catalogno=' + encodeURIComponent(no) + '"><%= Tag("edit") %></a>']);
    });
});
</script>
</body>
</html>
