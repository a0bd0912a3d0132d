/*
 * Loads the rowset XML posted in the request body, passes it to Vabgcomptype.SaveItem with the
 * session's DBStr connection string, and writes that method's result, "ok" plus the code or "10",
 * as the response.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using renrato.Components.SG;

namespace renrato.fant.SG
{
    /// <summary>
    /// Summary description for abgcomptypeSaveXML.
    /// </summary>
    public class abgcomptypeSaveXML : System.Web.UI.Page
    {
        private void Page_Load(object sender, System.EventArgs e)
        {
            XmlDocument TmpXmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities in the posted body are not fetched.
            TmpXmlDocument.XmlResolver = null;
            // A body that is not well-formed XML throws here, before SaveItem is reached.
            TmpXmlDocument.Load(Request.InputStream);
            
            string DBStr = (string)Session["DBStr"];
            Response.ContentType = "text/xml";
            Response.Write(Vabgcomptype.SaveItem(TmpXmlDocument,DBStr));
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
