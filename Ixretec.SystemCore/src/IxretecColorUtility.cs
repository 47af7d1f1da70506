using System.Globalization;
using UnityEngine;

namespace Ixretec.SystemCore
{
    /// <summary>
    /// HTML colour text: "#RRGGBB" or "#RRGGBBAA", upper-case hex digits on output.
    /// </summary>
    public static class IxretecColorUtility
    {
        /// <summary>
        /// Needs the leading '#' and six or eight hex digits; six digits give alpha 255. On failure
        /// color is black with alpha 0.
        /// </summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0, 0, 0, 0);
            if (htmlString == null || htmlString.Length < 1 || htmlString[0] != '#')
                return false;
            string hex = htmlString.Substring(1);
            if (hex.Length != 6 && hex.Length != 8)
                return false;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
                return false;
            if (hex.Length == 6)
                value = (value << 8) | 0xFF;
            color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }

        public static string ToHtmlStringRGB(this Color color, bool bWithHash = false)
        {
            Color32 c = color;
            return (bWithHash ? "#" : "") + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }

        public static StringBuilder ToHtmlStringRGBA(this StringBuilder output, Color color)
        {
            Color32 c = color;
            return output.Append(c.r.ToString("X2")).Append(c.g.ToString("X2")).Append(c.b.ToString("X2")).Append(c.a.ToString("X2"));
        }
    }
}
