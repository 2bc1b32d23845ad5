/*
 * Turns raw XML attribute strings into typed settings. Each method trims whitespace first, then
 * returns the given default for null or empty input and for text it cannot parse or does not
 * recognize.
 */
using System.Windows.Media;

namespace SimpleViewer_SL.code
{
    public class SettingsHelper
    {
        public static Color HexStringToColorWithDefault(string strValue, Color defaultVal)
        {
            if (!string.IsNullOrEmpty(strValue))
            {
                try
                {
                    strValue = strValue.Trim();
                    // Text whose second character is x is read as hex after the two-character
                    // prefix; any other text is read as decimal. Example: 0xFF8800 gives r 255, g
                    // 136, b 0, and 16711680 gives pure red. Bits above the low 24 are dropped,
                    // and alpha is always 255.
                    int rgb = strValue.Length > 2 && strValue[1] == 'x' ? int.Parse(strValue.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier | System.Globalization.NumberStyles.HexNumber) : int.Parse(strValue);
                    byte b = (byte)(rgb & 0xFF);
                    byte g = (byte)((rgb >> 8) & 0xFF);
                    byte r = (byte)((rgb >> 16) & 0xFF);
                    return Color.FromArgb(255,r,g,b);
                }
                catch (System.Exception) { }
            }
            return defaultVal;
        }
        /// <summary>
        /// Only bottom, top and right are matched; left or any other text returns the default.
        /// </summary>
        public static NavPosition GetNavPositionWithDefault(string strValue, NavPosition defaultVal)
        {
            if (!string.IsNullOrEmpty(strValue))
            {
                strValue = strValue.Trim();
                if(strValue.Equals("bottom", System.StringComparison.InvariantCultureIgnoreCase))
                    return NavPosition.Bottom;
                else if(strValue.Equals("top", System.StringComparison.InvariantCultureIgnoreCase))
                    return NavPosition.Top;
                else if(strValue.Equals("right", System.StringComparison.InvariantCultureIgnoreCase))
                    return NavPosition.Right;
            }
            return defaultVal;
        }
        /// <summary>
        /// Top is accepted on either axis. Left and right are accepted only when bHorizontal is
        /// true, and bottom only when it is false.
        /// </summary>
        public static Align GetAlignWithDefault(bool bHorizontal, string strValue, Align defaultVal)
        {
            if (!string.IsNullOrEmpty(strValue))
            {
                strValue = strValue.Trim();
                if (strValue.Equals("center", System.StringComparison.InvariantCultureIgnoreCase))
                    return Align.Center;
                else if (bHorizontal && strValue.Equals("left", System.StringComparison.InvariantCultureIgnoreCase))
                    return Align.Left;
                else if (bHorizontal && strValue.Equals("right", System.StringComparison.InvariantCultureIgnoreCase))
                    return Align.Right;
                else if (strValue.Equals("top", System.StringComparison.InvariantCultureIgnoreCase))
                    return Align.Top;
                else if (!bHorizontal && strValue.Equals("bottom", System.StringComparison.InvariantCultureIgnoreCase))
                    return Align.Bottom;
            }
            return defaultVal;
        }
        /// <summary>
        /// Any parse failure, including overflow, falls back to the default.
        /// </summary>
        public static int GetAttributeIntWithDefault(string strValue, int defaultVal)
        {
            try
            {
                if(!string.IsNullOrEmpty(strValue))
                    return int.Parse(strValue.Trim());
            }
            catch (System.Exception) { }
            return defaultVal;
        }
        /// <summary>
        /// Whitespace-only text is not empty, so it trims to an empty string rather than returning
        /// the default.
        /// </summary>
        public static string GetAttributeStringWithDefault(string strValue, string defaultVal)
        {
            if (!string.IsNullOrEmpty(strValue))
                return strValue.Trim();
            return defaultVal;
        }
    }
}
