using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace renrato.Components.common
{
    /// <summary>Base of the pages that need no approval flow: the function number, the session's user and the label texts.</summary>
    public class NoFlowPage : System.Web.UI.Page
    {
        protected string Funcno = "";
        protected string UserNo = "";
        protected Dictionary<string, string> LanguageTags = new Dictionary<string, string>();

        protected void Page_Load(string funcno)
        {
            Funcno = funcno;
            UserNo = (string)Session["userno"] ?? "";
        }

        /// <summary>Loads the label texts of module from ~/Language/module.xml (tag elements with an id).</summary>
        protected void LoadLanguageTags(string module)
        {
            string file = Server.MapPath("~/Language/" + module + ".xml");
            if (!File.Exists(file)) return;
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement tag in doc.SelectNodes("//tag"))
                LanguageTags[tag.GetAttribute("id")] = tag.InnerText;
        }

        /// <summary>The label text of id, or id itself when there is none.</summary>
        protected string Tag(string id)
        {
            string text;
            return LanguageTags.TryGetValue(id, out text) ? text : id;
        }
    }
}
