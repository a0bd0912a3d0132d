/*
 * Code-behind for the comptype edit page, held in a class named abgcomptypeEdit: it keeps the
 * cotpno query value in a protected field, runs the NoFlowPage setup for SG_BA_COMPTYPE and loads
 * the SG language tags.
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
    /// Summary description for abgcomptypeEdit.
    /// </summary>
    public class abgcomptypeEdit : renrato.Components.common.NoFlowPage
    {
        protected string cotpno = "";

        private void Page_Load(object sender, System.EventArgs e)
        {
            cotpno = Request.QueryString["cotpno"];
            base.Page_Load("SG_BA_COMPTYPE");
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
