// Stand-in for the program's hidden string table: the real strings are not in this repository
// and are not decoded. Each id comes back as its own invariant text.
using System.Globalization;

namespace App.Media
{
    public static class ResourceStrings
    {
        public static string Get(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
