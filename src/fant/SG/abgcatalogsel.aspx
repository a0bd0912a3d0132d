<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.fant.SG.abgcatalogsel" %>
<html>
<head><meta charset="utf-8"><title><%= Tag("selection") %></title><script src="rowset.js"></script></head>
<body>
<h3><%= Tag("selection") %> <%= HttpUtility.HtmlEncode(catalogno) %></h3>
<p><a href="abgcatalogsearch.aspx"><%= Tag("search") %></a></p>
<table id="sel" border="1">
<tr><th><%= Tag("catalogno") %></th><th><%= Tag("catalogdesc") %></th><th><%= Tag("pcode_t") %></th><th><%= Tag("code_name") %></th>
<th><%= Tag("code_t") %></th><th><%= Tag("code_s") %></th><th><%= Tag("g_name") %></th></tr>
</table>
<script>
// The ranges of the search form come in the query string and go on to the XML page as they are.
getRows("abgcatalogselItem.aspx" + location.search, function (rows) {
    rows.forEach(function (r) {
        addRow("sel", ["catalogno", "catalogdesc", "pcode_t", "code_name", "code_t", "code_s", "g_name"].map(function (f) { return esc(r.getAttribute(f)); }));
    });
});
</script>
</body>
</html>
