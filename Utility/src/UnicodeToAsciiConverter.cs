using System.Text;

namespace Utility
{
    /// <summary>
    /// Turns typed text into the plain characters the value parsers look for: full-width letters,
    /// digits and signs (as an IME types them) become their ASCII forms, the ideographic space a
    /// space, and the Greek mu the micro sign µ that the unit parsers accept.
    /// </summary>
    public static class UnicodeToAsciiConverter
    {
        public static string ConvertToAscii(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c >= '\uFF01' && c <= '\uFF5E')
                {
                    sb.Append((char)(c - 0xFEE0));
                }
                else if (c == '\u3000')
                {
                    sb.Append(' ');
                }
                else if (c == '\u03BC')
                {
                    sb.Append('\u00B5');
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
