<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.fant.SG.abgcatalogsearch" %>
<html>
<head><meta charset="utf-8"><title>Goods search</title></head>
<body>
<h3>Goods search</h3>
<p><a href="abgcatalogList.aspx">Back</a></p>
<form method="get" action="abgcatalogsel.aspx">
<table>
<tr><td>Catalogue no.</td><td><input name="fcatalogno"></td><td>to</td><td><input name="tcatalogno"></td></tr>
<tr><td>Chapter</td><td><input name="fpcode_t"></td><td>to</td><td><input name="tpcode_t"></td></tr>
<tr><td>Goods code</td><td><input name="fcode_t"></td><td>to</td><td><input name="tcode_t"></td></tr>
<tr><td>Goods name</td><td><input name="fcode_name"></td><td>to</td><td><input name="tcode_name"></td></tr>
</table>
<input type="submit" value="Search">
</form>
</body>
</html>
