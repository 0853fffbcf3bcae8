/*
 * Orders IP address strings by the hex text of their address bytes, so they sort numerically, with
 * blank strings first.
 */
using System.Net;

namespace ZenroRo.FluentUI.Common;

public class IPAddressComparer : IComparer<string>
{
    public int Compare(string? x, string? y)
    {
        if (string.IsNullOrWhiteSpace(x) && string.IsNullOrWhiteSpace(y))
            return 0;
        else if (string.IsNullOrWhiteSpace(x))
            return -1;
        else if (string.IsNullOrWhiteSpace(y))
            return 1;

        var comparableXIP = GetIPAddressAsComparableString(x);
        var comparableYIP = GetIPAddressAsComparableString(y);

        return comparableXIP.CompareTo(comparableYIP);
    }

    public string GetIPAddressAsComparableString(string ip)
    {
        var tryParseResult = IPAddress.TryParse(ip, out IPAddress? parsedValueV2);

        if (tryParseResult)
        {
            var byteArray = parsedValueV2.GetAddressBytes();
            return ConvertByteArrayToHexString(byteArray);
        }

        return string.Empty;
    }

    private string ConvertByteArrayToHexString(byte[] byteArray)
    {
        return BitConverter.ToString(byteArray).Replace("-", "");
    }
}
