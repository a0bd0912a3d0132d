/*
 * Serves the component type named by the cotpno query parameter as an XML response, or every type
 * when the parameter is absent, using the connection string stored in session key DBStr.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using renrato.Components.SG;

namespace renrato.fant.SG
{
    /// <summary>
    /// Summary description for abgcomptypeItem.
    /// </summary>
    public class abgcomptypeItem : System.Web.UI.Page
    {
        private void Page_Load(object sender, System.EventArgs e)
        {
            string cotpno = "";
            cotpno = Request.QueryString["cotpno"];
            
            string DBStr = (string)Session["DBStr"];
            Response.ContentType = "text/xml";
            // The declaration is always written, so when GetItem fails and returns "" the response
            // holds only this line.
            Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            Response.Write(Vabgcomptype.GetItem(cotpno, DBStr));
        }

        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
