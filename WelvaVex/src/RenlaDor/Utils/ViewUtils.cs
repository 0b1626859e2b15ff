using System.Windows.Media;

namespace RenlaDor.Utils
{
    public static class ViewUtils
    {
        /// <summary>
        /// Parses a colour string such as "#a8d2e3" or "#44f0f0f0" (alpha first). A string the
        /// converter does not recognise throws a FormatException.
        /// </summary>
        public static Color ConvertStringToColor(string color)
        {
            return (Color)ColorConverter.ConvertFromString(color);
        }
    }
}
