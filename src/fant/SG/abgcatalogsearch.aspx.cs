/*
 * Plain page with an empty Page_Load: it reads no input and writes nothing itself, so only its
 * markup is served.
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
    /// Summary description for abgcatalogsearch.
    /// </summary>
    public class abgcatalogsearch : System.Web.UI.Page
    {
        private void Page_Load(object sender, System.EventArgs e)
        {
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
