/*
 * Code-behind for the catalog edit page: on load it keeps the catalogno query value in a protected
 * field for the page markup, then runs the NoFlowPage setup for function code SG_BA_CATALOG and
 * loads the SG language tags.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace renrato.fant.SG
{
    /// <summary>
    /// Summary description for abgcatalogEdit.
    /// </summary>
    public class abgcatalogEdit : renrato.Components.common.NoFlowPage
    {
        protected string catalogno = "";

        private void Page_Load(object sender, System.EventArgs e)
        {
            catalogno = Request.QueryString["catalogno"];
            base.Page_Load("SG_BA_CATALOG");
            base.LoadLanguageTags("SG");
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
