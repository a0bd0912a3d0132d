using System;
using System.Globalization;

namespace renrato.Components.common
{
    /// <summary>Tolerant conversions of the text that the pages post.</summary>
    public class TypeCheck
    {
        /// <summary>Like String.Substring, but clamped to the text and never throwing; null is "".</summary>
        public static string SubString(string s, int start, int length)
        {
            if (s == null) return "";
            if (start < 0) start = 0;
            if (start >= s.Length || length <= 0) return "";
            return s.Substring(start, Math.Min(length, s.Length - start));
        }

        public static bool IsDate(string s)
        {
            DateTime d;
            return DateTime.TryParse(s, out d);
        }

        /// <summary>The number in s; "" or text that is no number gives 0.</summary>
        public static double ToDouble(string s)
        {
            double d;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        /// <summary>A seqno attribute made fit for a uniqueidentifier column: the GUID without braces, or the empty GUID.</summary>
        public static string ChkSeqno(string s)
        {
            Guid g;
            return (Guid.TryParse(s ?? "", out g) ? g : Guid.Empty).ToString().ToUpperInvariant();
        }
    }
}
