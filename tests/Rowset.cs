using System.Linq;
using System.Xml;
using renrato.Components.common;
using Xunit;

namespace renrato.Tests
{
    /// <summary>The rowset XML that the pages post, and the rows of the components' answers.</summary>
    internal static class Rowset
    {
        /// <summary>The XPath of the top rows only (child rows are "//z:row/z:row").</summary>
        internal const string Top = "//rs:data/z:row";

        /// <summary>A z:row of "name=value;..." pairs, with child rows inside.</summary>
        internal static string Row(string attrs, string inner = "")
        {
            return Row(attrs.Split(';').SelectMany(p => p.Split('=')).ToArray(), inner == "" ? new string[0] : new[] { inner });
        }

        /// <summary>A z:row of name, value, name, value...; child rows are nested in it.</summary>
        internal static string Row(string[] attrs, params string[] inner)
        {
            string s = "<z:row";
            for (int i = 0; i < attrs.Length; i += 2)
                s += " " + attrs[i] + "=\"" + System.Security.SecurityElement.Escape(attrs[i + 1]) + "\"";
            return inner.Length == 0 ? s + "/>" : s + ">" + string.Concat(inner) + "</z:row>";
        }

        internal static XmlDocument Doc(params string[] rows)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<xml xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data>" + string.Concat(rows) + "</rs:data></xml>");
            return doc;
        }

        /// <summary>The z:row elements of a component's answer that xpath selects: all of them, nested ones included, by default.</summary>
        internal static XmlElement[] Rows(string xml, string xpath = "//z:row")
        {
            Assert.False(string.IsNullOrEmpty(xml), "the component answered nothing");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.SelectNodes(xpath, ConvertXml.getNamespaceManager_rsz(doc.NameTable)).Cast<XmlElement>().ToArray();
        }
    }
}
