namespace Utility
{
    /// <summary>
    /// Escapes and unescapes the five XML special characters in text kept in XML files.
    /// </summary>
    public static class StringHelpers
    {
        public static string XmlEscape(string unescaped)
        {
            return unescaped.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
                .Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        public static string XmlUnEscape(string escaped)
        {
            // &amp; goes last, so "&amp;lt;" comes back as "&lt;", not "<".
            return escaped.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"")
                .Replace("&apos;", "'").Replace("&amp;", "&");
        }
    }
}
