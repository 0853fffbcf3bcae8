/*
 * Formats a MAC address string by putting a colon after every two characters.
 */
using System.Text.RegularExpressions;

namespace ZenroRo.Core.Tools.DisplayFormatting;

public static class NetworkingFormatters
{
    public static string? ToMACAddressWithColon(this String mACAddress)
    {
        if (!string.IsNullOrWhiteSpace(mACAddress))
        {
            // "AABBCCDDEEFF" gives "AA:BB:CC:DD:EE:FF"; an odd length leaves the last character
            // alone, as "ABC" gives "AB:C".
            return Regex.Replace(mACAddress, ".{2}", "$0:").TrimEnd(':');
        }
        return null;
    }
}
