/*
 * Catalog selection page code-behind that keeps the catalogno query value in a protected field and
 * loads the SG language tags. Unlike the edit page it does not call base.Page_Load with a function
 * code.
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
    /// Summary description for abgcatalogsel.
    /// </summary>
    public class abgcatalogsel : renrato.Components.common.NoFlowPage
    {
        private void Page_Load(object sender, System.EventArgs e)
        {
            catalogno = Request.QueryString["catalogno"];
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

        protected string catalogno = "";
    }
}
