using System.Globalization;

namespace Gallatia.Flickr
{
    public static class ParseExtensions
    {
        /// <summary>
        /// Parses Flickr's attribute numbers independent of the user's culture; a missing (null)
        /// attribute gives false.
        /// </summary>
        public static bool Int32TryParse(string s, out int result)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }
    }
}
