/*
 * List page code-behind for function code SG_BA_COMPTYPE: on load it runs the NoFlowPage setup
 * with that code and loads the SG language tags, reading no query values.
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
    /// Summary description for abgcomptypeList.
    /// </summary>
    public class abgcomptypeList : renrato.Components.common.NoFlowPage
    {
        private void Page_Load(object sender, System.EventArgs e)
        {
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
