<%@ Application Language="C#" %>
<script runat="server">
    // Each session gets the connection string and the configured user.
    void Session_Start(object sender, EventArgs e)
    {
        Session["DBStr"] = System.Configuration.ConfigurationManager.ConnectionStrings["DBStr"].ConnectionString;
        Session["userno"] = System.Configuration.ConfigurationManager.AppSettings["userno"];
    }
</script>
