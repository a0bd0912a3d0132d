/*
 * Returns XML for a catalog selection: it reads four pairs of query values, each pair named with a
 * leading f and t (catalogno, pcode_t, code_t, code_name), and passes all eight with the DBStr
 * session string to Vabgcatalog.GetselItem, writing its result after an XML declaration.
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
    /// Summary description for abgcatalogselItem.
    /// </summary>
    public class abgcatalogselItem : System.Web.UI.Page
    {
        private void Page_Load(object sender, System.EventArgs e)
        {
            string fcatalogno = "";
            string tcatalogno = "";

            string fpcode_t = "";
            string tpcode_t = "";
            
            string fcode_t = "";
            string tcode_t = "";
            string fcode_name = "";
            string tcode_name = "";
            


            // Absent query values become null here, replacing the empty-string defaults set above.
            fcatalogno = Request.QueryString["fcatalogno"];
            tcatalogno = Request.QueryString["tcatalogno"];

            fpcode_t = Request.QueryString["fpcode_t"];
            tpcode_t = Request.QueryString["tpcode_t"];
            
            fcode_t = Request.QueryString["fcode_t"];
            tcode_t = Request.QueryString["tcode_t"];
            fcode_name = Request.QueryString["fcode_name"];
            tcode_name = Request.QueryString["tcode_name"];

            string DBStr = (string)Session["DBStr"];
            Response.ContentType = "text/xml";
            Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            
            // The argument order pairs each f value with its t value and must stay aligned with
            // the GetselItem parameters.
            Response.Write(Vabgcatalog.GetselItem(fcatalogno, tcatalogno, fpcode_t, tpcode_t, fcode_t, tcode_t, fcode_name, tcode_name, DBStr));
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
