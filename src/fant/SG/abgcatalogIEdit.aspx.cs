/*
 * Code-behind for a catalog page that copies four query-string values, code_t, g_name, code_thead
 * and g_namehead, into protected fields, then runs the NoFlowPage setup for SG_BA_CATALOG and
 * loads the SG language tags. A missing query value replaces the empty-string default with null.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using renrato.Components.common;

namespace renrato.fant.SG
{
    /// <summary>
    /// Summary description for abgcatalogIEdit.
    /// </summary>
    public class abgcatalogIEdit : renrato.Components.common.NoFlowPage
    {
        protected string code_t = "";
        protected string g_name = "";
        protected string code_thead = "";
        protected string g_namehead = "";

        private void Page_Load(object sender, System.EventArgs e)
        {
            code_t = Request.QueryString["code_t"];
            g_name = Request.QueryString["g_name"];
            code_thead = Request.QueryString["code_thead"];
            g_namehead = Request.QueryString["g_namehead"];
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
