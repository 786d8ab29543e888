using System.Globalization;

namespace App.Media;

public static class ByteFormatter
{
    private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

    /// <summary>
    /// Decimal units, with one decimal above bytes: 64,000,000,000 gives 64.0 GB.
    /// </summary>
    public static string Format(ulong bytes)
    {
        double value = bytes;
        int unit = 0;
        // Stops at EB at the latest, since the largest ulong is about 18.4 EB.
        while (value >= 1000d)
        {
            value /= 1000d;
            unit++;
        }
        return value.ToString(unit == 0 ? "0" : "0.0", CultureInfo.InvariantCulture) + " " + Units[unit];
    }
}
