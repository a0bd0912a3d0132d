/*
 * Builds ADO-style rowset XML as strings from DataSets, and supplies a namespace manager for
 * querying such documents. Each row becomes a z:row element whose attributes are its non-NULL
 * columns, formatted with the invariant culture and escaped. AddChildNodes2 nests a second table's
 * rows inside the first head row, and AddChildNodes parses that string into an XmlDocument.
 * getNamespaceManager_rsz registers the same URIs that Head declares, so queries such as
 * "//rs:data/z:row" match the rows written here.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;

namespace renrato.Components.common
{
    /// <summary>
    /// Turns DataSets into ADO rowset XML (rs:data/z:row, one attribute a column, NULL columns left out).
    /// </summary>
    public class ConvertXml
    {
        private const string Head = "<xml xmlns:s=\"uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882\" xmlns:dt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\" xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data>";
        private const string Tail = "</rs:data></xml>";

        public static XmlNamespaceManager getNamespaceManager_rsz(XmlNameTable nameTable)
        {
            XmlNamespaceManager xnm = new XmlNamespaceManager(nameTable);
            xnm.AddNamespace("s", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
            xnm.AddNamespace("dt", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882");
            xnm.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
            xnm.AddNamespace("z", "#RowsetSchema");
            return xnm;
        }

        /// <summary>The rows of the first table as rowset XML.</summary>
        public static string NodesToAttributes2(DataSet ds)
        {
            StringBuilder sb = new StringBuilder(Head);
            // A DataSet with no tables yields only Head and Tail, which is an empty rs:data
            // element.
            if (ds.Tables.Count > 0)
                foreach (DataRow row in ds.Tables[0].Rows) sb.Append(RowXml(row, "/>"));
            return sb.Append(Tail).ToString();
        }

        /// <summary>The head rows as rowset XML, with the child rows nested in the first head row.</summary>
        public static string AddChildNodes2(DataSet head, DataSet child)
        {
            StringBuilder sb = new StringBuilder(Head);
            if (head.Tables.Count > 0)
            {
                DataRowCollection rows = head.Tables[0].Rows;
                for (int i = 0; i < rows.Count; i++)
                {
                    // Only row 0 receives children: it is opened with ">" and closed by the
                    // explicit "</z:row>". For example, head rows H0 and H1 with child row C0 give
                    // <z:row H0><z:row C0/></z:row><z:row H1/>.
                    if (i > 0) { sb.Append(RowXml(rows[i], "/>")); continue; }
                    sb.Append(RowXml(rows[i], ">"));
                    if (child.Tables.Count > 0)
                        foreach (DataRow row in child.Tables[0].Rows) sb.Append(RowXml(row, "/>"));
                    sb.Append("</z:row>");
                }
            }
            return sb.Append(Tail).ToString();
        }

        public static XmlDocument AddChildNodes(DataSet head, DataSet child)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(AddChildNodes2(head, child));
            return doc;
        }

        private static string RowXml(DataRow row, string end)
        {
            StringBuilder sb = new StringBuilder("<z:row");
            foreach (DataColumn col in row.Table.Columns)
            {
                object v = row[col];
                if (v == DBNull.Value) continue;
                // EncodeLocalName replaces characters that are not allowed in XML names with
                // _xHHHH_ escapes, so a column named "unit price" becomes the attribute
                // unit_x0020_price.
                sb.Append(' ').Append(XmlConvert.EncodeLocalName(col.ColumnName)).Append("=\"")
                  .Append(Escape(Format(v))).Append('"');
            }
            return sb.Append(end).ToString();
        }

        private static string Format(object v)
        {
            // Dates are written without fraction or time zone, using the invariant culture.
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            // The "B" format wraps the GUID in braces; it is then upper-cased.
            if (v is Guid) return ((Guid)v).ToString("B").ToUpperInvariant();
            if (v is bool) return (bool)v ? "True" : "False";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        private static string Escape(string s)
        {
            // & is replaced first so that the & of entities added later is not escaped again. CR,
            // LF and tab become character references because XML attribute-value normalization
            // would otherwise turn them into spaces when the document is parsed.
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;")
                    .Replace("\r", "&#13;").Replace("\n", "&#10;").Replace("\t", "&#9;");
        }
    }
}
